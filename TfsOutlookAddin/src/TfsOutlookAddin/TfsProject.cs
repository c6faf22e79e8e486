/*
 * Holds one project's settings: server and project name, subject and body mapping strings (default
 * "Title" and "History"), a work item type (default "Task") and an HTML-body flag (default true).
 * Its identity is the server-project-type string from ToString, which Equals and GetHashCode both
 * use and which OptionsManager uses as a registry subkey name. Subject, body and the HTML flag are
 * left out of that identity. The mapping setters mark the instance dirty, and the other
 * To...String methods format the same parts for display.
 */
using System;

namespace TfsOutlookAddin
{
    public class TfsProject : ICloneable
    {
        /// <summary>
        /// Defaults used by the shorter constructors: the two-argument one takes all four, the
        /// three-argument one all but the work item type.
        /// </summary>
        const string SUBJECT_MAPPING = "Title";
        const string BODY_MAPPING = "History";
        const string WORK_ITEM_TYPE_MAPPING = "Task";
        const bool USE_HTML_BODY_MAPPING = true;

        private String m_ServerName;
        private String m_Project;
        private String m_Subject;
        private String m_WorkItemType;
        private String m_Body;
        private bool m_UseHtmlBody;
        /// <summary>
        /// Set by every mapping setter and cleared only by the constructor or the IsDirty setter;
        /// nothing in this class resets it after saving.
        /// </summary>
        private bool m_isDirty;
        /// <summary>
        /// When true, the item strings get a " (Empty)" suffix; Clone carries it over.
        /// </summary>
        private bool m_isEmpty;
       

        public TfsProject(string serverName, string projectName):this(serverName, projectName, SUBJECT_MAPPING, BODY_MAPPING, WORK_ITEM_TYPE_MAPPING, USE_HTML_BODY_MAPPING)
        {

        }

        public TfsProject(string serverName, string projectName, string workItemTypeMapping ):this(serverName, projectName, SUBJECT_MAPPING, BODY_MAPPING, workItemTypeMapping, USE_HTML_BODY_MAPPING)
        {

        }

        public TfsProject(string serverName, string projectName, string subjectMapping, string bodyMapping, string workItemTypeMapping, bool useHtmlBody) 
        {
            m_ServerName = serverName;
            m_Project = projectName;
            m_Subject = subjectMapping;
            m_Body = bodyMapping;
            m_WorkItemType = workItemTypeMapping;
            m_UseHtmlBody = useHtmlBody;
            m_isDirty = false;
            // Assigned through the property; a new instance starts neither dirty nor empty.
            IsEmpty = false;
        }

        public string Server
        {
            get
            {
                return m_ServerName;
            }
        }

        
        public string Project
        {
            get
            {
                return m_Project;
            }
        }
        
        public string Subject
        {
            get
            {
                return m_Subject;
            }
            set
            {
                m_Subject = value;
                m_isDirty = true;
            }
        }

        public string Body
        {
            get
            {
                return m_Body;
            }
            set
            {
                m_Body = value;
                m_isDirty = true ;
            }
        }

        public bool UseHtmlBody
        {
            get
            {
                return m_UseHtmlBody;
            }
            set
            {
                m_UseHtmlBody = value;
                m_isDirty = true;
            }
        }

        public string WorkItemType
        {
            get
            {
                return m_WorkItemType;
            }
            set
            {
                // Changing the type changes ToString, and with it Equals and the hash code, so an
                // instance already held in a hashed collection or saved under its old subkey name
                // is not found under the new identity.
                m_WorkItemType = value;
                m_isDirty = true ;
            }
        }

        public bool IsDirty
        {
            get
            {
                return m_isDirty;
            }
            set
            {
                m_isDirty = value;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return m_isEmpty;
            }
            set
            {
                m_isEmpty = value;
            }
        }

        

        /// <summary>
        /// Hyphens keep the result a single registry key name when OptionsManager uses it as a
        /// subkey, whereas the backslashes of ToDisplayString would be read as nested keys. E.g.
        /// server "tfs01", project "Alpha" and type "Bug" give "tfs01-Alpha-Bug".
        /// </summary>
        public override string ToString()
        {
            return String.Format( "{0}-{1}-{2}", m_ServerName, m_Project, m_WorkItemType );            
        }

        public string ToDisplayString()
        {
            return String.Format( "{0}\\{1}\\{2}", m_ServerName, m_Project, m_WorkItemType );            
        }

        public string ToProjectString()
        {
            return String.Format( "{0}\\{1}", m_ServerName, m_Project );            
        }

        public string ToItemString()
        {
            // E.g. "Bug" normally, "Bug (Empty)" when IsEmpty is set.
            return String.Format("{0}{1}", m_WorkItemType, m_isEmpty ? " (Empty)" : String.Empty);  
        }

        public string ToDisplayItemString()
        {
            return String.Format("{0}\\{1}\\{2}{3}", m_ServerName, m_Project, m_WorkItemType, m_isEmpty ? " (Empty)" : String.Empty);  
        }        

        public override bool Equals(object obj)
        {

            if (obj == null)
                return false;

            if (  !(obj is TfsProject) )
                return false;

            TfsProject prj = obj as TfsProject;

            // An ordinal string comparison of the three parts: names that differ only in letter
            // case are not equal, and projects with different subject or body mappings still count
            // as equal.
            if (this.ToString() == prj.ToString())
                return true;

            return false;
        }

        /// <summary>
        /// Hashes ToString(), as Equals compares it, so two objects that are Equal hash the same.
        /// </summary>
        public override int GetHashCode()
        {
 	         return ToString().GetHashCode();
        }

        public bool CompareServerProject( TfsProject prj )
        {
            // Ignores the work item type, so projects for different types on the same server and
            // project match; a null argument throws NullReferenceException.
            if ((this.Server == prj.Server) && (this.Project == prj.Project))
                return true;

            return false;
        }
        public object Clone()
        {
            // The clone starts with IsDirty false, because the constructor clears it; only IsEmpty
            // is copied over separately.
            TfsProject cloned = new TfsProject(this.Server, this.Project, this.Subject, this.Body, this.WorkItemType, this.UseHtmlBody);
            cloned.IsEmpty = this.IsEmpty;

            return cloned;
        }
    }
}
