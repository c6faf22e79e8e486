using System;
using System.Management;
using System.DirectoryServices;
using System.Globalization;

namespace RALLAZO.Infrastructures {
    public static class ADHelper {
        #region Public members
        /// <summary>
        /// Gets the SID for defined user located in default domain 
        /// to which current machine belongs.
        /// </summary>
        /// <param name="domain">Domain name.</param>
        /// <param name="user">User name.</param>
        /// <param name="throwExeption">Specifies if need to throw exception when getting user SID or not.</param>
        /// <returns>SID for defined user.</returns>
        public static string GetSid(string domain, string user, bool throwExeption) {
            // Without throwExeption, any failure returns null.
            string sid = null;
            try {
                // Builds a WMI object path on the local machine's root\CIMV2. Quotes in domain or
                // user are not escaped.
                string objectName = string.Format(CultureInfo.InvariantCulture, "ROOT\\CIMV2:Win32_UserAccount.Domain=\"{0}\",Name=\"{1}\"", domain, user);
                ManagementPath p = new ManagementPath(objectName);
                ManagementObject usr = new ManagementObject(p);
                // Reading the property loads the object, so a missing account fails here.
                sid = usr["SID"].ToString();
            } catch (Exception ex) {
                if (throwExeption)
                    throw new InfrastructureException("Resource.ErrorGetSid", ex);
            }
            return sid;
        }

        /// <summary>
        /// Reads a directory user and resolves its SID. Returns null on failure when throwExeption
        /// is false.
        /// </summary>
        public static ADUser GetUser(string ldapPath, bool throwExeption) {
            try {
                ADUser user = new ADUser();

                using (DirectoryEntry entry = new DirectoryEntry(ldapPath)) {
                    // A property with no value has a null Value, and ToString then throws into the
                    // catch below.
                    user.UserName = entry.Properties["sAMAccountName"].Value.ToString();
                    user.DistinguishedName = entry.Properties["distinguishedName"].Value.ToString();
                }
                // Domain is the first domain component, the domain's short name that the WMI
                // lookup takes. For example, CN=u,OU=x,DC=corp,DC=local gives "corp". When there
                // is no ",DC=", IndexOf returns -1 and the substring starts at index 3.
                user.Domain = user.DistinguishedName.Substring(user.DistinguishedName.IndexOf(",DC=") + 4).Split(',')[0];
                // With throwExeption false, the user is still returned with a null Sid when the
                // SID lookup fails.
                user.Sid = GetSid(user.Domain, user.UserName, throwExeption);

                return user;
            } catch (Exception ex) {
                if (throwExeption)
                    throw new InfrastructureException("Resource.ErrorGetSid", ex);
            }
            return null;
        }

        /// <summary>
        /// Normalizes the DistinguishedName parameter. Cuts path before CN=.
        /// </summary>
        /// <param name="dn">Distinguished name.</param>
        /// <returns>Normalized name.</returns>
        public static string NormalizeDN(string dn) {
            int index = -1;
            // The search is case-sensitive and uses the first "CN=". Null, or text without "CN=",
            // is returned unchanged.
            if (dn != null && (index = dn.IndexOf("CN=")) != -1) {
                return dn.Substring(index);
            }
            return dn;
        }
        #endregion
    }

    /// <summary>
    /// Simple Active Directory user representation. Used in <see cref="ADHelper"/> class.
    /// </summary>
    public class ADUser {
        private string m_UserName;
        private string m_Domain;
        private string m_Sid;
        private string m_DistinguishedName;

        /// <summary>
        /// Default user constructor.
        /// </summary>
        public ADUser() {
        }

        /// <summary>
        /// User constructor.
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="domain">Domain name.</param>
        /// <param name="sid">Domain SID.</param>
        public ADUser(string userName, string domain, string sid) {
            m_UserName = userName;
            m_Domain = domain;
            m_Sid = sid;
        }

        /// <summary>
        /// Gets or sets user name.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        /// <value>The domain.</value>
        public string Domain {
            get { return m_Domain; }
            set { m_Domain = value; }
        }

        /// <summary>
        /// Gets or sets the sid.
        /// </summary>
        /// <value>The sid.</value>
        public string Sid {
            get { return m_Sid; }
            set { m_Sid = value; }
        }

        /// <summary>
        /// Gets or sets the distinguished name.
        /// </summary>
        /// <value>The distinguished name.</value>
        public string DistinguishedName {
            get { return m_DistinguishedName; }
            set { m_DistinguishedName = value; }
        }
    }
}
