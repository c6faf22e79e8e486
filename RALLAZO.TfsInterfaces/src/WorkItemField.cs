/*
 * Represents one work item field under the XML type name Field, with Id and Type attributes and an
 * element for Value, which can hold an object of any type.
 */
using System;
using System.Xml.Serialization;

namespace RALLAZO.TfsInterfaces
{
    [Serializable]
    [XmlType("Field")]
    public class WorkItemField
    {
        private string m_Id;
        private string m_FieldType;
        private object m_Value;
        
        [XmlAttribute]
        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        [XmlAttribute("Type")]
        public string FieldType
        {
            get { return m_FieldType; }
            set { m_FieldType = value; }
        }

        public Object Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public override string ToString()
        {
            // Value goes in through its own ToString, and null shows as empty; FieldType is not
            // included.
            return "ID: "+m_Id+", Value: "+m_Value;
        }

    }
}
