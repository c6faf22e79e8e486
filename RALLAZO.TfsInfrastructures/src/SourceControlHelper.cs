/*
 * Wraps a Team Foundation version control workspace so callers can pend edits, adds and deletes,
 * get files, undo and check in, and can read or set version control permissions for an identity.
 * Constructors find an existing local workspace by local path or by name and owner, create a fresh
 * one, or only hold a server connection. Public instance methods pass the stored workspace to
 * private static helpers that check their arguments and call the workspace API. Add, Delete and
 * CleanWorkspace can check in through the same CheckIn helper, which commits every pending change
 * in the workspace. The static permission methods convert between lists of Node or Permission and
 * the server's security arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALLAZO.TfsInterfaces;
using RALLAZO.Infrastructures;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;
using System.Windows.Forms;
using System.Globalization;
using Microsoft.TeamFoundation.WorkItemTracking.Client;


namespace RALLAZO.TfsInfrastructures
{
  /// <summary>
  /// Holds one workspace and, when built from a server or by creating a workspace, the server it
  /// talks to.
  /// </summary>
  public class SourceControlHelper
  {
    /// <summary>
    /// Set only by the TeamFoundationServer constructor or through initServer during workspace
    /// creation; VersionControlService reads it.
    /// </summary>
    private TeamFoundationServer m_Server;
    private Workspace m_Workspace;
    /// <summary>
    /// Cached on first use of VersionControlService.
    /// </summary>
    private VersionControlServer m_VersionControlService;
    /// <summary>
    /// Server paths use '/' no matter what the local separator is.
    /// </summary>
    private const char SOURCE_CONTROL_DIRECTORY_SEPERATOR_CHAR = '/';
    /// <summary>
    /// Root of the server namespace, used as the prefix of a team project path and as the object
    /// for global permission changes.
    /// </summary>
    private const string STR_SCC_ROOT_NODE = @"$/";



    /// <summary>
    /// Throws when no local workspace maps the given path.
    /// </summary>
    public SourceControlHelper(string workspaceLocalPath)
    {
      m_Workspace = GetWorkspace(workspaceLocalPath);
      if (m_Workspace == null)
        throw new SourceControlHelperException("There is no local Workspace mapping the local Path: " + workspaceLocalPath);
    }


    /// <summary>
    /// Throws when no local workspace matches the name and owner.
    /// </summary>
    public SourceControlHelper(string workspaceName, string workspaceOwner)
    {
      m_Workspace = GetWorkspace(workspaceName, workspaceOwner);
      if (m_Workspace == null)
        throw new SourceControlHelperException("There is no local Workspace with the following properties. Name: " + workspaceName + " Owner: " + workspaceOwner);
    }


    /// <summary>
    /// Replaces any workspace that has the same name for the current user or maps the same local
    /// path. If any of the first four arguments is null or empty, no workspace is created and the
    /// Workspace property stays null; no exception is thrown.
    /// </summary>
    public SourceControlHelper(string teamFoundationServerUri, string workspaceName, string workspaceServerPath, string workspaceLocalPath, string comment)
    {
      m_Workspace = CreateWorkspace(teamFoundationServerUri, workspaceName, workspaceServerPath, workspaceLocalPath, comment);
    }


    public SourceControlHelper(TeamFoundationServer tfs)
    {
      m_Server = tfs;
    }


    /// <summary>
    /// Fetched from m_Server the first time and reused after that, so m_Server must already be set
    /// when this is read.
    /// </summary>
    public VersionControlServer VersionControlService
    {
      get
      {
        if (m_VersionControlService == null)
          m_VersionControlService = (VersionControlServer)m_Server.GetService(typeof(VersionControlServer));
        return m_VersionControlService;
      }
    }


    public Workspace Workspace
    {
      get { return m_Workspace; }
    }


    /// <summary>
    /// Read from the environment and combined with UserDomain to form the owner name when a
    /// workspace is created. GetEnvironmentVariable returns null if the variable is not set.
    /// </summary>
    public static string UserName
    {
      get { return System.Environment.GetEnvironmentVariable("USERNAME"); }
    }

    
    public static string UserDomain
    {
      get { return System.Environment.GetEnvironmentVariable("USERDOMAIN"); }
    }


    public static string ComputerName
    {
      get { return System.Environment.GetEnvironmentVariable("COMPUTERNAME"); }
    }




    /// <summary>
    /// Undoes local work, removes every top-level item under each mapped folder on the server and
    /// checks in those deletions.
    /// </summary>
    public void CleanWorkspace()
    {
      CleanWorkspace(m_Workspace);
    }


    public void Get(string localPath)
    {
      Get(m_Workspace, localPath);
    }


    /// <summary>
    /// Asks for the latest version, one level deep, leaves out deleted items and does not ask for
    /// download URLs.
    /// </summary>
    public Item[] GetItems(string serverItem, ItemType itemType)
    {
      ItemSet items = VersionControlService.GetItems(serverItem, VersionSpec.Latest, RecursionType.OneLevel, DeletedState.NonDeleted, itemType, false);
      return items.Items;
    }


    /// <summary>
    /// Returns the number of files given a pending edit; no lock is taken.
    /// </summary>
    public int Edit(string localPath, RecursionType recursionType)
    {
      return Edit(m_Workspace, localPath, recursionType);
    }


    public int Add(string localPath, bool isRecursive, bool checkIn)
    {
      return Add(m_Workspace, localPath, isRecursive, checkIn);
    }


    public int Delete(string localPath, RecursionType recursionType, bool checkIn)
    {
      return Delete(m_Workspace, localPath, recursionType, checkIn);
    }


    public int Undo()
    {
      return Undo(m_Workspace);
    }


    public int CheckIn()
    {
      return CheckIn(m_Workspace);
    }


    public int CheckIn(string comment)
    {
      return CheckIn(m_Workspace, comment);
    }


    public int CheckIn(string comment, Dictionary<string, string> checkinNotes, Dictionary<int, WorkItemCheckinAction> workItemCheckinActions)
    {
      return CheckIn(m_Workspace, comment, checkinNotes, workItemCheckinActions);
    }


    /// <summary>
    /// The query covers the team project root, so for a project named Alpha it reads "$/Alpha" and
    /// everything below it, and only for this one user.
    /// </summary>
    public static List<Node> GetSourceControlPermissions(TeamProjectHelper helper, Identity id)
    {
      string[] items = new string[] { STR_SCC_ROOT_NODE + helper.TeamProjectName };
      string[] users = new string[] { helper.GetFullName(id) };
      VersionControlServer vcs = (VersionControlServer)helper.Server.GetService(typeof(VersionControlServer));
      ItemSecurity[] result = vcs.GetPermissions(users, items, RecursionType.Full);
      // Items that carry no entries for the user are left out of the returned list.
      return getResult(result);
    }


    /// <summary>
    /// Returns null rather than an empty list when the server reports no global entries.
    /// </summary>
    public static List<Permission> GetGlobalPermissions(TeamProjectHelper helper, Identity id)
    {
      string[] users = new string[] { helper.GetFullName(id) };
      VersionControlServer vcs = (VersionControlServer)helper.Server.GetService(typeof(VersionControlServer));
      GlobalSecurity global = vcs.GetGlobalPermissions(users);
      if (global == null || global.Entries == null || global.Entries.Length == 0)
        return null;
      List<Permission> permissions = new List<Permission>();
      TeamProjectHelper.CopyAccessControlList(global.Entries, permissions);
      return permissions;
    }


    /// <summary>
    /// Only swaps separators, so on Windows "Main\Src\a.cs" becomes "Main/Src/a.cs"; no "$/" root
    /// is added.
    /// </summary>
    public static string ConvertToSourceControlPath(string path)
    {
      if (string.IsNullOrEmpty(path))
        throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "path");
      return path.Replace(Path.DirectorySeparatorChar, SOURCE_CONTROL_DIRECTORY_SEPERATOR_CHAR);
    }


    /// <summary>
    /// Returns null for a missing argument or an empty node list, without contacting the server.
    /// Each node becomes exactly one change entry at the same index, so all nodes go to the server
    /// in one call.
    /// </summary>
    public static SecurityChange[] SetPermissions(TeamProjectHelper helper, Identity id, List<Node> nodes)
    {
      bool res = helper != null && id != null && nodes != null && nodes.Count != 0;
      if (res == false)
        return null;
      string member = helper.GetFullName(id);
      VersionControlServer vcs = (VersionControlServer)helper.Server.GetService(typeof(VersionControlServer));
      SecurityChange[] changeArray = new SecurityChange[nodes.Count];
      for (int i = 0; i < nodes.Count; i++)
      {
        permissionsChangeEntry(nodes[i].Permissions, nodes[i].Path, member, changeArray, i);
      }

      res = changeArray.Length != 0;
      if (res == false)
        return null;

      return vcs.SetPermissions(changeArray);
    }


    /// <summary>
    /// Sends a single change whose object is the "$/" root. The PermissionChange[] array is passed
    /// where SecurityChange[] is expected through array covariance, and it can store the
    /// PermissionChange created there.
    /// </summary>
    public static PermissionChange[] SetGlobalPermissions(TeamProjectHelper helper, Identity id, List<Permission> permissions)
    {
      string member = helper.GetFullName(id);
      VersionControlServer vcs = (VersionControlServer)helper.Server.GetService(typeof(VersionControlServer));
      PermissionChange[] changeArray = new PermissionChange[1];
      permissionsChangeEntry(permissions, STR_SCC_ROOT_NODE, member, changeArray, 0);
      return vcs.SetGlobalPermissions(changeArray);
    }


    /// <summary>
    /// Sorts permission names by their Grant text, compared with case: "Allow", "Deny" or "Remove".
    /// Any other value is dropped without notice. For example, Read/Allow, Checkin/Deny and
    /// Label/Other give allow [Read], deny [Checkin] and nothing for Label.
    /// </summary>
    private static void permissionsChangeEntry(List<Permission> permissions, string ojectID, string member, SecurityChange[] changeArray, int index)
    {
      List<string> allowList = new List<string>();
      List<string> denyList = new List<string>();
      List<string> removeList = new List<string>();
      foreach (Permission permission in permissions)
        switch (permission.Grant)
        {
          case "Allow":
            allowList.Add(permission.Name);
            break;
          case "Deny":
            denyList.Add(permission.Name);
            break;
          case "Remove":
            removeList.Add(permission.Name);
            break;
        }

      changeArray[index] = new PermissionChange(ojectID, member, allowList.ToArray(), denyList.ToArray(), removeList.ToArray());
    }


    /// <summary>
    /// Turns each ItemSecurity into a Node with its server path and copied entries. Nodes whose
    /// copied list stays empty are skipped.
    /// </summary>
    private static List<Node> getResult(ItemSecurity[] securityArray)
    {
      List<Node> nodeList = new List<Node>();
      foreach (ItemSecurity itemSecurity in securityArray)
      {
        Node node = new Node();
        node.Path = itemSecurity.ServerItem;
        TeamProjectHelper.CopyAccessControlList(itemSecurity.Entries, node.Permissions);
        if (node.Permissions.Count > 0)
          nodeList.Add(node);
      }

      return nodeList;
    }


    private static Workspace GetWorkspace(string workspaceLocalPath)
    {
      if (string.IsNullOrEmpty(workspaceLocalPath))
        throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "workspaceLocalPath");
      // Yields null when no local workspace maps the path; getWorkspace passes that null on and
      // the constructor throws.
      WorkspaceInfo workspaceInfo = Workstation.Current.GetLocalWorkspaceInfo(workspaceLocalPath);
      return getWorkspace(workspaceInfo);
    }


    private static Workspace getWorkspace(WorkspaceInfo workspaceInfo)
    {
      if (workspaceInfo == null)
        return null;
      // Connects to the server recorded in the local workspace info so the workspace object is
      // bound to it.
      TeamFoundationServer tfs = TeamFoundationServerFactory.GetServer(workspaceInfo.ServerUri.AbsoluteUri);
      return workspaceInfo.GetWorkspace(tfs);
    }


    /// <summary>
    /// Matches name and owner case-insensitively under the current culture and returns the first
    /// match, or null when none is found.
    /// </summary>
    private static Workspace GetWorkspace(string workspaceName, string workspaceOwner)
    {
      if (string.IsNullOrEmpty(workspaceName))
        throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "workspaceName");
      if (string.IsNullOrEmpty(workspaceOwner))
        throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "workspaceOwner");
      WorkspaceInfo[] workspaceInfoArray = Workstation.Current.GetAllLocalWorkspaceInfo();
      foreach (WorkspaceInfo workspace in workspaceInfoArray)
        if (workspace.Name.Equals(workspaceName, StringComparison.CurrentCultureIgnoreCase) &&
            workspace.OwnerName.Equals(workspaceOwner, StringComparison.CurrentCultureIgnoreCase))
          return getWorkspace(workspace);
      return null;
    }


    /// <summary>
    /// Must run before VersionControlService is used in CreateWorkspace, because that property
    /// reads m_Server.
    /// </summary>
    private void initServer(string teamFoundationServerUri)
    {
      m_Server = TfsServerHelper.GetServer(teamFoundationServerUri);
    }


    private Workspace CreateWorkspace(string teamFoundationServerUri, string workspaceName, string workspaceServerPath, string workspaceLocalPath, string comment)
    {
      if (string.IsNullOrEmpty(teamFoundationServerUri) == true ||
          string.IsNullOrEmpty(workspaceName) == true ||
          string.IsNullOrEmpty(workspaceServerPath) == true ||
          string.IsNullOrEmpty(workspaceLocalPath) == true)
        return null;
      if (System.IO.Directory.Exists(workspaceLocalPath) == false)
      {
        System.IO.Directory.CreateDirectory(workspaceLocalPath);
      }

      initServer(teamFoundationServerUri);
      Workspace ws = GetWorkspace(workspaceName, Path.Combine(UserDomain, UserName));
      if (ws != null)
      {
        ws.Delete();
      }

      ws = GetWorkspace(workspaceLocalPath);
      if (ws != null)
      {
        ws.Delete();
      }

      return VersionControlService.CreateWorkspace(workspaceName, Path.Combine(UserDomain, UserName), comment, new WorkingFolder[] { new WorkingFolder(workspaceServerPath, workspaceLocalPath, WorkingFolderType.Map) }, ComputerName);
    }


    /// <summary>
    /// Pending changes are undone first so the get can overwrite local files and the later deletes
    /// do not mix with earlier edits. After that, every top-level file and subfolder of each mapped
    /// folder gets a pending delete. All of them are committed in one check-in.
    /// </summary>
    private static void CleanWorkspace(Workspace workspace)
    {
      if (workspace == null)
      {
        throw new ArgumentNullException("workspace");
      }

      // Undo all pendings changes first
      Undo(workspace);

      WorkingFolder[] workingFolderArray = workspace.Folders;
      foreach (WorkingFolder workingFolder in workingFolderArray)
      {
        // Get the latest files from server
        Get(workspace, workingFolder.LocalItem);

        // Delete files
        String[] sFiles = System.IO.Directory.GetFiles(workingFolder.LocalItem);
        foreach (string sFile in sFiles)
          Delete(workspace, sFile, RecursionType.None, false);

        // Delete sub-directories
        String[] sSubDirs = System.IO.Directory.GetDirectories(workingFolder.LocalItem);
        foreach (string sSubDir in sSubDirs)
          Delete(workspace, sSubDir, RecursionType.None, false);
      }

      // Check-in the pending deletions
      CheckIn(workspace);
    }


    private static void Get(Workspace workspace, string localPath)
    {
      // GetAll downloads every file, even ones the workspace believes are current, across the full
      // tree below the path.
      Get(workspace, localPath, VersionSpec.Latest, RecursionType.Full, GetOptions.GetAll);
    }


    private static GetStatus Get(Workspace workspace, string localPath, VersionSpec versionSpec, RecursionType recursionType, GetOptions getOptions)
    {
      GetStatus retVal;

      if (workspace == null)
      {
        throw new ArgumentNullException("workspace");
      }
      if (string.IsNullOrEmpty(localPath))
      {
        throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "localPath");
      }

      // The result is logged before it is returned, so callers that ignore the status still leave
      // a record of failures.
      retVal = workspace.Get(new string[] { localPath }, versionSpec, recursionType, getOptions);

      Log(retVal);

      return retVal;
    }


    /// <summary>
    /// Writes two summary lines, then one message and one server path for each failure.
    /// </summary>
    private static void Log(GetStatus gs)
    {
      LogHelper.Log(string.Format(CultureInfo.InvariantCulture, TfsInfrastructures.TextGetStatusNoAction, gs.NoActionNeeded, gs.HaveResolvableWarnings));
      LogHelper.Log(string.Format(CultureInfo.InvariantCulture, TfsInfrastructures.TextGetStatus, gs.NumOperations, gs.NumWarnings, gs.NumConflicts, gs.NumFailures));

      // print out all of the failures
      foreach (Failure failure in gs.GetFailures())
      {
        // the localized formatted message is useful to show in the UI
        // or to log on the console
        LogHelper.Log(failure.GetFormattedMessage());
        LogHelper.Log(failure.ServerItem);
      }
    }


    private static int Edit(Workspace workspace, string localPath, RecursionType recursionType)
    {
      if (workspace == null)
        throw new ArgumentNullException("workspace");
      if (string.IsNullOrEmpty(localPath))
        throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "localPath");
      return workspace.PendEdit(new string[] { localPath }, recursionType, null, LockLevel.None);
    }


    private static int Add(Workspace workspace, string localPath, bool isRecursive, bool checkIn)
    {
      return Add(workspace, localPath, isRecursive, null, checkIn);
    }


    /// <summary>
    /// A null fileType leaves file type detection to the server. When checkIn is true, every
    /// pending change in the workspace is committed, not only this add.
    /// </summary>
    private static int Add(Workspace workspace, string localPath, bool isRecursive, string fileType, bool checkIn)
    {
      if (workspace == null)
      {
        throw new ArgumentNullException("workspace");
      }
      if (string.IsNullOrEmpty(localPath))
      {
        throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "localPath");
      }

      int retVal = workspace.PendAdd(new string[] { localPath }, isRecursive, fileType, LockLevel.None);

      if (checkIn == true)
      {
        CheckIn(workspace);
      }

      return retVal;
    }


    /// <summary>
    /// When checkIn is true, all pending changes in the workspace are committed along with this
    /// delete.
    /// </summary>
    private static int Delete(Workspace workspace, string localPath, RecursionType recursionType, bool checkIn)
    {
      if (workspace == null)
      {
        throw new ArgumentNullException("workspace");
      }
      if (string.IsNullOrEmpty(localPath))
      {
        throw new ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "localPath");
      }

      int retVal = workspace.PendDelete(new string[] { localPath }, recursionType, LockLevel.None);

      if (checkIn == true)
      {
        CheckIn(workspace);
      }

      return retVal;
    }


    /// <summary>
    /// Returns 0 without calling the server when nothing is pending; otherwise it undoes every
    /// pending change.
    /// </summary>
    private static int Undo(Workspace workspace)
    {
      if (workspace == null)
      {
        throw new ArgumentNullException("workspace");
      }

      PendingChange[] pendingChangeArray = workspace.GetPendingChanges();
      if (pendingChangeArray == null || pendingChangeArray.Length == 0)
        return 0;

      return workspace.Undo(pendingChangeArray);
    }


    private static int CheckIn(Workspace workspace)
    {
      return CheckIn(workspace, null);
    }


    private static int CheckIn(Workspace workspace, string comment)
    {
      return CheckIn(workspace, comment, null, null);
    }


    /// <summary>
    /// Returns 0 when nothing is pending; otherwise it returns the changeset number of a check-in
    /// that covers all pending changes. Each note key and value becomes one field value; for
    /// example, {"Reviewer": "x"} gives one field named Reviewer. Each work item ID is loaded and
    /// attached with its action, so {42: Associate} links work item 42. No policy override is
    /// passed.
    /// </summary>
    private static int CheckIn(Workspace workspace, string comment, Dictionary<string, string> checkinNotes, Dictionary<int, WorkItemCheckinAction> workItemCheckinActions)
    {
      if (workspace == null)
      {
        throw new ArgumentNullException("workspace");
      }

      PendingChange[] pendingChangeArray = workspace.GetPendingChanges();
      if (pendingChangeArray == null || pendingChangeArray.Length == 0)
        return 0;

      CheckinNote checkinNote = null;
      if (checkinNotes != null)
      {
        List<CheckinNoteFieldValue> checkinNoteFieldValueList = new List<CheckinNoteFieldValue>();
        foreach (string s in checkinNotes.Keys)
          checkinNoteFieldValueList.Add(new CheckinNoteFieldValue(s, checkinNotes[s]));
        checkinNote = new CheckinNote(checkinNoteFieldValueList.ToArray());
      }

      WorkItemCheckinInfo[] workItemCheckinInfoArray = null;
      if (workItemCheckinActions != null)
      {
        List<WorkItemCheckinInfo> workItemCheckinInfoList = new List<WorkItemCheckinInfo>();
        // Built from the workspace's own server connection, so work item IDs are looked up on the
        // same server that receives the check-in.
        WorkItemStore workItemStore = new WorkItemStore(workspace.VersionControlServer.TeamFoundationServer);
        foreach (int workItemId in workItemCheckinActions.Keys)
          workItemCheckinInfoList.Add(new WorkItemCheckinInfo(workItemStore.GetWorkItem(workItemId), workItemCheckinActions[workItemId]));
        workItemCheckinInfoArray = workItemCheckinInfoList.ToArray();
      }

      return workspace.CheckIn(pendingChangeArray, comment, checkinNote, workItemCheckinInfoArray, null);
    }
  }
}
