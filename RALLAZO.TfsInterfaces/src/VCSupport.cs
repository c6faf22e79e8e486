/*
 * Describes a version-control node by its path and URI, both written as XML attributes, along with
 * a list of permissions. A clone gets its own permission list filled with clones of each entry, so
 * changing one node's permissions does not affect the other. The node's name is its path.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RALLAZO.TfsInterfaces
{
    #region Enumerations

    public interface INamedItem
    {
        string Name { get; }
    }

    public class Node:ICloneable,INamedItem
    {
        private string m_Path,m_Uri;
        /// <summary>
        /// Starts empty and has no setter, so callers add to this list in place.
        /// </summary>
        private List<Permission> m_Permissions = new List<Permission>();

        [XmlAttribute]
        public string Path
        {
            get { return m_Path; }
            set { m_Path = value; }
        }

        [XmlAttribute]
        public string Uri
        {
            get { return m_Uri; }
            set { m_Uri = value; }
        }

        public List<Permission> Permissions
        {
            get { return m_Permissions; }
        }

        #region ICloneable Members

        public object Clone()
        {
            // MemberwiseClone copies the list reference, so the copy needs a fresh list before the
            // entries are copied; otherwise both nodes would share one list.
            Node result = (Node)MemberwiseClone();
            result.m_Permissions = new List<Permission>();
            ListUtilities.CopyList(this.Permissions, result.Permissions);
            return result;
        }

        #endregion

        #region INamedItem Members
        /// <summary>
        /// Left out of the XML because it only repeats Path.
        /// </summary>
        [XmlIgnore]
        public string Name{
            get{
                return m_Path;
            }
        }
        #endregion
    }

    #endregion
}
