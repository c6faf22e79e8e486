// Stand-in for Microsoft.TeamFoundation.Client.TeamFoundationServer (see README): a server is a
// folder of the stand-in's store; its services are the stand-in's classes over that folder.
using System;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.Client
{
    public class TeamFoundationServer
    {
        private readonly ServerStore m_Store;

        internal TeamFoundationServer(string name)
        {
            m_Store = ServerStore.Open(name);
        }

        internal ServerStore Store { get { return m_Store; } }

        public string Name { get { return m_Store.Name; } }

        /// <summary>DOMAIN\name of the user the store names as current, else of this process's user.</summary>
        internal string AuthenticatedUserName
        {
            get
            {
                UserData user = CurrentUser();
                return user != null ? user.Domain + "\\" + user.AccountName : Environment.UserDomainName + "\\" + Environment.UserName;
            }
        }

        public string AuthenticatedUserDisplayName
        {
            get
            {
                UserData user = CurrentUser();
                return user != null ? user.DisplayName : Environment.UserName;
            }
        }

        private UserData CurrentUser()
        {
            ServerData data = m_Store.LoadServer();
            return data.FindUser(string.IsNullOrEmpty(data.CurrentUser) ? Environment.UserName : data.CurrentUser);
        }

        /// <summary>
        /// Returns the stand-in's class that implements the asked service over this server: the
        /// first public or internal class of this assembly that implements it and takes a
        /// TeamFoundationServer in its constructor.
        /// </summary>
        public object GetService(Type serviceType)
        {
            foreach (Type type in typeof(TeamFoundationServer).Assembly.GetTypes())
            {
                if (!type.IsAbstract && serviceType.IsAssignableFrom(type) && type != serviceType)
                {
                    System.Reflection.ConstructorInfo ctor = type.GetConstructor(
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                        null, new Type[] { typeof(TeamFoundationServer) }, null);
                    if (ctor != null)
                        return ctor.Invoke(new object[] { this });
                }
            }
            return null;
        }
    }

    public static class TeamFoundationServerFactory
    {
        public static TeamFoundationServer GetServer(string name)
        {
            return new TeamFoundationServer(name);
        }
    }
}

namespace Microsoft.TeamFoundation
{
    /// <summary>Thrown when a server can't be reached or the user is not let in.</summary>
    [Serializable]
    public class TeamFoundationServerUnauthorizedException : Exception
    {
        public TeamFoundationServerUnauthorizedException(string message) : base(message) { }
    }
}
