/*
 * Holds the settings that connect mail subjects and bodies to Team Foundation work items, in a
 * shape that XmlSerializer can write and read. MappedItem describes one server, project and work
 * item type, and names the work item fields that receive a mail's subject and body. Mapping
 * gathers these items, keeps the currently chosen one, and supplies a default column and sort
 * layout for query results. SimpleQueryFormat is left out of the XML, so after deserialization it
 * holds the layout built in the Mapping constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Globalization;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;

namespace RALLAZO.TfsOutlookAddin
{
    public class MappedItem : ICloneable
    {
        #region Fields
        
        private string m_TeamServer;
        private string m_TeamProject;
        private string m_WorkItemType;
        private string m_SubjectMapping;
        private string m_BodyMapping;
        private bool m_UseHTML;
        private bool m_IsEmpty;

        #endregion

        #region Constructors

        /// <summary>
        /// Used by XmlSerializer. It sets the subject default to the Title field and the body
        /// default to Description, and attribute values read from XML then replace them.
        /// </summary>
        public MappedItem()
        {
            m_SubjectMapping = "Title";
            m_BodyMapping    = "Description";
        }
        
        /// <summary>
        /// This constructor does not set the Title and Description defaults, so SubjectMapping and
        /// BodyMapping stay null unless they are assigned later.
        /// </summary>
        public MappedItem(string teamServer, string teamProject, string workITemType)
        {
            this.TeamServer   = teamServer;
            this.TeamProject  = teamProject;
            this.WorkItemType = workITemType;
        }

        #endregion

        #region Properties

        [XmlAttribute]
        public string TeamServer
        {
            get { return m_TeamServer; }
            set { m_TeamServer = value; }
        }
        [XmlAttribute]
        public string TeamProject
        {
            get { return m_TeamProject; }
            set { m_TeamProject = value; }
        }
        [XmlAttribute]
        public string WorkItemType
        {
            get { return m_WorkItemType; }
            set { m_WorkItemType = value; }
        }
        [XmlAttribute]
        public string SubjectMapping
        {
            get { return m_SubjectMapping; }
            set { m_SubjectMapping = value; }
        }
        [XmlAttribute]
        public string BodyMapping
        {
            get { return m_BodyMapping; }
            set { m_BodyMapping = value; }
        }
        [XmlAttribute]
        public bool UseHTML
        {
            get { return m_UseHTML; }
            set { m_UseHTML = value; }
        }
        /// <summary>
        /// Within this code, the flag only changes ToDisplayItemString, which appends
        /// Resource.EmptySuffix when it is true.
        /// </summary>
        [XmlAttribute]
        public bool IsEmpty
        {
            get { return m_IsEmpty; }
            set { m_IsEmpty = value; }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            // For example, "srv", "Proj" and "Bug" give "srv-Proj-Bug". Null parts are formatted
            // as empty text.
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}", 
                m_TeamServer, m_TeamProject, m_WorkItemType);
        }

        public string ToDisplayItemString()
        {
            // Joins the same parts with backslashes, for example srv\Proj\Bug, and adds the empty
            // suffix when IsEmpty is set.
            return string.Format(CultureInfo.InvariantCulture, "{0}\\{1}\\{2}{3}",
                m_TeamServer, m_TeamProject, m_WorkItemType, 
                m_IsEmpty ? Resource.EmptySuffix : string.Empty);
        }
        
        public string ToProjectString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}\\{1}",
                m_TeamServer, m_TeamProject);
        }

        /// <summary>
        /// An item is valid only when the server, project and type are all non-empty. The subject
        /// and body mappings are not checked.
        /// </summary>
        public bool IsValid()
        {
            bool isNotValid =
                      string.IsNullOrEmpty(m_TeamServer) ||
                       string.IsNullOrEmpty(m_TeamProject) ||
                       string.IsNullOrEmpty(WorkItemType);
            
            return !isNotValid;
        }
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // Makes a shallow copy. Every field is a string or a bool, so the copy shares no
            // mutable state with the original.
            return MemberwiseClone();
        }
        #endregion
    }

    public class Mapping
    {
        #region Fields
        
        /// <summary>
        /// MappedItems has no setter, so XmlSerializer adds the deserialized items to this existing
        /// collection instead of replacing it.
        /// </summary>
        private Collection<MappedItem> m_MappedItems;
        private MappedItem m_CurrentProject;
        private ResultOptions m_SimpleQueryFormat;

        #endregion

        #region Constructors
        
        public Mapping()
        {
            m_MappedItems = new Collection<MappedItem>();
            // Starts with a blank item that carries the Title and Description defaults, so
            // CurrentProject is non-null unless a caller assigns null.
            m_CurrentProject = new MappedItem();

            // The default result columns and their widths are ID 50, Title 450, State 75 and
            // Assigned To 75.
            DisplayFieldCollection displayFieldCollection = new DisplayFieldCollection();
            displayFieldCollection.Add(new DisplayField("ID", 50));
            displayFieldCollection.Add(new DisplayField("Title", 450));
            displayFieldCollection.Add(new DisplayField("State", 75));
            displayFieldCollection.Add(new DisplayField("Assigned To", 75));

            SortFieldCollection sortFieldCollection = new SortFieldCollection();
            // Results are sorted by the ID field alone.
            sortFieldCollection.Add(new SortField("ID", false));

            m_SimpleQueryFormat = new ResultOptions(displayFieldCollection, sortFieldCollection);
        }

        #endregion

        #region Properties
        
        public Collection<MappedItem> MappedItems
        {
            get { return m_MappedItems; }
        }

        public MappedItem CurrentProject
        {
            get { return m_CurrentProject; }
            set { m_CurrentProject = value; }
        }

        [XmlIgnore]
        public ResultOptions SimpleQueryFormat
        {
            get { return m_SimpleQueryFormat; }
            set { m_SimpleQueryFormat = value; }
        }
        #endregion
    }
}
