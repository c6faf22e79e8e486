/*
 * Wraps a Reporting Services web-service proxy to read and edit the role assignments, called
 * policies, on a project's folder. Each public method fetches the folder's whole policy array
 * through GetPolicies, edits it in memory and, only when something changes, sends the whole edited
 * array back through SetPolicies. User and role names are matched ignoring case. Dispose releases
 * the proxy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace RALLAZO.TfsInfrastructures
{
    public class ReportingServicesHelper : IDisposable
    {
        private bool m_Disposed;
        private string m_HostServer;
        private RALLAZO.TfsInfrastructures.ReportingServer.ReportingService m_SQLReportingServices;

        public ReportingServicesHelper(string reportServerHost)
        {
            m_SQLReportingServices = new RALLAZO.TfsInfrastructures.ReportingServer.ReportingService();
            m_HostServer = reportServerHost;
            m_SQLReportingServices.Url = "http://" + m_HostServer + "/ReportServer/reportservice.asmx";
            // Calls run under the current process's Windows credentials.
            m_SQLReportingServices.UseDefaultCredentials = true;
        }

        /// <summary>
        /// Nothing is sent if the user already holds the role. Otherwise the role is appended to
        /// the user's existing policy, or a new policy holding just that role is added.
        /// </summary>
        public void AddUser(string userName, string projectName, string roleName)
        {
            bool exists = false;
            RALLAZO.TfsInfrastructures.ReportingServer.Policy[] policies = GetPolicies(projectName);
            ArrayList policiesArray = new ArrayList(policies);
            RALLAZO.TfsInfrastructures.ReportingServer.Role role = new RALLAZO.TfsInfrastructures.ReportingServer.Role();
            role.Name = roleName;
            RALLAZO.TfsInfrastructures.ReportingServer.Policy policy = new RALLAZO.TfsInfrastructures.ReportingServer.Policy();

            foreach (RALLAZO.TfsInfrastructures.ReportingServer.Policy pol in policiesArray)
            {

                if (string.Compare(pol.GroupUserName, userName, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    ArrayList rolesArray = new ArrayList(pol.Roles);
                    foreach (RALLAZO.TfsInfrastructures.ReportingServer.Role rol in rolesArray)
                    {
                        if (string.Compare(rol.Name, roleName, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            return;
                        }
                    }
                    rolesArray.Add(role);

                    // ToArray with the element type builds a typed Role array, so the cast
                    // succeeds. An untyped object array would fail the cast.
                    pol.Roles = (RALLAZO.TfsInfrastructures.ReportingServer.Role[])rolesArray.ToArray(role.GetType());
                    exists = true;
                    break;
                }
            }
            if (!exists)
            {
                policy.GroupUserName = userName;
                // Starting from an empty array and adding one role yields a single-element Role
                // array.
                policy.Roles = new RALLAZO.TfsInfrastructures.ReportingServer.Role[0];
                ArrayList rolesArray = new ArrayList(policy.Roles);
                rolesArray.Add(role);
                policy.Roles = (RALLAZO.TfsInfrastructures.ReportingServer.Role[])rolesArray.ToArray(role.GetType());
                policiesArray.Add(policy);
            }

            RALLAZO.TfsInfrastructures.ReportingServer.Policy[] policiesNew = (RALLAZO.TfsInfrastructures.ReportingServer.Policy[])policiesArray.ToArray(policy.GetType());
            SetPolicies(projectName, policiesNew);
        }

        /// <summary>
        /// Uses invariant-culture matching, where the other methods use the current culture. Only
        /// the first matching policy is read. An unknown user gives an empty collection.
        /// </summary>
        public ReadOnlyCollection<string> GetUserRoles(string userName, string projectName)
        {
            RALLAZO.TfsInfrastructures.ReportingServer.Policy[] policies = GetPolicies(projectName);
            Collection<string> resultRoles = new Collection<string>();
            foreach (RALLAZO.TfsInfrastructures.ReportingServer.Policy policy in policies)
            {
                if (string.Compare(policy.GroupUserName, userName, true, CultureInfo.InvariantCulture) != 0)
                {
                    continue;
                }
                foreach (RALLAZO.TfsInfrastructures.ReportingServer.Role role in policy.Roles)
                {
                    resultRoles.Add(role.Name);
                }
                break;
            }
            return new ReadOnlyCollection<string>(resultRoles);
        }

        /// <summary>
        /// Does nothing unless the user holds the named role.
        /// </summary>
        public void RemoveUserFromRole(string userName, string projectName, string roleName)
        {
            RALLAZO.TfsInfrastructures.ReportingServer.Policy[] policies = GetPolicies(projectName);
            if (policies.Length > 0)
            {
                ArrayList policiesArray = new ArrayList(policies);
                foreach (RALLAZO.TfsInfrastructures.ReportingServer.Policy pol in policies)
                {
                    if (string.Compare(pol.GroupUserName, userName, StringComparison.CurrentCultureIgnoreCase) != 0)
                    {
                        continue;
                    }
                    ArrayList rolesArray = new ArrayList(pol.Roles);
                    // Enumerates the original array while removing from the ArrayList copy, so the
                    // collection being looped over is never modified.
                    foreach (RALLAZO.TfsInfrastructures.ReportingServer.Role rol in pol.Roles)
                    {
                        if (string.Compare(rol.Name, roleName, StringComparison.CurrentCultureIgnoreCase) != 0)
                        {
                            continue;
                        }
                        rolesArray.Remove(rol);
                        RALLAZO.TfsInfrastructures.ReportingServer.Role[] roles = (RALLAZO.TfsInfrastructures.ReportingServer.Role[])rolesArray.ToArray(rol.GetType());
                        pol.Roles = roles;
                        // When the last role is removed, the user's policy is dropped from the
                        // list rather than sent with no roles.
                        if (rolesArray.Count < 1)
                        {
                            policiesArray.Remove(pol);
                        }
                        // The outer length check guarantees policies[0] exists for taking the
                        // element type.
                        RALLAZO.TfsInfrastructures.ReportingServer.Policy[] policiesNew = (RALLAZO.TfsInfrastructures.ReportingServer.Policy[])policiesArray.ToArray(policies[0].GetType());
                        SetPolicies(projectName, policiesNew);
                        // Leaves only the role loop. The outer loop continues over any later
                        // policies for the same name.
                        break;
                    }
                }
            }
        }

        #region Reporting Services Methods

        private void SetPolicies(string projectName, RALLAZO.TfsInfrastructures.ReportingServer.Policy[] policies)
        {
            // The project name is turned into a root folder path, so "Sales" becomes "/Sales".
            projectName = "/" + projectName;
            m_SQLReportingServices.SetPolicies(projectName, policies);
        }

        private RALLAZO.TfsInfrastructures.ReportingServer.Policy[] GetPolicies(string projectName)
        {
            projectName = "/" + projectName;
            // The service reports whether the folder inherits its policies, but the flag is
            // ignored.
            bool isInherting;
            return m_SQLReportingServices.GetPolicies(projectName, out isInherting);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The proxy is disposed only on an explicit Dispose call, and only once. The finalizer
            // path passes false, so it never touches the proxy, which may already have been
            // finalized.
            if (!m_Disposed && disposing)
            {
                m_SQLReportingServices.Dispose();
                m_Disposed = true;
            }
        }

        #endregion

        ~ReportingServicesHelper()
        {
            Dispose(false);
        }
    }
}
