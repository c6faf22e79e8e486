// Stand-in for Microsoft.TeamFoundation.Server.IAuthorizationService and AccessControlEntry (see
// README): the access control entries of security.xml. An object is the server's namespace
// ($NAMESPACE), a project ($PROJECT:{project URI}) or an area or iteration node (its URI); the
// action ids each kind of object takes are listed in security.xml.
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.Server
{
    /// <summary>
    /// This stub's interface has just these three operations; the real authorization service also
    /// has others, such as permission checks.
    /// </summary>
    public interface IAuthorizationService
    {
        void AddAccessControlEntry(string objectId, AccessControlEntry accessControlEntry);
        void RemoveAccessControlEntry(string objectId, AccessControlEntry accessControlEntry);
        AccessControlEntry[] ReadAccessControlList(string objectId);
    }

    public class AccessControlEntry
    {
        private readonly string m_ActionId;
        private readonly string m_Sid;
        private readonly bool m_Deny;

        public AccessControlEntry(string actionId, string sid, bool deny)
        {
            m_ActionId = actionId;
            m_Sid = sid;
            m_Deny = deny;
        }

        public string ActionId { get { return m_ActionId; } }

        public string Sid { get { return m_Sid; } }

        public bool Deny { get { return m_Deny; } }
    }

    internal class AuthorizationService : IAuthorizationService
    {
        private const string NamespaceObject = "$NAMESPACE";
        private const string ProjectPrefix = "$PROJECT:";
        private readonly TeamFoundationServer m_Server;

        public AuthorizationService(TeamFoundationServer server)
        {
            m_Server = server;
        }

        /// <summary>Sets the identity's allow or deny of the action, replacing the entry it had.</summary>
        public void AddAccessControlEntry(string objectId, AccessControlEntry accessControlEntry)
        {
            ServerData server = m_Server.Store.LoadServer();
            string objectClass = ClassOf(server, objectId);
            m_Server.Store.Update<SecurityData>(SecurityData.FileName, security =>
            {
                ActionSetData actions = security.ActionSets.Find(s => s.Class == objectClass);
                string action = actions == null ? null : actions.Ids.Find(a => Same(a, accessControlEntry.ActionId));
                if (action == null)
                    throw Fault.Of("TF50626: '{0}' is not an action of {1}.", accessControlEntry.ActionId, objectId);
                if (security.FindGroup(accessControlEntry.Sid) == null && !server.Users.Exists(u => Same(u.Sid, accessControlEntry.Sid)))
                    throw Fault.Of("TF50627: The identity does not exist: {0}", accessControlEntry.Sid);
                security.Aces.RemoveAll(a => Matches(a, objectId, accessControlEntry));
                security.Aces.Add(new AceData { Object = objectId, Action = action, Sid = accessControlEntry.Sid, Deny = accessControlEntry.Deny });
            });
        }

        /// <summary>Removes the entry of the same action, identity and deny flag; none is no change.</summary>
        public void RemoveAccessControlEntry(string objectId, AccessControlEntry accessControlEntry)
        {
            ClassOf(m_Server.Store.LoadServer(), objectId);
            m_Server.Store.Update<SecurityData>(SecurityData.FileName, security =>
                security.Aces.RemoveAll(a => Matches(a, objectId, accessControlEntry) && a.Deny == accessControlEntry.Deny));
        }

        public AccessControlEntry[] ReadAccessControlList(string objectId)
        {
            ClassOf(m_Server.Store.LoadServer(), objectId);
            List<AccessControlEntry> entries = new List<AccessControlEntry>();
            foreach (AceData ace in m_Server.Store.Load<SecurityData>(SecurityData.FileName).Aces)
            {
                if (Same(ace.Object, objectId)) entries.Add(new AccessControlEntry(ace.Action, ace.Sid, ace.Deny));
            }
            return entries.ToArray();
        }

        #region Stand-in internals

        /// <summary>Namespace, Project or Node; an object the server doesn't have fails.</summary>
        private static string ClassOf(ServerData server, string objectId)
        {
            ProjectData project;
            if (Same(objectId, NamespaceObject)) return "Namespace";
            if (objectId != null && objectId.StartsWith(ProjectPrefix, StringComparison.OrdinalIgnoreCase)
                && server.FindProjectByUri(objectId.Substring(ProjectPrefix.Length)) != null) return "Project";
            if (objectId != null && server.FindNode(objectId, out project) != null) return "Node";
            throw Fault.Of("TF50628: The security object does not exist: {0}", objectId);
        }

        private static bool Matches(AceData ace, string objectId, AccessControlEntry entry)
        {
            return Same(ace.Object, objectId) && Same(ace.Action, entry.ActionId) && Same(ace.Sid, entry.Sid);
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
