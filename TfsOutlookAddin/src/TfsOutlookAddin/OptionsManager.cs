/*
 * Keeps the add-in's settings under a per-user registry key. Each project lives in its own subkey
 * holding server, project, subject, body, work item type and HTML-body values, next to a
 * default-project value and the work item window's position and size. The constructor makes sure
 * the base key exists, then loads every project subkey into a dictionary keyed by subkey name and
 * picks the current project from the stored default. Callers change Projects and CurrProject in
 * memory, and nothing reaches the registry until Flush deletes the stored project subkeys and
 * writes the dictionary back. The window geometry properties, unlike projects, read and write the
 * registry on every access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Microsoft.Win32;
using System.Drawing;

namespace TfsOutlookAddin
{
    public class OptionsManager
    {
        /// <summary>
        /// Project settings keyed by registry subkey name; after a Flush and reload, each key
        /// equals that project's ToString(), since WriteData names subkeys that way.
        /// </summary>
        private Dictionary<string, TfsProject> m_Projects;
        /// <summary>
        /// Project chosen as default; null when none is stored or the stored name has no matching
        /// subkey, and written back by name on Flush.
        /// </summary>
        private TfsProject m_CurrProject;

        public OptionsManager()
        {
            // Must run before ReadData, because GetRegKeys opens the base key and calls
            // GetSubKeyNames on it without a null check.
            InitRegistry();  
            ReadData();
        }

        private void InitRegistry()
        {
            // A null result covers both a missing key and a missing value; CreateSubKey opens the
            // key when it already exists, so in either case the call only makes sure the base key
            // is present.
            string regFullPath = GetRegSettings(Resource.RegKeyBase, null);
            if( regFullPath == null )
                Registry.CurrentUser.CreateSubKey(Resource.RegKeyBase);            
        }

       

        public TfsProject CurrProject
        {
            get
            {
                return m_CurrProject;
            }
            set
            {
                m_CurrProject = value;
            }
        }

        public Dictionary<string, TfsProject> Projects
        {
            get
            {
                return m_Projects;
            }
        }             

        public Point frmWorkItemLocation
        {
            get
            {
                // Both coordinates must be stored, or the result is Point.Empty (0,0); stored
                // "120" and "80" give (120,80), while non-numeric text makes Int32.Parse throw.
                Point newLocation = new Point();
                string left = GetRegSettings("WorkItemLeft", null);
                string top = GetRegSettings("WorkItemTop", null);
                if (!String.IsNullOrEmpty(left) && !String.IsNullOrEmpty(top))
                {
                    newLocation.X = Int32.Parse(left, CultureInfo.InvariantCulture);
                    newLocation.Y = Int32.Parse(top, CultureInfo.InvariantCulture);
                }
                else
                {
                    newLocation = Point.Empty;
                }

                return newLocation;
            }
            set
            {
                Point newLocation = value;
                SetRegSettings("WorkItemLeft", newLocation.X.ToString(), null);
                SetRegSettings("WorkItemTop", newLocation.Y.ToString(), null);
            }
        }

        public Size frmWorkItemSize
        {
            get
            {
                // Same rule as the location: width and height must both be present, e.g. "640" and
                // "480" give 640x480, else Size.Empty.
                Size newSize = new Size();                
                string width = GetRegSettings("WorkItemWidth", null);
                string height = GetRegSettings("WorkItemHeight", null);
                if( !String.IsNullOrEmpty(width) && !String.IsNullOrEmpty(height) )
                {
                    newSize.Width = Int32.Parse(width, CultureInfo.InvariantCulture);                    
                    newSize.Height = Int32.Parse(height, CultureInfo.InvariantCulture);
                }
                else
                {
                    newSize = Size.Empty;
                }

                return newSize;
            }
            set
            {
                Size newSize = value;
                SetRegSettings("WorkItemWidth", newSize.Width.ToString(), null); 
                SetRegSettings("WorkItemHeight", newSize.Height.ToString(), null);
            }
        }
        
        public void Flush()
        {
            // Clearing first means a project removed from the dictionary does not come back on the
            // next load.
            ClearData();
            WriteData();
        }

        private void ClearData()
        {
            string[] projectKeys = GetRegKeys();
            foreach (string projectKey in projectKeys)
            {
                DelRegSettings(projectKey);
            }

            // Any failure here is swallowed by DelRegSettings; WriteData sets the default-project
            // value again afterwards.
            DelRegSettings(Resource.RegKeyDefaultProject);
        }

        private void ReadData()
        {
            m_Projects = new Dictionary<string, TfsProject>();
            string[] projectKeys = GetRegKeys();
            // With no project subkeys the default-project lookup is skipped too, leaving
            // CurrProject null.
            if (projectKeys.Length == 0)
                return;

            string serverName;
            string projName;
            string subjMap;
            string bodyMap;
            string workItemTypeMap;
            string useHtmlBodyMap;
            TfsProject tfsProject;

            foreach (string projectKey in projectKeys)
            {
                serverName = GetRegSettings(Resource.RegKeyServer, projectKey);
                projName = GetRegSettings(Resource.RegKeyProject, projectKey);
                subjMap = GetRegSettings(Resource.RegKeySubject, projectKey);
                bodyMap = GetRegSettings(Resource.RegKeyBody, projectKey);
                workItemTypeMap = GetRegSettings(Resource.RegKeyWorkingItemType, projectKey);
                useHtmlBodyMap = GetRegSettings(Resource.RegKeyUseHtmlBody, projectKey);

                // Values missing from a subkey arrive as null; Convert.ToBoolean turns a null
                // string into false and parses the "True"/"False" text written by WriteData, but
                // throws on any other text.
                tfsProject = new TfsProject(serverName, projName, subjMap, bodyMap, workItemTypeMap, Convert.ToBoolean(useHtmlBodyMap));
                // Subkey names are unique within one key, so Add meets no duplicate here.
                m_Projects.Add(projectKey, tfsProject);
            }

            string tmpDefaultProject = GetRegSettings(Resource.RegKeyDefaultProject, null);
            if (!String.IsNullOrEmpty(tmpDefaultProject))
            {
                // The stored default is a subkey name (a project's ToString()), so it is matched
                // against dictionary keys; an unmatched name only shows a message and leaves
                // CurrProject null.
                if (m_Projects.ContainsKey(tmpDefaultProject))
                    m_CurrProject = m_Projects[tmpDefaultProject];
                else
                    System.Windows.Forms.MessageBox.Show("Can't find data for default project " + tmpDefaultProject);
            }
        }

        private void WriteData()
        {
            string regPath;            

            //Write TfsProject Collection
            foreach (TfsProject tfsProject in m_Projects.Values)
            {
                // The subkey name is server, project and type joined by hyphens, e.g.
                // "tfs01-Alpha-Bug"; two projects with the same three parts write to the same
                // subkey, and the later one wins.
                regPath = tfsProject.ToString();
                
                SetRegSettings(Resource.RegKeyServer, tfsProject.Server, regPath);
                SetRegSettings(Resource.RegKeyProject, tfsProject.Project, regPath);
                SetRegSettings(Resource.RegKeySubject, tfsProject.Subject, regPath);
                SetRegSettings(Resource.RegKeyBody, tfsProject.Body, regPath);
                SetRegSettings(Resource.RegKeyWorkingItemType, tfsProject.WorkItemType, regPath);                
                SetRegSettings(Resource.RegKeyUseHtmlBody, tfsProject.UseHtmlBody.ToString(), regPath);
            }

            // An empty string is written when there is no current project; ReadData treats empty
            // as no default.
            string defaultProject = String.Empty;
            if (m_CurrProject != null)
                defaultProject = m_CurrProject.ToString();
            SetRegSettings(Resource.RegKeyDefaultProject, defaultProject, null);
        }

        private String[] GetRegKeys()
        {
            string[] regKeys = null;

            // Opened read-only; every subkey name returned is treated as a project by both
            // ReadData and ClearData.
            using (RegistryKey regSubKey = Registry.CurrentUser.OpenSubKey(Resource.RegKeyBase, false))
            {
                regKeys = regSubKey.GetSubKeyNames();
            }

            return regKeys;
        }


        #region settings

        public string GetRegSettings( string key, string subPath )
        {
            // A null subPath means the base key itself; otherwise the path names a subkey one
            // level below it, e.g. subPath "tfs01-Alpha-Bug" opens Base\tfs01-Alpha-Bug.
            string pathToOpen = (subPath == null) ? Resource.RegKeyBase : (Resource.RegKeyBase+"\\"+subPath);

            using (RegistryKey regsubKey = Registry.CurrentUser.OpenSubKey(pathToOpen, false))
            {
                object regValue = null;
                if (regsubKey != null)
                {
                    if ( (regValue = regsubKey.GetValue(key)) != null)
                        return regValue.ToString();
                }
            }

            // Null stands for a missing key and a missing value alike; callers test for it with a
            // null or IsNullOrEmpty check.
            return null;
        }

        public void SetRegSettings( string key, string val, string subPath )
        {
            string  pathToOpen = (subPath==null)? Resource.RegKeyBase : ( Resource.RegKeyBase+"\\"+subPath );

            // Opened writable; CreateSubKey builds any missing levels of the path, so a new
            // project subkey needs no prior setup.
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(pathToOpen, true);
            if( regKey == null )
                regKey = Registry.CurrentUser.CreateSubKey(pathToOpen);

            using (regKey)
            {
                // Stores the value as a string, so numbers and bools come back as text and callers
                // parse them; a null val makes SetValue throw.
                regKey.SetValue(key, val );
            }

            
        }

        public void DelRegSettings( string key )
        {
            try
            {
                // Removes the subkey and everything under it; any exception, including one for a
                // key that does not exist, is swallowed, so deleting an absent project does
                // nothing.
                Registry.CurrentUser.DeleteSubKeyTree(Resource.RegKeyBase + "\\" + key);
            }
            catch
            {

            }
        }
        #endregion

    }

}
