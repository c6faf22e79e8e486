/*
 * Wraps one team project on a Team Foundation Server to manage its area and iteration trees, its
 * application groups and their members, and its access control entries. The constructor connects
 * to the server and loads the project from a refreshed work item store cache. The structure, group
 * security and authorization services are fetched from the server on first use and cached in
 * fields. Trees are exported as nested Node elements and imported by creating nodes one by one,
 * then reloading the project to map source Ids to the new node Ids. Static members take a server
 * and project name, build a new helper or fetch a structure service, and forward the call, so each
 * static call connects again.
 */
#region Imports
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using RALLAZO.Infrastructures;
using RALLAZO.TfsInterfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.XPath;
using Node = Microsoft.TeamFoundation.WorkItemTracking.Client.Node;

#endregion

namespace RALLAZO.TfsInfrastructures
{

    #region TeamProjectHelper Class
    public class TeamProjectHelper
    {
        #region Constants
        /// <summary>
        /// Grant labels written into Permission.Grant by getGrant and copyAccessControlEntry: an
        /// entry whose deny flag is set becomes STR_DENY and any other entry becomes STR_ALLOW.
        /// </summary>
        private const string STR_ALLOW = "Allow";
        private const string STR_DENY = "Deny";

        /// <summary>
        /// The object token whose access control list holds the server-wide permissions read and
        /// changed by the global permission methods. Project permissions use getProjectUri instead.
        /// </summary>
        private const string STR_NAMESPACE = "$NAMESPACE";
        #endregion

        #region Instance Fields

        /// <summary>
        /// Set once by the constructor from TfsServerHelper and used to fetch every service this
        /// instance works with.
        /// </summary>
        private TeamFoundationServer m_Server;
        /// <summary>
        /// Replaced by each refreshProject call, so the area and iteration trees read after an
        /// import come from a fresh cache and not from the copy loaded by the constructor.
        /// </summary>
        private Project m_Project;                          // in the form of 'teamProjectCollection/project_name'
        /// <summary>
        /// Filled lazily by the CommonStructureService property or by ensureCommonStructureService,
        /// whichever runs first. After that the same instance is reused.
        /// </summary>
        private ICommonStructureService m_CommonStructureService;
        /// <summary>
        /// Filled lazily by the GroupSecurityService property. Every group, membership and identity
        /// lookup in this class goes through it.
        /// </summary>
        private IGroupSecurityService m_GroupSecurityService;
        /// <summary>
        /// Filled lazily by the private AuthorizationService property, which all ACL reads and
        /// writes use.
        /// </summary>
        private IAuthorizationService m_AuthorizationService;
        
        #endregion

        #region Instance Properties

        public TeamFoundationServer Server
        {
            get { return m_Server; }
        }

        /// <summary>
        /// Reads m_Project without a null check. The constructor either sets it or throws, because
        /// GetTeamProject raises an exception when the name is missing from the store.
        /// </summary>
        public String TeamProjectName { get { return m_Project.Name; } }

        /// <summary>
        /// Returns null when no server reference is held. Otherwise returns the name reported by
        /// the server object.
        /// </summary>
        public String ServerName { get { if (m_Server == null) return null; else return m_Server.Name; } }

        /// <summary>
        /// Returns the absolute form of the project URI, which is the scope string passed to
        /// ListApplicationGroups and CreateApplicationGroup elsewhere in this class.
        /// </summary>
        public String TeamProjectUri { get { if (m_Project == null) return null; else return m_Project.Uri.AbsoluteUri; } }

        public ICommonStructureService CommonStructureService
        {
            // Asks the server for the service only on the first read. Later reads return the
            // cached field, so every caller shares one service object per helper.
            get
            {
                if (m_CommonStructureService == null)
                {
                    m_CommonStructureService =
                        (ICommonStructureService)m_Server.GetService(typeof(ICommonStructureService));
                }

                return m_CommonStructureService;
            }
        }

        public IGroupSecurityService GroupSecurityService
        {
            // Lazy lookup like CommonStructureService. It is fetched only when a group, membership
            // or identity method first runs.
            get
            {
                if (m_GroupSecurityService == null)
                {
                    m_GroupSecurityService =
                            (IGroupSecurityService)m_Server.GetService(typeof(IGroupSecurityService));
                }

                return m_GroupSecurityService;
            }
        }

        /// <summary>
        /// Private because only the ACL helpers and SetGlobalPermissions need it. It is created
        /// lazily on the first permission read or write.
        /// </summary>
        private IAuthorizationService AuthorizationService
        {
            get
            {
                if (m_AuthorizationService == null)
                    m_AuthorizationService =
                            (IAuthorizationService)m_Server.GetService(typeof(IAuthorizationService));

                return m_AuthorizationService;
            }
        }

        #endregion

        #region Constructors

        /// <param name="teamProjectName">Team Project Collection / Team Project Name</param>
        public TeamProjectHelper(String serverName, String teamProjectName)
        {
            // Get team foundation server and team project references.
            m_Server = TfsServerHelper.GetServer(serverName);
            // Refreshes the work item store cache before looking the project up by name. A project
            // that does not exist makes this throw TfsUtilitiesException, so no helper is built
            // for it.
            refreshProject(teamProjectName);
        #endregion
        }

        /// <summary>
        /// Writes an AreaPath root element whose children are nested Node elements with Id, Name
        /// and Path attributes. The file is overwritten if it exists.
        /// </summary>
        public void ExportAreaPath(String outputFile)
        {
            exportNodesHierarchy(outputFile, "AreaPath", m_Project.AreaRootNodes);
        }

        /// <summary>
        /// Same format as ExportAreaPath, but with an Iterations root element and the iteration
        /// tree.
        /// </summary>
        public void ExportIterations(String outputFile)
        {
            exportNodesHierarchy(outputFile, "Iterations", m_Project.IterationRootNodes);
        }

        /// <summary>
        /// Takes the parent as a node URI, while the static CreateNode overload takes a
        /// classification path and resolves it first. Returns the URI of the new node.
        /// </summary>
        public String CreateNode(String nodeName, String parentNodeUri)
        {
            if (String.IsNullOrEmpty(nodeName))
            {
                throw new ArgumentException(
                    TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "nodeName");
            }

            if (String.IsNullOrEmpty(parentNodeUri))
            {
                throw new ArgumentException(
                    TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "parentNodeUri");
            }

            ensureCommonStructureService();
            String nodeUri = null;
            // Only SoapException is wrapped into TfsUtilitiesException, with the node name, the
            // parent URI and the server message. Other exceptions reach the caller unchanged.
            try
            {
                nodeUri = CommonStructureService.CreateNode(nodeName, parentNodeUri);
            }
            catch (SoapException se)
            {
                throw new TfsUtilitiesException(
                    String.Format(CultureInfo.InvariantCulture,
                    "Cannot create node '{0}' at under '{1}'. Error message: {2}",
                    nodeName,
                    parentNodeUri,
                    se.Message));
            }

            return nodeUri;
        }

        /// <summary>
        /// The input is expected to hold nested elements with Name and Id attributes, the same
        /// shape ExportAreaPath writes. The result maps each source Id to the numeric Id of the
        /// created node, with key "0" for the project's Area root.
        /// </summary>
        public Dictionary<String, String> ImportAreaPath(IXPathNavigable area)
        {
            return importHierarchy(area, "Area", Node.TreeType.Area);
        }

        /// <summary>
        /// Same as ImportAreaPath, but nodes are created under the project's Iteration root and
        /// resolved in the iteration tree.
        /// </summary>
        public Dictionary<String, String> ImportIterations(IXPathNavigable iterations)
        {
            return importHierarchy(iterations, "Iteration", Node.TreeType.Iteration);
        }

        /// <summary>
        /// A null identity is ignored. The node is resolved from its full classification path, and
        /// the entry is added with its deny flag set to the inverse of allow.
        /// </summary>
        public void SetAreaPathPermission(String nodePath, Identity id, String permission, Boolean allow)
        {
            if (id == null) return;

            NodeInfo node = getAreaPathNode(nodePath);
            grantPermission(node.Uri, id.Sid, permission, allow);
        }
        
        /// <summary>
        /// Resolves the account name with direct membership only. When the lookup yields null, the
        /// Identity overload returns without changing anything.
        /// </summary>
        public void SetAreaPathPermission(String nodePath, String userName, String permission, Boolean allow)
        {
            Identity id = GetMemberIdentity(userName);
            SetAreaPathPermission(nodePath, id, permission, allow);
        }

        /// <summary>
        /// Project-level entries are keyed by getProjectUri, the project URI with a "$PROJECT:"
        /// prefix, and not by the bare project URI.
        /// </summary>
        public void SetProjectPermission(Identity id, String permission, Boolean allow)
        {
            if (id == null) return;
            grantPermission(getProjectUri(), id.Sid, permission, allow);
        }

        /// <summary>
        /// Removes only the first entry whose action and SID both match, ignoring case. Nothing
        /// happens when no entry matches.
        /// </summary>
        public void RemoveProjectPermission(Identity id, String permission)
        {
            if (id == null) return;
            removePermission(getProjectUri(), id.Sid, permission);
        }

        /// <summary>
        /// Resolves the area node from its path, then removes the matching entry from that node's
        /// list as RemoveProjectPermission does.
        /// </summary>
        public void RemoveAreaPathPermission(String nodePath, Identity id, String permission)
        {
            if (id == null) return;
            NodeInfo node = getAreaPathNode(nodePath);
            removePermission(node.Uri, id.Sid, permission);
        }

        /// <param name="id">The unique identifier whose actionID are retrieved.</param>
        public List<AccessControlEntry> GetGlobalPermissions(Identity id)
        {
            // Returns every entry on the global object whose SID equals the identity's SID,
            // ignoring case, whether it allows or denies.
            return getNodePermissions(STR_NAMESPACE, id.Sid);
        }

        public List<AccessControlEntry> GetProjectPermissions(Identity id)
        {
            return getNodePermissions(getProjectUri(), id.Sid);
        }

        /// <summary>
        /// Builds one result node per classification node under each area root. It reads the node
        /// XML with children for that root, takes the Node elements directly under the returned
        /// element, and collects the identity's entries on each of them.
        /// </summary>
        public List<RALLAZO.TfsInterfaces.Node> GetAreaPathPermissions(Identity id)
        {
            List<RALLAZO.TfsInterfaces.Node> nodes = new List<RALLAZO.TfsInterfaces.Node>();

            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Node child in m_Project.AreaRootNodes)
            {
                XmlElement elt = CommonStructureService.GetNodesXml(new String[] { child.Uri.AbsoluteUri }, true);
                // A root for which the service returns no XML is skipped, and the next root is
                // processed.
                if (elt == null) continue;

                XmlNodeList leafNodes = elt.SelectNodes("Node");
                if (leafNodes == null) continue;

                foreach (XmlNode leaf in leafNodes)
                {
                    RALLAZO.TfsInterfaces.Node node = new RALLAZO.TfsInterfaces.Node();
                    node.Path = XmlDocumentHelper.GetAttribute(leaf, "@Path");

                    String areaPathUri = XmlDocumentHelper.GetAttribute(leaf, "@NodeID");
                    // An element without a Path or NodeID attribute is skipped, because its
                    // entries cannot be looked up or reported.
                    if (String.IsNullOrEmpty(node.Path) || String.IsNullOrEmpty(areaPathUri)) continue;

                    List<AccessControlEntry> entries = getNodePermissions(areaPathUri, id.Sid);

                    // Entries are converted with their action as the name and Allow or Deny as the
                    // grant. IsInherited is left at its default.
                    CopyAccessControlList(entries, node.Permissions);
                    // Nodes where the identity has no entry are left out, so an identity with no
                    // area permissions yields an empty list.
                    if (node.Permissions.Count > 0) nodes.Add(node);
                }
            }

            return nodes;
        }

        /// <param name="id">
        /// The unique identifier whose global permissions ACL will be set. This identifier is obtained with 'RetrieveIdentity'
        /// or with 'GetIdentities' methods. And its Sid is typically in this form 'S-x-xx-xx-....-445'
        /// </param>
        public void SetGlobalPermissions(Identity id, String permission, Boolean allow)
        {
            if (id == null) return;
            // AccessControlEntry takes a deny flag as its third argument, so allow is negated. For
            // example, allow true gives deny false.
            AuthorizationService.AddAccessControlEntry(STR_NAMESPACE, new AccessControlEntry(permission, id.Sid, !allow));
        }

        public void RemoveGlobalPermission(Identity id, String permission)
        {
            if (id == null) return;
            removePermission(STR_NAMESPACE, id.Sid, permission);
        }

        /// <summary>
        /// The order of the checks matters. An identity with no domain always gets "[SERVER]\" plus
        /// its display name, even when it is an application group. Windows users and groups give
        /// "Domain\Account". Application groups with a domain get the project name in brackets. Any
        /// other identity gives just its display name.
        /// </summary>
        public String FormatIdDisplay(Identity id)
        {
            if (id == null) return null;

            if (String.IsNullOrEmpty(id.Domain)) return @"[SERVER]\" + id.DisplayName;
            else if (id.Type == IdentityType.WindowsGroup || id.Type == IdentityType.WindowsUser)
                return (id.Domain + @"\" + id.AccountName);
            else if (id.Type == IdentityType.ApplicationGroup)
                return @"[" + m_Project.Name + @"]\" + id.DisplayName;
            else return id.DisplayName;
        }

        /// <summary>
        /// Returns an empty string when the service yields no project. Any exception is swallowed
        /// and the URI itself is returned, so the caller always gets a string.
        /// </summary>
        public String GetProjectName(String projectUri)
        {
            try
            {
                ProjectInfo proj = CommonStructureService.GetProject(projectUri);
                return proj == null ? String.Empty : proj.Name;
            }
            catch
            {
                return projectUri;
            }
        }

        /// <param name="id">GroupID must be read whith Microsoft.TeamFoundation.Server.IGroupSecurityService</param>
        public String GetFullName(Identity id)
        {
            // Unlike FormatIdDisplay, every application group is prefixed with this helper's
            // project name, whatever its own scope, and every other identity becomes
            // Domain\Account.
            if (id == null) return null;

            if (id.Type == IdentityType.ApplicationGroup)
                return String.Format(CultureInfo.InvariantCulture, @"[{0}]\{1}", TeamProjectName, id.DisplayName);

            else
                return id.Domain + @"\" + id.AccountName;
        }

        /// <summary>
        /// Turns one object picker selection into a server identity. An empty path or one with the
        /// WinNT: prefix is resolved by account name. Any other path is normalized by ADHelper and
        /// resolved by distinguished name.
        /// </summary>
        private Identity getIdentity(DS_SELECTION selection)
        {
            Identity id = null;

            string path = selection.pwzADsPath;
            if (string.IsNullOrEmpty(path) || path.StartsWith("WinNT:"))
            {
                id = GroupSecurityService.ReadIdentityFromSource(SearchFactor.AccountName, selection.pwzName);
            }

            else
            {
                string normalizedEntryPath = ADHelper.NormalizeDN(path);
                id = GroupSecurityService.ReadIdentityFromSource(SearchFactor.DistinguishedName, normalizedEntryPath);
            }

            return id;
        }

        /// <summary>
        /// Opens the account picker for the given window handle. A count of zero returns null,
        /// which the public callers pass on as null.
        /// </summary>
        private static DS_SELECTION[] getIdentities(IntPtr hWnd, Boolean isMultiselect, Boolean allowGroups)
        {
            int count = 0;
            DS_SELECTION[] selections = null;
            ObjectPickerWrapper.GetSelectedAccounts(
                hWnd, null, isMultiselect, allowGroups, out count, out selections);
            
            if (count == 0) return null;

            return selections;
        }

        /// <summary>
        /// Allows multiple selections. The wait cursor stays up while each selection is resolved
        /// with a separate service call. The array keeps the order of the selections, and each
        /// lookup result is added as returned.
        /// </summary>
        public Identity[] GetIdentities(IntPtr hWnd, Boolean allowGroups)
        {
            DS_SELECTION[] selections = getIdentities(hWnd, true, allowGroups);
            if (selections == null) return null;

            List<Identity> ids = new List<Identity>();

            using (WaitCursor wc = new WaitCursor())
            {
                foreach (DS_SELECTION selection in selections)
                {
                    Identity id = this.getIdentity(selection);
                    ids.Add(id);
                }

                return ids.ToArray();
            }
        }

        /// <summary>
        /// Single-selection variant. Only the first selection is resolved.
        /// </summary>
        public Identity GetIdentity(IntPtr hWnd, Boolean allowGroups)
        {
            DS_SELECTION[] selections = getIdentities(hWnd, false, allowGroups);
            if (selections == null) return null;

            using (WaitCursor wc = new WaitCursor())
            {
                return this.getIdentity(selections[0]);
            }
        }

        #region AddMember Method Implementation.
        //http://msdn.microsoft.com/en-us/library/bb130289.aspx

        public void AddMember(String groupName, String userName)
        {
            // Missing arguments make the call a silent no-op rather than an error.
            if (String.IsNullOrEmpty(groupName) || String.IsNullOrEmpty(userName)) return;

            // Strips a bracketed scope prefix so the bare name can be matched against group
            // display names.
            groupName = resolveGroupName(groupName);
            Identity applicationGroup;
            String sidString;
            // Throws when the group is not found. The user name is translated to a Windows SID
            // through NTAccount, so it must be an account Windows can resolve.
            getMember(groupName, userName, out applicationGroup, out sidString);
            // Adds the member only if it is not already one, so calling this twice for the same
            // user changes nothing the second time.
            addGroupMember(applicationGroup.Sid, sidString);
        }

        public void AddMember(String groupName, Identity id)
        {
            if (id == null) return;
            if (String.IsNullOrEmpty(groupName)) return;

            groupName = resolveGroupName(groupName);
            Identity applicationGroup = getGroup(groupName);
            addGroupMember(applicationGroup.Sid, id.Sid);
        }

        /// <summary>
        /// Drops everything up to the first ']' plus one more character, the separator after it.
        /// For example, "[Proj]\Readers" has ']' at index 5, so Substring(7) gives "Readers". A
        /// name with no ']' is returned unchanged.
        /// </summary>
        private static String resolveGroupName(String groupName)
        {
            int index = groupName.IndexOf(']');
            if (index >= 0)
                return groupName.Substring(index + 2);
            else
                return groupName;
        }

        /// <summary>
        /// Only groupName is passed through resolveGroupName. memberGroupName must already be a
        /// bare display name. Both groups are found through checkGroup, which searches the project
        /// first and then the server.
        /// </summary>
        public void AddGroupAsMember(String groupName, String memberGroupName)
        {
            if (String.IsNullOrEmpty(groupName) || String.IsNullOrEmpty(memberGroupName)) return;

            groupName = resolveGroupName(groupName);
            Identity applicationGroup = getGroup(groupName);
            Identity memberGroup = getGroup(memberGroupName);
            addGroupMember(applicationGroup.Sid, memberGroup.Sid);
        }
        #endregion

        #region RemoveMember Method Implementation.
        /// <summary>
        /// Checks membership before removing, so removing a user who is not a member is a no-op. A
        /// missing group still throws from getMember.
        /// </summary>
        public void RemoveMember(String groupName, String userName)
        {
            if (String.IsNullOrEmpty(groupName) || String.IsNullOrEmpty(userName)) return;

            groupName = resolveGroupName(groupName);
            Identity applicationGroup;
            String sidString;
            getMember(groupName, userName, out applicationGroup, out sidString);

            if (GroupSecurityService.IsMember(applicationGroup.Sid, sidString))
            {
                GroupSecurityService.RemoveMemberFromApplicationGroup(applicationGroup.Sid, sidString);
            }
        }

        /// <summary>
        /// The identity's SID is used directly, so no Windows account translation happens here,
        /// unlike the user name overload.
        /// </summary>
        public void RemoveMember(String groupName, Identity id)
        {
            if (id == null) return;

            groupName = resolveGroupName(groupName);
            Identity applicationGroup = getGroup(groupName);
            if (GroupSecurityService.IsMember(applicationGroup.Sid, id.Sid))
            {
                GroupSecurityService.RemoveMemberFromApplicationGroup(applicationGroup.Sid, id.Sid);
            }
        }
        #endregion

        #region CreateGroup Implementation.
        /// <summary>
        /// Returns null when the name or the description is empty. A group with the same name at
        /// project or server level raises an error. The new group is always created in this
        /// project's scope.
        /// </summary>
        public String CreateGroup(String groupName, String description)
        {
            if (String.IsNullOrEmpty(groupName) || String.IsNullOrEmpty(description)) return null;

            groupName = resolveGroupName(groupName);
            Identity group = checkGroup(groupName);
            if (group != null)
            {
                throw new TfsUtilitiesException(
                String.Format(CultureInfo.InvariantCulture,
                    "Group already exists. Group Name: {0}",
                    groupName));
            }

            return GroupSecurityService.CreateApplicationGroup(m_Project.Uri.AbsoluteUri, groupName, description);
        }

        /// <summary>
        /// Uses the same lookup as checkGroup. When no project group has this name, a server-level
        /// group with the name is the one deleted. An unknown name throws from getGroup.
        /// </summary>
        public void DeleteGroup(String groupName)
        {
            if (String.IsNullOrEmpty(groupName)) return;

            groupName = resolveGroupName(groupName);
            Identity applicationGroup = getGroup(groupName);
            GroupSecurityService.DeleteApplicationGroup(applicationGroup.Sid);
        }
        #endregion CreateGroup Implementation.

        #region GetMembersNames Methods
        /// <summary>
        /// Looks the group up through the Everyone group in checkGroupFull. Returns null when the
        /// group is not found. Otherwise returns one account name per direct member, in member
        /// order.
        /// </summary>
        public String[] GetMembersNames(String groupName)
        {
            groupName = resolveGroupName(groupName);
            Identity[] members = GetMembers(groupName);
            if (members == null) return null;

            String[] names = new String[members.Length];

            int i = 0;
            foreach (Identity id in members)
            {
                names[i++] = id.AccountName;
            }

            return names;
        }
        #endregion GetMembersNames Methods.

        #region ExportMembers Methods

        /// <summary>
        /// Opens the file for writing and replaces any existing content. An unknown group leaves
        /// the file empty.
        /// </summary>
        public void ExportMembers(String groupName, String outputFile)
        {
            using (StreamWriter sw = new StreamWriter(outputFile))
            {
                exportMembers(groupName, sw);
            }
        }

        /// <summary>
        /// Renders the member XML into memory and reads it back, so the DataSet tables are inferred
        /// from the Group and Member elements and their attributes.
        /// </summary>
        public DataSet ExportMembers(String groupName)
        {
            if (String.IsNullOrEmpty(groupName)) return null;
            groupName = resolveGroupName(groupName);

            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;

            using (MemoryStream ms = new MemoryStream())
            using (StreamWriter sw = new StreamWriter(ms))
            {
                exportMembers(groupName, sw);
                // An unknown group writes nothing, and an empty stream has no XML to read.
                if (ms.Length == 0) return null;

                // Seek BaseStream to the beginning position of BaseStream so that DataSet
                // object can read from the beginning of the stream immediately.
                ms.Seek(0, SeekOrigin.Begin);

                // The memory stream is still open here because the StreamWriter that owns it is
                // disposed only when the using block ends.
                ds.ReadXml(ms);
            }

            return ds;
        }
        #endregion

        #region GetGroups Methods
        /// <summary>
        /// Produces a single "Groups" table with one "Group" column and one row per display name.
        /// Project groups come first, then server groups, as GetGroups(true) returns them.
        /// </summary>
        public DataSet GetGroups()
        {
            Identity[] groups = this.GetGroups(true);
            if (groups == null) return null;

            DataSet ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            ds.Tables.Add("Groups");

            ds.Tables[0].Columns.Add("Group");
            foreach (Identity id in groups)
            {
                ds.Tables[0].Rows.Add(new Object[] { id.DisplayName });
            }

            return ds;
        }
        #endregion GetGroups Methods.

        /// <summary>
        /// Checks every project and server group in turn. Each group is reread by SID from its
        /// source so that its Members list is filled, and only the SIDs listed there are compared,
        /// so membership through a nested group is not expanded.
        /// </summary>
        public List<String> GetMemberGroups(Identity id)
        {
            Identity[] ids = this.GetGroups(true);
            if (ids == null) return null;

            List<String> groups = new List<String>();

            foreach (Identity identity in ids)
            {
                Identity group = GroupSecurityService.ReadIdentityFromSource(SearchFactor.Sid, identity.Sid);
                // Groups that cannot be reread are skipped instead of failing the whole scan.
                if (group == null)
                {
                    continue;
                }

                // Found if id is member of group.
                if (isGroupMember(group, id)) groups.Add(FormatIdDisplay(identity));
            }

            return groups;
        }

        /// <summary>
        /// Both names are compared ignoring case. For example, "SERVER1" and "proj" against a
        /// helper built for "server1" and "Proj" returns false, meaning the same project. A
        /// difference in either name returns true.
        /// </summary>
        public bool ProjectChanged(String serverName, String teamProjectName)
        {
            if (serverName == null)
                throw new ArgumentNullException("serverName");
            if (teamProjectName == null)
                throw new ArgumentNullException("teamProjectName");

            if (serverName.Equals(m_Server.Name, StringComparison.InvariantCultureIgnoreCase) &&
                teamProjectName.Equals(m_Project.Name, StringComparison.InvariantCultureIgnoreCase))
                return false;

            return true;
        }

        /// <summary>
        /// Resolves an account name with direct membership only. The result is passed on as
        /// returned and may be null.
        /// </summary>
        public Identity GetMemberIdentity(String userName)
        {
            return GroupSecurityService.ReadIdentity(SearchFactor.AccountName, userName, QueryMembership.Direct);
        }

        #region Private Methods.

        private static String getGrant(bool deny)
        {
            if (deny) return STR_DENY;
            else return STR_ALLOW;
        }

        /// <summary>
        /// Only the direct member list is compared, matching SIDs ignoring case with the invariant
        /// culture. A group with no member list counts as not containing the identity.
        /// </summary>
        private Boolean isGroupMember(Identity group, Identity id)
        {
            Identity[] members = GetMembers(group);
            if (members == null) return false;
            foreach (Identity member in members)
            {
                if (String.Compare(id.Sid, member.Sid, true, CultureInfo.InvariantCulture) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Project groups are listed by the project URI. When global groups are requested, server
        /// groups, listed with a null scope, are appended after them. A group present in both lists
        /// would appear twice.
        /// </summary>
        public Identity[] GetGroups(Boolean getGlobalGroups)
        {
            Identity[] projectGroups = GroupSecurityService.ListApplicationGroups(m_Project.Uri.AbsoluteUri);
            if (!getGlobalGroups) return projectGroups;

            List<Identity> groups = new List<Identity>();
            Identity[] globalGroups = GroupSecurityService.ListApplicationGroups(null);
            groups.AddRange(projectGroups);
            groups.AddRange(globalGroups);
            return groups.ToArray();
        }

        #region ExportMembers Method Implementation
        /// <summary>
        /// Writes &lt;Group Name=...&gt; with one Member element per direct member, holding Domain,
        /// AccountName, MailAddress and DisplayName. An unknown group returns before anything is
        /// written, which ExportMembers(String) relies on to detect it.
        /// </summary>
        private void exportMembers(String groupName, StreamWriter sw)
        {
            Identity[] members = GetMembers(groupName);
            if (members == null) return;

            XmlWriter xml = XmlWriter.Create(sw);

            xml.WriteStartElement("Group");
            XmlDocumentHelper.WriteAttribute(xml, "Name", groupName);

            foreach (Identity id in members)
            {
                xml.WriteStartElement("Member");

                XmlDocumentHelper.WriteAttribute(xml, "Domain", id.Domain);
                XmlDocumentHelper.WriteAttribute(xml, "AccountName", id.AccountName);
                XmlDocumentHelper.WriteAttribute(xml, "MailAddress", id.MailAddress);
                XmlDocumentHelper.WriteAttribute(xml, "DisplayName", id.DisplayName);

                xml.WriteEndElement();
            }
            xml.WriteEndElement();

            // The XmlWriter is never disposed, so both flushes are needed to push its buffered
            // text through the StreamWriter. Otherwise the memory stream in ExportMembers(String)
            // would still be empty when read.
            xml.Flush();
            sw.Flush();
        }
        #endregion
        /// <summary>
        /// The cache refresh comes before the lookup, so nodes created since the store was opened
        /// appear in the reloaded project's area and iteration trees.
        /// </summary>
        private void refreshProject(String teamProjectName)
        {
            WorkItemStore store = WorkItemHelper.GetWorkItemStore(m_Server);
            store.RefreshCache();
            m_Project = GetTeamProject(store, teamProjectName);
        }

        private void ensureCommonStructureService()
        {
            if (m_CommonStructureService == null)
            {
                m_CommonStructureService =
                    (ICommonStructureService)m_Server.GetService(typeof(ICommonStructureService));
            }
        }

        #region ImportHierarchy Method Implementations

        #region Public Method Implementations
        /// <summary>
        /// Example: for &lt;Area&gt;&lt;Node Id="1" Name="A"&gt;&lt;Node Id="2"
        /// Name="B"/&gt;&lt;/Node&gt;&lt;/Area&gt; with rootNodeName "Area", the root is found at
        /// "ProjectName\Area". The map becomes "0"→root URI, "1"→A's URI and "2"→B's URI, and
        /// getMapping then replaces each URI with the node's numeric Id.
        /// </summary>
        private Dictionary<String, String> importHierarchy(
            IXPathNavigable rootNode, String rootNodeName, Node.TreeType treeType)
        {
            if (rootNode == null) return null;

            XPathNavigator node = rootNode.CreateNavigator();
            // A null input or one without children returns null, and nothing is created on the
            // server.
            if (!node.HasChildren) return null;

            ensureCommonStructureService();
            NodeInfo root = CommonStructureService.GetNodeFromPath(
                String.Format(CultureInfo.InvariantCulture, @"{0}\{1}", m_Project.Name, rootNodeName));

            String rootUri = root.Uri;

            Dictionary<String, String> mapping = new Dictionary<String, String>();
            // Key "0" is reserved for the project root. A source Id that repeats, or that equals
            // "0", makes Dictionary.Add throw partway through, after some nodes have already been
            // created.
            mapping.Add("0", root.Uri);

            // Each top-level element is imported with the project root as parent. importNodes
            // returns the navigator to this same element, so MoveToNext continues with the next
            // sibling.
            node.MoveToFirstChild();
            do
            {
                importNodes(node, rootUri, mapping);

            } while (node.MoveToNext(XPathNodeType.Element));

            Dictionary<String, String> trueNodeIDMapping = null;
            try
            {
                trueNodeIDMapping = getMapping(treeType, mapping);
            }
            catch
            {
                /**Note: I do not know a reason why when calling CommonStructureService.CreateNode
                 * with MTM, it does not raise exception if the following warning is appeared:
                 * 
                 * TF50378: The following field changes were automatically merged:
                 * 
                 * System.TeamProject
                 * 
                 * The code just refreshes cache after 5 seconds if it raises exception
                 * */

                Thread.Sleep(5 * 1000);
                // The second attempt has no catch, so if the cache is still stale after the wait,
                // its exception reaches the caller.
                trueNodeIDMapping = getMapping(treeType, mapping);
            }

            return trueNodeIDMapping;
        }

        /// <summary>
        /// Reloads the project first, so the trees searched below include the nodes just created.
        /// Each URI is resolved through findNode, and the node Id is stored as an invariant-culture
        /// string.
        /// </summary>
        private Dictionary<String, String> getMapping(Node.TreeType treeType, Dictionary<String, String> mapping)
        {
            //Refresh project.
            refreshProject(m_Project.Name);

            Dictionary<String, String> trueNodeIDMapping = new Dictionary<String, String>();
            foreach (String key in mapping.Keys)
            {
                Node node = findNode(mapping[key], treeType);
                // If findNode yields null for a URI, reading Id throws. That exception is what
                // sends importHierarchy into its delayed retry.
                trueNodeIDMapping.Add(key, node.Id.ToString(CultureInfo.InvariantCulture));
            }

            return trueNodeIDMapping;
        }
        #endregion

        #region Private Method Implementations

        /// <summary>
        /// Searches depth-first in the area or iteration roots, depending on the tree type, and
        /// returns the first node whose URI matches.
        /// </summary>
        private Node findNode(String nodeUri, Node.TreeType treeType)
        {
            NodeCollection roots = treeType == Node.TreeType.Area ?
                m_Project.AreaRootNodes : m_Project.IterationRootNodes;

            foreach (Node root in roots)
            {
                Node node = findNode(root, nodeUri);
                if (node != null) return node;
            }

            // The project root node is not in the collection of root nodes, so a URI that matches
            // none of them falls back to the parent of the first root. With no root, the result
            // is null.
            if (roots.Count > 0) return roots[0].ParentNode;

            return null;
        }

        /// <summary>
        /// Compare Project root node's URI with node URI.
        /// If both are equal then return the root node, otherwise find the node in the Project hierarchy.
        /// </summary>
        /// <param name="root">Project root node in the hierarchy.</param>
        private Node findNode(Node root, String nodeUri)
        {
            if (root == null)
                throw new ArgumentNullException("root", "Hierarcy element can not be null");

            // URIs are compared ignoring case with the invariant culture, so a difference in
            // letter case still matches.
            if (String.Compare(root.Uri.AbsoluteUri, nodeUri, true, CultureInfo.InvariantCulture) == 0)
                return root;

            // A leaf that did not match returns null, so the caller moves on to the next sibling.
            if (!root.HasChildNodes) return null;

            foreach (Node childNode in root.ChildNodes)
            {
                Node node = findNode(childNode, nodeUri);
                if (node != null) return node;
            }

            return null;
        }

        /// <summary>
        /// Creates the node named by the Name attribute under parentUri and records its source Id
        /// against the URI read back from the service. It then recurses into child elements with
        /// the new node as parent.
        /// </summary>
        private void importNodes(XPathNavigator node, String parentUri, Dictionary<String, String> mapping)
        {
            String name = node.GetAttribute("Name", String.Empty);
            String nodeUri = CommonStructureService.CreateNode(name, parentUri);

            NodeInfo nodeInfo = CommonStructureService.GetNode(nodeUri);
            String id = node.GetAttribute("Id", String.Empty);
            mapping.Add(id, nodeInfo.Uri);

            if (!node.HasChildren) return;

            node.MoveToFirstChild();
            do
            {
                importNodes(node, nodeUri, mapping);

            } while (node.MoveToNext(XPathNodeType.Element));

            // Returns the navigator to this element after its children are walked. Without this
            // step the caller's MoveToNext would run from the last child and skip or misplace the
            // remaining siblings.
            node.MoveToParent();
        }

        #endregion

        #endregion

        /// <summary>
        /// Resolves both sides of a membership change. The group must exist or getGroup throws. The
        /// user name is translated to a SID by Windows, and NTAccount.Translate throws when the
        /// account cannot be mapped.
        /// </summary>
        private void getMember(
            String groupName,
            String userName,
            out Identity applicationGroup,
            out String sidString)
        {
            if (String.IsNullOrEmpty(userName))
            {
                throw new ArgumentException(
                    TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "userName");
            }

            applicationGroup = getGroup(groupName);

            //UserName matched.
            NTAccount user = new NTAccount(userName);

            // get the SID associated with the user account
            SecurityIdentifier userSID = (SecurityIdentifier)user.Translate(typeof(SecurityIdentifier));
            sidString = userSID.Value;
        }

        /// <summary>
        /// Throwing variant of checkGroup, used wherever a missing group must stop the operation.
        /// </summary>
        private Identity getGroup(String groupName)
        {
            Identity group = checkGroup(groupName);
            if (group == null)
            {
                throw new TfsUtilitiesException(
                String.Format(CultureInfo.InvariantCulture,
                    "Cannot find the group with the specified name. Group Name: {0}",
                    groupName));
            }

            return group;
        }

        /// <summary>
        /// Returns the first group in the scope whose display name matches, ignoring case with the
        /// current culture. A null projectUri lists server-level groups.
        /// </summary>
        private Identity getGroup(String groupName, String projectUri)
        {
            //get all groups in the team project.
            Identity[] groups = GroupSecurityService.ListApplicationGroups(projectUri);
            foreach (Identity group in groups)
            {
                // If found a matched groupname, return the group.
                if (group.DisplayName.Equals(groupName, StringComparison.CurrentCultureIgnoreCase))
                    return group;
            }

            // There is no matched groupname found.
            return null;
        }

        /// <summary>
        /// A project group shadows a server group with the same name, because the project scope is
        /// searched first and the server scope only when the project has no match.
        /// </summary>
        private Identity checkGroup(String groupName)
        {
            if (String.IsNullOrEmpty(groupName))
            {
                throw new ArgumentException(
                    TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "groupName");
            }

            Identity group = getGroup(groupName, m_Project.Uri.AbsoluteUri);
            if (group != null) return group;

            //Search in Server level.
            return getGroup(groupName, null);
        }

        /// <summary>
        /// The membership check makes the add idempotent. An existing member is left as it is.
        /// </summary>
        private void addGroupMember(String groupSid, String memberSid)
        {
            if (!GroupSecurityService.IsMember(groupSid, memberSid))
            {
                GroupSecurityService.AddMemberToApplicationGroup(groupSid, memberSid);
            }
        }

        /// <param name="group">must be obtained through i) 'RetrieveApplicationGroup' or ii) GroupSecurityService.ReadIdentity</param>
        public Identity[] GetMembers(Identity group)
        {
            // Returns null when there is no group or its member list was not filled. Otherwise
            // every member SID is reread with a separate call, and the array keeps the order of
            // Members.
            if (group == null) return null;
            if (group.Members == null) return null;

            Identity[] ids = new Identity[group.Members.Length];

            int i = 0;
            foreach (String member in group.Members)
            {
                Identity memberIdentity = GroupSecurityService.ReadIdentity(
                    SearchFactor.Sid, member, QueryMembership.Direct);

                ids[i++] = memberIdentity;
            }

            return ids;
        }

        /// <param name="groupName">in the form of 'Public HQ Backup Restore'</param>
        public Identity[] GetMembers(String groupName)
        {
            // Searches through the Everyone group rather than checkGroup, so the group is found
            // without listing each scope separately.
            Identity group = checkGroupFull(groupName);
            if (group == null) return null;

            return GetMembers(group);
        }

        /// <summary>
        /// Reads each direct member of the Everyone group by SID, one service call per member. A
        /// member matches when its display name equals groupName, ignoring case, and it has no
        /// domain or its domain equals this project's URI, which admits both server and project
        /// groups.
        /// </summary>
        private Identity checkGroupFull(String groupName)
        {
            //Gets the members of the everyone application group, which will include application groups.
            Identity everyoneGroup = GroupSecurityService.ReadIdentity(SearchFactor.EveryoneApplicationGroup, string.Empty, QueryMembership.Direct);
            if (everyoneGroup == null) return null;

            // Cycle through each group to group the existing groups.
            foreach (String groupSid in everyoneGroup.Members)
            {
                Identity applicationGroup =
                    GroupSecurityService.ReadIdentity(SearchFactor.Sid, groupSid, QueryMembership.Direct);

                // If found a matched group.
                if (applicationGroup.DisplayName.Equals(groupName, StringComparison.CurrentCultureIgnoreCase)
                    && (String.IsNullOrEmpty(applicationGroup.Domain) ||
                    applicationGroup.Domain.Equals(m_Project.Uri.AbsoluteUri)))
                    return applicationGroup;
            }

            // There is no matched group found.
            return null;
        }

        /// <param name="uri">can be either a project URI or a node URI in the form of 'vstfs:///Classification/Node/68a6f9b0-3f52-4a10-a865-413e294d0da3'</param>
        private AccessControlEntry getACL(String uri, String sid, String permission)
        {
            // Returns the first entry whose action and SID both match, ignoring case. Later
            // duplicates are not examined.
            AccessControlEntry[] entries = AuthorizationService.ReadAccessControlList(uri);
            foreach (AccessControlEntry entry in entries)
            {
                if (String.Compare(entry.ActionId, permission, true, CultureInfo.InvariantCulture) != 0) continue;
                if (String.Compare(entry.Sid, sid, true, CultureInfo.InvariantCulture) != 0) continue;

                return entry;
            }

            return null;
        }

        /// <summary>
        /// Removes at most one entry per call, the one getACL finds first.
        /// </summary>
        private void removePermission(String uri, String sid, String permission)
        {
            AccessControlEntry acl = getACL(uri, sid, permission);
            if (acl == null) return;
            AuthorizationService.RemoveAccessControlEntry(uri, acl);
        }

        /// <summary>
        /// The deny flag is the inverse of allow, so allow false adds a denying entry.
        /// </summary>
        private void grantPermission(String Uri, String Sid, String permission, Boolean allow)
        {
            AuthorizationService.AddAccessControlEntry(Uri, new AccessControlEntry(
                                                                   permission, Sid, !allow));
        }

        /// <summary>
        /// An empty path returns null instead of asking the service.
        /// </summary>
        private NodeInfo getAreaPathNode(String nodePath)
        {
            if (String.IsNullOrEmpty(nodePath)) return null;

            return CommonStructureService.GetNodeFromPath(nodePath);
        }

        /// <summary>
        /// Produces the object key for project-level access control lists: "$PROJECT:" followed by
        /// the absolute project URI.
        /// </summary>
        private String getProjectUri()
        {
            return "$PROJECT:" + m_Project.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Collects every entry for the SID, matched ignoring case, in the order the service
        /// returns them, including both allows and denies.
        /// </summary>
        private List<AccessControlEntry> getNodePermissions(String uri, String sid)
        {
            List<AccessControlEntry> permissions = new List<AccessControlEntry>();

            AccessControlEntry[] entries = AuthorizationService.ReadAccessControlList(uri);
            foreach (AccessControlEntry entry in entries)
            {
                if (String.Compare(entry.Sid, sid, true, CultureInfo.InvariantCulture) == 0) permissions.Add(entry);
            }

            return permissions;
        }

        #region Static Methods.
        /// <summary>
        /// True only when a project with this name, ignoring case, is in the Deleting state.
        /// </summary>
        public static Boolean CorruptTeamProjectExists(String teamFoundationServerUri, String teamProjectName)
        {
            if (getCorruptTeamProject(teamFoundationServerUri, teamProjectName) != null)
                return true;

            return false;
        }

        /// <summary>
        /// Matches the name ignoring case, whatever the project's state, so a project that is being
        /// deleted also counts as existing.
        /// </summary>
        public static Boolean TeamProjectExists(String teamFoundationServerUri, String teamProjectName)
        {
            if (getTeamProject(teamFoundationServerUri, teamProjectName) != null)
                return true;

            return false;
        }

        /// <summary>
        /// Throws instead of returning null when no project matches, so callers always get a URI.
        /// </summary>
        public static String GetTeamProjectUri(String teamFoundationServerUri, String teamProjectName)
        {
            ProjectInfo project = getTeamProject(teamFoundationServerUri, teamProjectName);
            if (project == null)
            {
                throw new TfsUtilitiesException("Team Project cannot be found. Team Project Name: " + teamProjectName);
            }

            return project.Uri;
        }

        /// <summary>
        /// Lists full node paths in preorder. Each node's path comes before the paths of its
        /// children, and the trees follow the order of the area roots.
        /// </summary>
        public static Collection<String> GetAreaPathNodes(String teamFoundationServerUri, String teamProjectName)
        {
            Project project = GetTeamProject(teamFoundationServerUri, teamProjectName);
            Collection<String> nodes = new Collection<String>();

            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Node node in project.AreaRootNodes)
            {
                addChildNodes(node, nodes);
            }

            return nodes;
        }

        public static void ExportAreaPath(String teamFoundationServerUri, String teamProjectName, String outputFile)
        {
            // Each static wrapper builds a new helper, which reconnects and refreshes the work
            // item cache before the instance method runs.
            TeamProjectHelper helper = new TeamProjectHelper(teamFoundationServerUri, teamProjectName);
            helper.ExportAreaPath(outputFile);
        }

        public static void ExportIterations(String teamFoundationServerUri, String teamProjectName, String outputFile)
        {
            TeamProjectHelper helper = new TeamProjectHelper(teamFoundationServerUri, teamProjectName);
            helper.ExportIterations(outputFile);
        }

        public static Dictionary<String, String> ImportAreaPath(
            String teamFoundationServerUri, String teamProjectName, IXPathNavigable area)
        {
            TeamProjectHelper helper = new TeamProjectHelper(teamFoundationServerUri, teamProjectName);
            return helper.ImportAreaPath(area);
        }

        public static Dictionary<String, String> ImportIterations(
            String teamFoundationServerUri, String teamProjectName, IXPathNavigable iterations)
        {
            TeamProjectHelper helper = new TeamProjectHelper(teamFoundationServerUri, teamProjectName);
            return helper.ImportIterations(iterations);
        }

        public static Collection<String> GetIterationNodes(String teamFoundationServerUri, String teamProjectName)
        {
            Project project = GetTeamProject(teamFoundationServerUri, teamProjectName);
            Collection<String> nodes = new Collection<String>();

            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Node node in project.IterationRootNodes)
            {
                addChildNodes(node, nodes);
            }

            return nodes;
        }
        #endregion

        #region Node Management.
        /// <summary>
        /// Takes the parent as a classification path. The path lookup is inside the try, so a SOAP
        /// failure while resolving the parent is also reported as TfsUtilitiesException.
        /// </summary>
        public static String CreateNode(String teamFoundationServerUri, String nodeName, String parentNodePath)
        {
            if (String.IsNullOrEmpty(nodeName))
            {
                throw new ArgumentException(
                    TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "nodeName");
            }

            if (String.IsNullOrEmpty(parentNodePath))
            {
                throw new ArgumentException(
                    TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "parentNodePath");
            }

            ICommonStructureService service = getCommonStructureService(teamFoundationServerUri);

            String nodeUri = null;
            try
            {
                NodeInfo parentNode = service.GetNodeFromPath(parentNodePath);
                nodeUri = service.CreateNode(nodeName, parentNode.Uri);
            }
            catch (SoapException se)
            {
                throw new TfsUtilitiesException(
                    String.Format(CultureInfo.InvariantCulture,
                    "Cannot create node '{0}' at path '{1}'. Error message: {2}",
                    nodeName,
                    parentNodePath,
                    se.Message));
            }

            return nodeUri;
        }

        /// <summary>
        /// Reports whether the path lookup yielded a node. An empty path throws from getNode.
        /// </summary>
        public static Boolean NodeExists(String teamFoundationServerUri, String nodePath)
        {
            ICommonStructureService service;
            NodeInfo node;

            getNode(teamFoundationServerUri, nodePath, out service, out node);
            if (node != null) return true;
            return false;
        }

        public static void DeleteNode(String teamFoundationServerUri, String nodePath)
        {
            ICommonStructureService service;
            NodeInfo node;

            // Deletes the node's whole branch. The node's own parent URI is passed as the second
            // argument.
            getNode(teamFoundationServerUri, nodePath, out service, out node);
            service.DeleteBranches(new String[] { node.Uri }, node.ParentUri);
        }

        public static void RenameNode(String teamFoundationServerUri, String nodePath, String newNodeName)
        {
            if (String.IsNullOrEmpty(newNodeName))
            {
                throw new ArgumentException(
                    TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "newNodeName");
            }

            ICommonStructureService service;
            NodeInfo node;

            getNode(teamFoundationServerUri, nodePath, out service, out node);
            service.RenameNode(node.Uri, newNodeName);
        }

        public static void MoveNodeUp(String teamFoundationServerUri, String nodePath)
        {
            ICommonStructureService service;
            NodeInfo node;

            getNode(teamFoundationServerUri, nodePath, out service, out node);
            // Moves the node one position earlier among its siblings. MoveNodeDown passes +1
            // instead.
            service.ReorderNode(node.Uri, -1);
        }

        public static void MoveNodeDown(String teamFoundationServerUri, String nodePath)
        {
            ICommonStructureService service;
            NodeInfo node;

            getNode(teamFoundationServerUri, nodePath, out service, out node);
            service.ReorderNode(node.Uri, 1);
        }


        /// <returns>Uri of the new parent node.</returns>
        public static String IndentNode(String teamFoundationServerUri, String nodePath)
        {
            ICommonStructureService service;
            NodeInfo node;

            getNode(teamFoundationServerUri, nodePath, out service, out node);
            // The previous sibling becomes the new parent. A node that is its parent's first child
            // has no previous sibling and cannot be indented.
            NodeInfo previousSiblingNode = getPreviousSiblingNode(service, node);
            if (previousSiblingNode == null)
            {
                throw new TfsUtilitiesException(
                    String.Format(CultureInfo.InvariantCulture,
                    "Cannot indent node '{0}': it is the first child of its parent.",
                    nodePath));
            }
            service.MoveBranch(node.Uri, previousSiblingNode.Uri);

            return previousSiblingNode.Uri;
        }

        public static String UnindentNode(String teamFoundationServerUri, String nodePath)
        {
            ICommonStructureService service;
            NodeInfo node;

            // Moves the node to its grandparent. For example, with A/B/C, unindenting C reads B
            // and moves C under A, returning A's URI.
            getNode(teamFoundationServerUri, nodePath, out service, out node);
            NodeInfo parentNode = service.GetNode(node.ParentUri);
            service.MoveBranch(node.Uri, parentNode.ParentUri);

            return parentNode.ParentUri;
        }
        #endregion

        #region Permission (ACL) Management.

        /// <summary>
        /// Each entry becomes one Permission with its action as the name and Allow or Deny as the
        /// grant. IsInherited stays at its default.
        /// </summary>
        public static void CopyAccessControlList(IEnumerable<AccessControlEntry> source, List<Permission> destination)
        {
            if (source == null || destination == null) return;

            foreach (AccessControlEntry entry in source)
            {
                Permission permission = new Permission();
                permission.Name = entry.ActionId;
                permission.Grant = getGrant(entry.Deny);
                destination.Add(permission);
            }
        }

        /// <summary>
        /// Expands each AccessEntry in a fixed order: direct allows, inherited allows, direct
        /// denies and inherited denies. One Permission is added per action name in each array.
        /// </summary>
        public static void CopyAccessControlList(AccessEntry[] source, List<Permission> destination)
        {
            if (source == null || destination == null) return;

            for (int i = 0; i < source.Length; ++i)
            {
                copyAccessControlEntry(destination, source[i].Allow, STR_ALLOW, false);
                copyAccessControlEntry(destination, source[i].AllowInherited, STR_ALLOW, true);
                copyAccessControlEntry(destination, source[i].Deny, STR_DENY, false);
                copyAccessControlEntry(destination, source[i].DenyInherited, STR_DENY, true);
            }
        }
        #endregion Permission (ACL) Management.

        #region Group Member Management.
        /// <summary>
        /// Like every group wrapper below, this builds a new helper for a single call and then
        /// drops it.
        /// </summary>
        public static void AddMember(String serverName, String teamProjectName, String groupName, String userName)
        {
            TeamProjectHelper helper = new TeamProjectHelper(serverName, teamProjectName);
            helper.AddMember(groupName, userName);
        }

        public static void AddGroupAsMember(String serverName, String teamProjectName, String groupName, String memberGroupName)
        {
            TeamProjectHelper helper = new TeamProjectHelper(serverName, teamProjectName);
            helper.AddGroupAsMember(groupName, memberGroupName);
        }

        public static void RemoveMember(String serverName, String teamProjectName, String groupName, String userName)
        {
            TeamProjectHelper helper = new TeamProjectHelper(serverName, teamProjectName);
            helper.RemoveMember(groupName, userName);
        }

        public static void CreateGroup(String serverName, String teamProjectName, String groupName, String description)
        {
            TeamProjectHelper helper = new TeamProjectHelper(serverName, teamProjectName);
            helper.CreateGroup(groupName, description);
        }

        public static void DeleteGroup(String serverName, String teamProjectName, String groupName)
        {
            TeamProjectHelper helper = new TeamProjectHelper(serverName, teamProjectName);
            helper.DeleteGroup(groupName);
        }

        public static String[] GetMembersNames(String serverName, String teamProjectName, String groupName)
        {
            TeamProjectHelper helper = new TeamProjectHelper(serverName, teamProjectName);
            return helper.GetMembersNames(groupName);
        }

        #region ExportMembers Methods

        public static void ExportMembers(String serverName, String teamProjectName, String groupName, String outputFile)
        {
            TeamProjectHelper helper = new TeamProjectHelper(serverName, teamProjectName);
            helper.ExportMembers(groupName, outputFile);
        }

        public static DataSet ExportMembers(String serverName, String teamProjectName, String groupName)
        {
            TeamProjectHelper helper = new TeamProjectHelper(serverName, teamProjectName);
            return helper.ExportMembers(groupName);
        }
        #endregion
        #endregion

        #region GetGroups Methods
        public static DataSet GetGroups(String serverName, String teamProjectName)
        {
            TeamProjectHelper h = new TeamProjectHelper(serverName, teamProjectName);
            return h.GetGroups();
        }
        #endregion GetGroups Methods.

        #endregion Group Member Management.

        #region Private Helper Methods.
        /// <summary>
        /// Adds one Permission per name with the given grant and inheritance flag, keeping the
        /// order of the array.
        /// </summary>
        private static void copyAccessControlEntry(
            List<Permission> destination, String[] permissionNames, String grant, Boolean isInherited)
        {
            foreach (String permissionName in permissionNames)
            {
                Permission permission = new Permission();
                permission.Name = permissionName;
                permission.Grant = grant;
                permission.IsInherited = isInherited;
                destination.Add(permission);
            }
        }

        /// <param name="teamProjectName">Team Project collection / Team Project Name.</param>
        private static ProjectInfo getTeamProject(String teamFoundationServerUri, String teamProjectName)
        {
            // The project name is passed to getAllProjects only so it is checked for being empty.
            // Every project on the server is listed and then filtered here.
            ProjectInfo[] projectInfos = getAllProjects(teamFoundationServerUri, teamProjectName);
            return getTeamProject(teamProjectName, projectInfos);
        }

        /// <summary>
        /// Returns the first project whose name matches, ignoring case with the current culture, in
        /// any state.
        /// </summary>
        private static ProjectInfo getTeamProject(String teamProjectName, ProjectInfo[] projectInfos)
        {
            foreach (ProjectInfo info in projectInfos)
            {
                if (teamProjectName.Equals(info.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return info;
                }
            }

            return null;
        }

        /// <param name="teamProjectName">Team Project collection/ Team Project Name.</param>
        private static ProjectInfo getCorruptTeamProject(String teamFoundationServerUri, String teamProjectName)
        {
            // Only projects in the Deleting state are considered, so a healthy project with the
            // same name is not reported.
            ProjectInfo[] projectInfos = getAllProjects(teamFoundationServerUri, teamProjectName);
            foreach (ProjectInfo info in projectInfos)
            {
                if (info.Status == ProjectState.Deleting)
                {
                    if (teamProjectName.Equals(info.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return info;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Rejects an empty name before contacting the server, then returns the full project list
        /// from a newly fetched structure service.
        /// </summary>
        private static ProjectInfo[] getAllProjects(String teamFoundationServerUri, String teamProjectName)
        {
            if (String.IsNullOrEmpty(teamProjectName))
            {
                throw new ArgumentException(
                    TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "teamProjectName");
            }

            ICommonStructureService css = getCommonStructureService(teamFoundationServerUri);
            return css.ListAllProjects();
        }

        /// <summary>
        /// Connects to the server on every call. Static members do not share or cache this service.
        /// </summary>
        private static ICommonStructureService getCommonStructureService(String teamFoundationServerUri)
        {
            TeamFoundationServer server = TfsServerHelper.GetServer(teamFoundationServerUri);
            return (ICommonStructureService)
                server.GetService(typeof(ICommonStructureService));
        }

        /// <summary>
        /// Reads the parent with its children and walks the parent's child list two levels below
        /// the returned element. Each child before the match is read with GetNode. The first child
        /// yields null, and a node that is not found yields the last child.
        /// </summary>
        private static NodeInfo getPreviousSiblingNode(ICommonStructureService service, NodeInfo node)
        {
            XmlElement xmlElement = service.GetNodesXml(new String[] { node.ParentUri }, true);
            XmlNodeList children = xmlElement.FirstChild.FirstChild.ChildNodes;

            NodeInfo previousSibling = null;

            foreach (XmlNode child in children)
            {
                if (child.Attributes["NodeID"].Value.Equals(node.Uri, StringComparison.CurrentCultureIgnoreCase))
                {
                    return previousSibling;
                }

                previousSibling = service.GetNode(child.Attributes["NodeID"].Value);
            }

            return previousSibling;
        }

        /// <summary>
        /// Rejects an empty path, then returns both a new structure service and the node found at
        /// the path, so callers can reuse the service for their next call.
        /// </summary>
        private static void getNode(
            String teamFoundationServerUri,
            String nodePath,
            out ICommonStructureService commonStructureService,
            out NodeInfo node)
        {
            if (String.IsNullOrEmpty(nodePath))
            {
                throw new ArgumentException(
                    TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "nodePath");
            }

            commonStructureService = getCommonStructureService(teamFoundationServerUri);
            node = commonStructureService.GetNodeFromPath(nodePath);
        }

        /// <summary>
        /// Preorder walk: the node's path is added before any of its children's paths.
        /// </summary>
        private static void addChildNodes(Microsoft.TeamFoundation.WorkItemTracking.Client.Node classificationNode, Collection<String> nodes)
        {
            nodes.Add(classificationNode.Path);

            if (!classificationNode.HasChildNodes) return;

            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Node node in classificationNode.ChildNodes)
            {
                addChildNodes(node, nodes);
            }
        }

        /// <summary>
        /// Writes the Id, Name and Path attributes that importHierarchy later reads back as Id and
        /// Name. Children are nested inside their parent's element, so the XML mirrors the tree.
        /// </summary>
        private static void addChildNodes(XmlWriter xml, Microsoft.TeamFoundation.WorkItemTracking.Client.Node classificationNode)
        {
            xml.WriteStartElement("Node");
            XmlDocumentHelper.WriteAttribute(xml, "Id", classificationNode.Id);
            XmlDocumentHelper.WriteAttribute(xml, "Name", classificationNode.Name);
            XmlDocumentHelper.WriteAttribute(xml, "Path", classificationNode.Path);

            if (classificationNode.HasChildNodes)
            {
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Node node in classificationNode.ChildNodes)
                {
                    addChildNodes(xml, node);
                }
            }

            xml.WriteEndElement();
        }

        /// <summary>
        /// Overwrites the output file. The root element is named by the caller, and each root node
        /// is written with its whole subtree. Both flushes push the undisposed XmlWriter's buffer
        /// into the file before the using block closes it.
        /// </summary>
        private static void exportNodesHierarchy(
            String outputFile, String nodeName, Microsoft.TeamFoundation.WorkItemTracking.Client.NodeCollection nodes)
        {
            using (StreamWriter sw = new StreamWriter(outputFile))
            {
                XmlWriter xml = XmlWriter.Create(sw);

                xml.WriteStartElement(nodeName);
                foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Node node in nodes)
                {
                    addChildNodes(xml, node);
                }
                xml.WriteEndElement();

                xml.Flush();
                sw.Flush();
            }
        }
        #endregion

        #region GetTeamProject Method Implementation
        /// <summary>
        /// Opens a work item store for the server by name. This store is not cache-refreshed here,
        /// unlike the one used by refreshProject.
        /// </summary>
        internal static Project GetTeamProject(String serverName, String teamProjectName)
        {
            WorkItemStore store;
            Project project;

            GetTeamProject(serverName, teamProjectName, out store, out project);
            return project;
        }

        /// <summary>
        /// Rejects an empty name, and raises TfsUtilitiesException with the name appended when the
        /// store has no such project.
        /// </summary>
        internal static Project GetTeamProject(WorkItemStore store, String teamProjectName)
        {
            if (String.IsNullOrEmpty(teamProjectName))
            {
                throw new ArgumentException(
                    TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "teamProjectName");
            }

            if (!store.Projects.Contains(teamProjectName))
            {
                throw new TfsUtilitiesException(
                    TfsInfrastructures.ErrorTeamProjectCannotBeFound + teamProjectName);
            }
            return store.Projects[teamProjectName];
        }

        /// <summary>
        /// Returns the store as well, so callers can keep using the same connection for work item
        /// queries.
        /// </summary>
        internal static void GetTeamProject(String serverName, String teamProjectName,
            out WorkItemStore store, out Project teamProject)
        {
            store = WorkItemHelper.GetWorkItemStore(serverName);
            teamProject = GetTeamProject(store, teamProjectName);
        }
        #endregion
    }
    #endregion
}
