using System;
using System.Xml.Serialization;

namespace RALLAZO.TfsInterfaces
{
    /// <summary>
    /// One permission entry of a node: its name, "Allow" or "Deny", and whether it is inherited.
    /// </summary>
    public class Permission : ICloneable
    {
        private string m_Name, m_Grant;
        private bool m_IsInherited;

        [XmlAttribute]
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// "Allow" or "Deny".
        /// </summary>
        [XmlAttribute]
        public string Grant
        {
            get { return m_Grant; }
            set { m_Grant = value; }
        }

        [XmlAttribute]
        public bool IsInherited
        {
            get { return m_IsInherited; }
            set { m_IsInherited = value; }
        }

        #region ICloneable Members

        public object Clone()
        {
            // Every field is a string or a bool, so a memberwise copy is a full copy.
            return MemberwiseClone();
        }

        #endregion
    }
}
