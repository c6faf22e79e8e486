/*
 * Carries a work item for XML serialization under the XML type name WorkItem: type, id and title
 * become attributes, and Fields becomes child elements. SynchronizedId is marked XmlIgnore, so it
 * stays in memory only and XmlSerializer neither writes nor reads it.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

//see http://msdn.microsoft.com/en-us/library/83y7df3e%28v=VS.100%29.aspx - XmlSerializer Class

namespace RALLAZO.TfsInterfaces
{
    [Serializable]
    [XmlType("WorkItem")]
    public class WorkItemData
    {
        private string m_Id;
        private string m_WIType;
        private string m_Title;
        private string m_SynchronizedId;
        
        /// <summary>
        /// Null until set; nothing in this class creates the array.
        /// </summary>
        private WorkItemField[] m_Fields;

        [XmlIgnore]
        public string SynchronizedId
        {
            get { return m_SynchronizedId; }
            set { m_SynchronizedId = value; }
        }
        
        /// <summary>
        /// The XML attribute is called Type, although the property is WIType.
        /// </summary>
        [XmlAttribute("Type")]
        public string WIType
        {
            get { return m_WIType; }
            set { m_WIType = value; }
        }

        [XmlAttribute]
        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        [XmlAttribute("Title")]
        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        public WorkItemField[] Fields
        {
            get { return m_Fields; }
            set { m_Fields = value; }
        }

        public override string ToString()
        {
            // Id and fields are left out, and a null type or title shows as empty because string
            // concatenation treats null as empty.
            return "Type: "+m_WIType+", Title: "+m_Title;
        }
    }
}
