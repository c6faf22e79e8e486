using System;
using System.Xml;
using System.Net;
using System.Globalization;
using RALLAZO.TfsInfrastructures.WSS;
using System.Net.NetworkInformation;
using System.Collections.ObjectModel;
using Microsoft.TeamFoundation.Server;

namespace RALLAZO.TfsInfrastructures
{
    /// <summary>
    /// Wrap class for some Windows SharePoint Server methods.
    /// </summary>
	public class SharePointHelper : IDisposable
	{
        private bool m_Disposed = false;
        private string m_HostServer;
        private UserGroup m_SharePointServicesUserGroup;
        private string m_CurrentSiteName;

        /// <summary>
        /// Instance constructor.
        /// </summary>
        public SharePointHelper(string hostServer)
        {
            m_SharePointServicesUserGroup = new UserGroup();
            m_SharePointServicesUserGroup.UseDefaultCredentials = true;
            m_HostServer = getServerName(hostServer);
        }

        private static string getServerName(string hostServer)
        {
            string ret;
            if (hostServer.IndexOf(':') == -1)
            {
                return hostServer;
            }

			int startIndex;
            // When there is no '/', IndexOf returns -1, so startIndex is 0 and the whole string is
            // kept.
            startIndex = hostServer.IndexOf('/') + 1;
            ret = hostServer.Substring(startIndex).TrimStart('/');
            startIndex = ret.IndexOf(':');
            if (startIndex > 0)
            {
                ret = ret.Substring(0, startIndex);
            }

            return ret;
        }

        private void setUrl(string siteName)
        {
            checkDisposed();
            // The proxy URL is switched and probed only when the site changes. Repeated calls for
            // the same site reuse the earlier check.
            if (m_CurrentSiteName == null || !m_CurrentSiteName.Equals(siteName))
            {
                // The scheme is always http and the port is always dropped, so the site must be
                // reachable on the default port under /sites/.
                string url = "http://" + m_HostServer + "/sites/" + siteName;
                m_SharePointServicesUserGroup.Url = url + "/_vti_bin/usergroup.asmx";

                try
                {
                    // Reaching the service page before any SOAP call gives a clear error naming
                    // the site URL. Only WebException is wrapped. Other exceptions pass through
                    // unchanged.
                    WebRequest request = WebRequest.Create(m_SharePointServicesUserGroup.Url);
                    request.UseDefaultCredentials = true;

                    WebResponse webResponse = request.GetResponse();
                    webResponse.Close();
                }
                catch (WebException ex)
                {
                    string errorMsg = string.Format(
                            CultureInfo.InvariantCulture, TfsInfrastructures.ErrorSharepointConnection,
                            url, ex.Message);
                    throw new SharePointHelperException(errorMsg, ex);
                }

                // The site is recorded only after the probe succeeds, so a site that failed is
                // probed again on the next call.
                m_CurrentSiteName = siteName;
            }
        }

        /// <summary>
        /// Get the role names for the given user on the given site.
        /// </summary>
        /// <param name="userName">The user.</param>
        /// <param name="siteName">The sitename. With no host name, no protocol defined.</param>
        /// <returns>Role names.</returns>
        public ReadOnlyCollection<string> GetUserRoles(string userName, string siteName)
        {
            // Returns null both for empty arguments and for any failure of the service call. An
            // empty collection means the user holds no roles on the site.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(siteName))
            {
                return null;
            }

            // This can still throw SharePointHelperException when the site cannot be reached.
            setUrl(siteName);

			XmlNode getRoleCollectionFromUserResult;
			try
			{
                getRoleCollectionFromUserResult = m_SharePointServicesUserGroup.GetRoleCollectionFromUser(userName);
			}
			catch
			{
				return null;
			}

			XmlNamespaceManager xmlNamespace = new XmlNamespaceManager(getRoleCollectionFromUserResult.OwnerDocument.NameTable);
			xmlNamespace.AddNamespace("default", "http://schemas.microsoft.com/sharepoint/soap/directory/");
			// Selects the Name attribute of each Role element in the SharePoint directory
			// namespace.
			XmlNodeList roleNameList = getRoleCollectionFromUserResult.SelectNodes(
					"/default:Roles/default:Role/@Name", xmlNamespace);
			Collection<string> retCollection = new Collection<string>();
			foreach (XmlNode node in roleNameList)
			{
				retCollection.Add(node.Value);
			}
			return new ReadOnlyCollection<string>(retCollection);
        }

        /// <summary>
        /// Add a user in a role.
        /// </summary>
        /// <param name="userName">Name of the user to be added.</param>
        /// <param name="siteName">Site name, the role should exists in this site.</param>
        /// <param name="role">Name of the role.</param>
        /// <param name="displayName">Display name.</param>
        /// <param name="email">Email address.</param>
        /// <param name="description">Description.</param>
        public void AddUserToRole(string userName, string siteName, string role, string displayName, string email, string description)
        {
            // A null argument makes the call a silent no-op. Empty strings are passed on to the
            // service.
            if (userName == null || siteName == null || role == null || displayName == null || email == null || description == null)
            {
                return;
            }

            setUrl(siteName);
            // The service takes the role first, then the display name, then the login name.
            m_SharePointServicesUserGroup.AddUserToRole(role, displayName, userName, email, description);
        }

        /// <summary>
        /// Overloaded version of AddUser, add user with Identity.
        /// </summary>
        /// <param name="id">The User to be added.</param>
        /// <param name="siteName">Site name, the role should exists in this site.</param>
        /// <param name="role">Name of the role.</param>
        public void AddUserToRole(Identity id, string siteName, string role)
        {
            if (id == null)
            {
                return;
            }

            // Builds a "DOMAIN\account" login name. A null display name, mail address or
            // description makes the inner overload do nothing.
            AddUserToRole(string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", id.Domain, id.AccountName),
                siteName, role, id.DisplayName, id.MailAddress, id.Description);
        }

        /// <summary>
        /// Remove user from role.
        /// </summary>
        /// <param name="userName">The user to be romoved.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="role">Name of the role.</param>
        public void RemoveUserFromRole(string userName, string siteName, string role)
        {
            if (userName == null || siteName == null || role == null)
            {
                return;
            }

            setUrl(siteName);
            m_SharePointServicesUserGroup.RemoveUserFromRole(role, userName);
        }

        /// <summary>
        /// Overloaded version of RemoveUserFromRole, remove user with Identity.
        /// </summary>
        /// <param name="id">The User to be removed.</param>
        /// <param name="siteName">Site name.</param>
        /// <param name="role">Name of the role.</param>
        public void RemoveUserFromRole(Identity id, string siteName, string role)
        {
            if (id == null)
            {
                return;
            }

            RemoveUserFromRole(string.Format(CultureInfo.InvariantCulture, "{0}\\{1}",
                id.Domain, id.AccountName), siteName, role);
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose the class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Actual code to dispose the class.
        /// </summary>
        /// <param name="disposing">Canonic Dispose parameter.</param>
        private void Dispose(bool disposing)
        {
            // The finalizer passes false, so the proxy is disposed only through Dispose(), and
            // m_Disposed stays false otherwise.
            if(!m_Disposed && disposing)
            {
                m_SharePointServicesUserGroup.Dispose();
                m_Disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Check if the object has been diposed, and throw ObjectDisposedException exception if it has.
        /// </summary>
        private void checkDisposed()
        {
            // Only setUrl calls this, so public methods that return early on null arguments do not
            // throw after disposal.
            if (m_Disposed)
            {
                throw new ObjectDisposedException("SPServerProxy");
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~SharePointHelper()
        {
            Dispose(false);
        }
    }
}
