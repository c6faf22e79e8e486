// Stand-in for Microsoft.TeamFoundation.Server.IGroupSecurityService, Identity, IdentityType,
// SearchFactor and QueryMembership (see README): the users of server.xml and the Windows and
// application groups of security.xml with their members. An application group's Domain is its
// project's URI, empty for a group of the server; its members are SIDs of users and groups.
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.Server
{
    public interface IGroupSecurityService
    {
        Identity ReadIdentity(SearchFactor factor, string factorValue, QueryMembership queryMembership);
        Identity ReadIdentityFromSource(SearchFactor factor, string factorValue);
        Identity[] ListApplicationGroups(string projectUri);
        string CreateApplicationGroup(string projectUri, string groupName, string groupDescription);
        void DeleteApplicationGroup(string groupSid);
        bool IsMember(string groupSid, string identitySid);
        void AddMemberToApplicationGroup(string groupSid, string identitySid);
        void RemoveMemberFromApplicationGroup(string groupSid, string identitySid);
    }

    public enum IdentityType
    {
        WindowsUser,
        WindowsGroup,
        ApplicationGroup
    }

    /// <summary>
    /// The library's enum also has AdministrativeApplicationGroup and ServiceApplicationGroup,
    /// which this one lacks.
    /// </summary>
    public enum SearchFactor
    {
        Sid,
        AccountName,
        DistinguishedName,
        EveryoneApplicationGroup
    }

    /// <summary>
    /// Only Direct exists here; the library's enum also has None and Expanded.
    /// </summary>
    public enum QueryMembership
    {
        Direct
    }

    /// <summary>A user or group; a text the server has not got is empty, not null.</summary>
    public class Identity
    {
        private IdentityType m_Type;
        private string m_Sid, m_Domain, m_AccountName, m_DisplayName, m_MailAddress;
        private string[] m_Members;

        internal Identity(UserData user)
        {
            m_Type = IdentityType.WindowsUser;
            m_Sid = user.Sid;
            m_Domain = user.Domain;
            m_AccountName = user.AccountName;
            m_DisplayName = user.DisplayName;
            m_MailAddress = user.MailAddress ?? string.Empty;
            m_Members = new string[0];
        }

        /// <param name="members">the group's direct members, or null when they were not read</param>
        internal Identity(GroupData group, string[] members)
        {
            m_Type = group.Type;
            m_Sid = group.Sid;
            m_Domain = group.Domain ?? string.Empty;
            m_AccountName = group.Name;
            m_DisplayName = group.Name;
            m_MailAddress = string.Empty;
            m_Members = members;
        }

        public IdentityType Type { get { return m_Type; } }

        public string Sid { get { return m_Sid; } }

        public string Domain { get { return m_Domain; } }

        public string AccountName { get { return m_AccountName; } }

        public string DisplayName { get { return m_DisplayName; } }

        public string MailAddress { get { return m_MailAddress; } }

        /// <summary>SIDs of the direct members.</summary>
        public string[] Members { get { return m_Members; } }
    }

    internal class GroupSecurityService : IGroupSecurityService
    {
        private readonly TeamFoundationServer m_Server;

        public GroupSecurityService(TeamFoundationServer server)
        {
            m_Server = server;
        }

        /// <summary>Null when nothing matches; a group comes with its direct members.</summary>
        public Identity ReadIdentity(SearchFactor factor, string factorValue, QueryMembership queryMembership)
        {
            // queryMembership is ignored, so a group always comes with its direct members, whereas
            // the library gives no members for None and nested ones for Expanded.
            return ReadIdentityFromSource(factor, factorValue);
        }

        /// <summary>
        /// Reads the same stored users and groups as ReadIdentity, whereas the library's version
        /// looks the identity up in its Windows source rather than the server's own copy.
        /// </summary>
        public Identity ReadIdentityFromSource(SearchFactor factor, string factorValue)
        {
            ServerData server = m_Server.Store.LoadServer();
            SecurityData security = LoadSecurity();
            foreach (UserData user in server.Users)
            {
                if (factor == SearchFactor.Sid && Same(user.Sid, factorValue)
                    || factor == SearchFactor.AccountName && (Same(user.AccountName, factorValue) || Same(user.Domain + "\\" + user.AccountName, factorValue))
                    || factor == SearchFactor.DistinguishedName && Same(user.DistinguishedName, factorValue))
                    return new Identity(user);
            }
            foreach (GroupData group in security.Groups)
            {
                bool windows = group.Type == IdentityType.WindowsGroup;
                if (factor == SearchFactor.Sid && Same(group.Sid, factorValue)
                    || factor == SearchFactor.AccountName && windows && (Same(group.Name, factorValue) || Same(group.Domain + "\\" + group.Name, factorValue))
                    || factor == SearchFactor.DistinguishedName && windows && Same(group.DistinguishedName, factorValue)
                    || factor == SearchFactor.EveryoneApplicationGroup && group.Everyone)
                    return new Identity(group, MembersOf(security, group).ToArray());
            }
            return null;
        }

        /// <summary>The application groups of a project, or of the server when projectUri is null or empty.</summary>
        public Identity[] ListApplicationGroups(string projectUri)
        {
            string scope = Scope(projectUri);
            List<Identity> groups = new List<Identity>();
            foreach (GroupData group in LoadSecurity().Groups)
            {
                if (group.Type == IdentityType.ApplicationGroup && Same(group.Domain ?? string.Empty, scope))
                    groups.Add(new Identity(group, null));
            }
            return groups.ToArray();
        }

        public string CreateApplicationGroup(string projectUri, string groupName, string groupDescription)
        {
            string scope = Scope(projectUri);
            if (string.IsNullOrEmpty(groupName) || groupName.IndexOfAny(new char[] { '\\', '[', ']' }) >= 0)
                throw Fault.Of("TF50620: The group name is not valid: '{0}'", groupName);
            string sid = null;
            Update(security =>
            {
                if (security.Groups.Exists(g => g.Type == IdentityType.ApplicationGroup && Same(g.Domain ?? string.Empty, scope) && Same(g.Name, groupName)))
                    throw Fault.Of("TF50621: The group already exists: {0}", groupName);
                sid = SecurityData.GroupSidPrefix + security.NextGroupNumber++;
                security.Groups.Add(new GroupData { Sid = sid, Name = groupName, Description = groupDescription, Domain = scope });
            });
            return sid;
        }

        /// <summary>Deletes the group, its memberships in other groups and its access control entries.</summary>
        public void DeleteApplicationGroup(string groupSid)
        {
            Update(security =>
            {
                GroupData group = ApplicationGroup(security, groupSid);
                security.Groups.Remove(group);
                foreach (GroupData g in security.Groups)
                    g.Members.RemoveAll(m => Same(m, groupSid));
                security.Aces.RemoveAll(a => Same(a.Sid, groupSid));
            });
        }

        /// <summary>Whether the identity is a direct member of the group.</summary>
        public bool IsMember(string groupSid, string identitySid)
        {
            SecurityData security = LoadSecurity();
            GroupData group = security.FindGroup(groupSid);
            if (group == null) throw Fault.Of("TF50622: The group does not exist: {0}", groupSid);
            return MembersOf(security, group).Exists(m => Same(m, identitySid));
        }

        public void AddMemberToApplicationGroup(string groupSid, string identitySid)
        {
            bool known = m_Server.Store.LoadServer().Users.Exists(u => Same(u.Sid, identitySid));
            Update(security =>
            {
                GroupData group = ApplicationGroup(security, groupSid);
                if (!known && security.FindGroup(identitySid) == null || Same(groupSid, identitySid))
                    throw Fault.Of("TF50623: The identity cannot be added to the group: {0}", identitySid);
                if (!group.Members.Exists(m => Same(m, identitySid))) group.Members.Add(identitySid);
            });
        }

        public void RemoveMemberFromApplicationGroup(string groupSid, string identitySid)
        {
            Update(security =>
            {
                if (ApplicationGroup(security, groupSid).Members.RemoveAll(m => Same(m, identitySid)) == 0)
                    throw Fault.Of("TF50624: The identity is not a member of the group: {0}", identitySid);
            });
        }

        #region Stand-in internals

        private SecurityData LoadSecurity()
        {
            return m_Server.Store.Load<SecurityData>(SecurityData.FileName);
        }

        private void Update(Action<SecurityData> change)
        {
            m_Server.Store.Update<SecurityData>(SecurityData.FileName, change);
        }

        /// <summary>The group of everyone holds every other application group.</summary>
        private static List<string> MembersOf(SecurityData security, GroupData group)
        {
            if (!group.Everyone) return group.Members;
            return security.Groups.FindAll(g => g.Type == IdentityType.ApplicationGroup && g != group).ConvertAll(g => g.Sid);
        }

        /// <summary>An application group whose members can be changed; the group of everyone can't.</summary>
        private static GroupData ApplicationGroup(SecurityData security, string groupSid)
        {
            GroupData group = security.FindGroup(groupSid);
            if (group == null || group.Type != IdentityType.ApplicationGroup || group.Everyone)
                throw Fault.Of("TF50625: No application group that can be changed has the SID {0}", groupSid);
            return group;
        }

        /// <summary>The scope of a project's groups: its URI; empty for the server; an unknown project fails.</summary>
        private string Scope(string projectUri)
        {
            if (string.IsNullOrEmpty(projectUri)) return string.Empty;
            ProjectData project = m_Server.Store.LoadServer().FindProjectByUri(projectUri);
            if (project == null) throw Fault.Of("TF200001: The team project does not exist: {0}", projectUri);
            return project.Uri;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
