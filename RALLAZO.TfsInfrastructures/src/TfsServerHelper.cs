using System;

using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

using RALLAZO.TfsInterfaces;
using Microsoft.TeamFoundation;

using RALLAZO.Infrastructures;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.Proxy;


namespace RALLAZO.TfsInfrastructures
{
    /// <summary>
    /// class with the helping methods to work with TFS
    /// </summary>
    public class TfsServerHelper
    {
        /// <summary>
        /// Stays null when the picker dialog is cancelled or after ServerName is assigned.
        /// </summary>
        TeamFoundationServer m_server;
        string m_serverName = String.Empty;
        ProjectInfo[] m_projects;

        /// <summary>
        /// the server name
        /// </summary>
        public string ServerName {
            get { return m_serverName; }
            // Assigning a name drops the cached server, so Server returns null until a new one is
            // set; the projects are kept as they were.
            set { m_server = null; m_serverName = value; } 
        }
        /// <summary>
        /// Read only property with the currently selected server
        /// </summary>
        public TeamFoundationServer Server { 
            get { return m_server; } 
        }
        /// <summary>
        /// readonly property with the currently selected project infos
        /// </summary>
        public ProjectInfo[] Projects {
            get { return m_projects; } 
        }
        /// <summary>
        /// Gets a value indicating the currently selected project name
        /// </summary>
        public string SelectedProjectName {
            // Returns the first selected project only; null when the picker was cancelled or
            // nothing was chosen.
            get { if(m_projects == null || m_projects.Length==0) return null; return m_projects[0].Name; }
        }
        /// <summary>
        /// Ctor - invokes the server query mechanism to get the user input for the server selection
        /// </summary>
        public TfsServerHelper()
            : this(DomainProjectPickerMode.AllowProjectSelect)
        {
        }
        /// <summary>
        /// Ctor - invokes the server query mechanism to get the user input for the server selection
        /// </summary>
        /// <param name="pickerMode">the kind of project picker that should be displayed</param>
        internal TfsServerHelper(DomainProjectPickerMode pickerMode)
        {
            // The constructor blocks on a modal dialog, so it must run on a thread that can show
            // Windows Forms UI.
            using (DomainProjectPicker picker = new DomainProjectPicker(pickerMode))
            {
                // On any result other than OK all fields keep their defaults: null server, empty
                // name, null projects.
                if (System.Windows.Forms.DialogResult.OK == picker.ShowDialog())
                {
                    m_server = picker.SelectedServer;
                    m_serverName = picker.SelectedServer.Name;
                    m_projects = picker.SelectedProjects;
                }
            }
        }
        /// <summary>
        /// Gets a string[] with the names of the projects in the passed in ProjectInfo[]
        /// </summary>
        /// <param name="projects"></param>
        /// <returns></returns>
        static string[] getNames(ProjectInfo[] projects) {
            // Null passes through so callers can tell a cancelled picker from an empty selection,
            // which yields an empty array.
            if (projects == null) return null;
            string[] projectNames = new string[projects.Length];
            int length = projects.Length;
            for(int i=0; i < length; i++) {
                projectNames[i] = projects[i].Name;
            }
            return projectNames;
        }
        /// <summary>
        /// get's a known server
        /// </summary>
        /// <param name="serverName">Name of the server</param>
        /// <returns>The team foundation server</returns>
        internal static TeamFoundationServer GetServer(string serverName) {
            // Both null and empty names are rejected before reaching the factory.
            if(String.IsNullOrEmpty(serverName)) {
                throw new System.ArgumentException(TfsInfrastructures.ErrorArgumentCannotBeNullOrEmpty, "serverName");
            }
            return TeamFoundationServerFactory.GetServer(serverName);
        }
        /// <summary>
        /// Displays the project picker asking for a single project selection
        /// </summary>
        /// <returns>The selected ProjectInfo</returns>
        internal static ProjectInfo SelectProject() {
            ProjectInfo[] projects = SelectProjects(DomainProjectPickerMode.AllowProjectSelect);
            // Assumes a non-null result holds at least one project; an empty array here would
            // throw IndexOutOfRangeException.
            if(projects!=null) return projects[0];
            return null;
        }
        /// <summary>
        /// Displays the project picker asking for a single project selection and
        /// returns the name of the selected project.
        /// If no project was selected - returns null
        /// </summary>
        /// <returns>the selected project name</returns>
        public static string SelectProjectName() {
            ProjectInfo selectedProject = SelectProject();
            if(selectedProject!=null) {
                return selectedProject.Name;
            }
            return null;
        }
        /// <summary>
        /// Displays the project picker asking for project selection and
        /// returns the selected project names as a string[]
        /// If no project was selected - returns null
        /// </summary>
        /// <param name="allowMultiSelect">whether to allow multi-project selection</param>
        /// <returns>string[] with project names</returns>
        public static string[] SelectProjectsNames(Boolean allowMultiSelect) {
            ProjectInfo[] selectedProjects = null;
            if(allowMultiSelect)
                selectedProjects = SelectProjects(DomainProjectPickerMode.AllowMultiSelect);
            else
                selectedProjects = SelectProjects(DomainProjectPickerMode.AllowProjectSelect);
            return getNames(selectedProjects);
        }
        /// <summary>
        /// Displays the project picker and returns the selected projects
        /// </summary>
        /// <param name="pickerMode">the kind of project picker that should be displayed</param>
        /// <returns>The selected projects, or null if the picker was cancelled</returns>
        internal static ProjectInfo[] SelectProjects(DomainProjectPickerMode pickerMode) {
            using(DomainProjectPicker picker = new DomainProjectPicker(pickerMode)) {
                // Only an OK result returns projects; cancel or close yields null rather than an
                // empty array.
                if (System.Windows.Forms.DialogResult.OK == picker.ShowDialog())
                    return picker.SelectedProjects;
            }
            return null;
        }    
    }
}
