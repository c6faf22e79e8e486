using System;
using System.Management;
using System.Globalization;

namespace RALLAZO.Infrastructures {
    /// <summary>
    /// Controls application pools through the IIS 6 WMI provider in root\MicrosoftIISv2.
    /// </summary>
    public static class ApplicationPoolHelper {
        #region public
        /// <summary>
        /// Recycles the specified application pool.
        /// </summary>
        /// <param name="server">Server name where application pool resides.</param>
        /// <param name="appPoolName">Application pool name.</param>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        public static void Recycle(string server, string appPoolName, string userName, string password) {
            InvokeMethod(server, appPoolName, userName, password, "Recycle");
        }

        /// <summary>
        /// Starts the specified application pool.
        /// </summary>
        /// <param name="server">Server name where application pool resides.</param>
        /// <param name="appPoolName">Application pool name.</param>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        public static void Start(string server, string appPoolName, string userName, string password) {
            InvokeMethod(server, appPoolName, userName, password, "Start");
        }

        /// <summary>
        /// Stops the specified application pool.
        /// </summary>
        /// <param name="server">Server name where application pool resides.</param>
        /// <param name="appPoolName">Application pool name.</param>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        public static void Stop(string server, string appPoolName, string userName, string password) {
            InvokeMethod(server, appPoolName, userName, password, "Stop");
        }
        #endregion

        #region private
        private static void InvokeMethod(string server, string appPoolName, string userName, string password, string methodName) {
            ConnectionOptions options = new ConnectionOptions();
            // Credentials are set only for a remote server. WMI rejects explicit credentials on a
            // local connection, and a server given as "." or "localhost" is treated as remote
            // here. Machine names compare without regard to case.
            if (!string.Equals(Environment.MachineName, server, StringComparison.OrdinalIgnoreCase)) {
                options.Username = userName;
                options.Password = password;
            }

            ManagementPath managementPath = new ManagementPath {
                Server = server,
                NamespacePath = @"root\MicrosoftIISv2",
                RelativePath = string.Format(CultureInfo.InvariantCulture, @"IIsApplicationPool.Name='W3SVC/AppPools/{0}'", appPoolName),
            };

            ManagementScope mgmtScope = new ManagementScope(managementPath, options);
            // Connecting first makes authentication and reachability failures surface here, before
            // the method is invoked.
            mgmtScope.Connect();
            using (ManagementObject appPool = new ManagementObject(mgmtScope.Path)) {
                // The method takes no parameters; methodName must be one the provider exposes on
                // the pool object.
                appPool.InvokeMethod(methodName, null);
            }
        }
        #endregion

    }
}
