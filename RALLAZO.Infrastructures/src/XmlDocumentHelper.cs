using System;
using System.Xml;
using System.Xml.XPath;
namespace RALLAZO.Infrastructures
{
    /// <summary>
    /// Provides easy access to XmlDocument object and wraps all basic operations in it.
    /// </summary>
    public class XmlDocumentHelper
    {
        #region Fields
        private string m_file;
        private XmlDocument m_xmlDocument;
        #endregion
        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="file">XML file name (full path).</param>
        public XmlDocumentHelper(string file)
        {
            // The file is loaded right away, so a bad path fails here and not on first access.
            if (string.IsNullOrEmpty(file)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "file");
            }

            m_file = file;
            m_xmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            m_xmlDocument.XmlResolver = null;
            // Edits made through this helper stay in memory until Save writes them back to the
            // same path.
            m_xmlDocument.Load(m_file);
        }

        /// <summary>
        /// Gets the XmlDocument object.
        /// </summary>
        /// <value>The XmlDocument object.</value>
        public IXPathNavigable XmlDocument
        {
            get { return m_xmlDocument; }
        }

        /// <summary>
        /// Gets the node by specified path.
        /// </summary>
        /// <param name="nodePath">Node path.</param>
        /// <returns>Found node, null otherwise.</returns>
        public IXPathNavigable GetNodeByPath(string nodePath)
        {
            if (string.IsNullOrEmpty(nodePath)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "nodePath");
            }

            // Returns null when nothing matches. Callers that call CreateNavigator on the result
            // without a check will throw NullReferenceException.
            return m_xmlDocument.SelectSingleNode(nodePath);
        }

        /// <summary>
        /// Gets the attribute navigator by defined parent node path and 
        /// attribute name.
        /// </summary>
        /// <param name="nodePath">Parent node path.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <returns>Found attribute navigator.</returns>
        public XPathNavigator GetAttributeByPath(string nodePath, string attributeName)
        {
            if (string.IsNullOrEmpty(attributeName)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "attributeName");
            }

            // GetNodeByPath may return null for a missing node, and the next line then fails with
            // NullReferenceException rather than XmlException.
            IXPathNavigable node = GetNodeByPath(nodePath);
            XPathNavigator navigator = node.CreateNavigator();

            // An element with no attributes at all is reported with the same message as a missing
            // named attribute.
            if (!navigator.HasAttributes) {
                throw new XmlException(Infrastructures.ErrorAttributeCannotBeFound + attributeName);
            }

            // The name is put into an XPath expression as is. For example, "version" becomes
            // "@version". A prefixed name therefore needs a namespace the document can resolve.
            XPathNavigator resultantNavigator = navigator.SelectSingleNode("@" + attributeName);
            if (resultantNavigator == null) {
                throw new XmlException(Infrastructures.ErrorAttributeCannotBeFound + attributeName);
            }

            return resultantNavigator; 
        }

        /// <summary>
        /// Gets the node value by defined node path.
        /// </summary>
        /// <param name="nodePath">Node path</param>
        /// <returns>Found node value.</returns>
        public string GetNodeValueByPath(string nodePath)
        {
            IXPathNavigable node = GetNodeByPath(nodePath);
            return getNodeValue(node);
        }

        /// <summary>
        /// Value is the concatenated text of the node and all its descendants, not just its first
        /// text child.
        /// </summary>
        private static string getNodeValue(IXPathNavigable node)
        {
            XPathNavigator navigator = node.CreateNavigator();
            return navigator.Value;
        }

        /// <summary>
        /// Gets the attribute value by defined parent node path and 
        /// attribute name.
        /// </summary>
        /// <param name="nodePath">Parent node path.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <returns>Attribute value.</returns>
        public string GetAttributeValueByPath(string nodePath, string attributeName)
        {
            if (string.IsNullOrEmpty(attributeName)) {
                throw new ArgumentException(Infrastructures.ErrorArgumentCannotBeNullOrEmpty, "attributeName");
            }

            IXPathNavigable node = GetNodeByPath(nodePath);
            XPathNavigator navigator = node.CreateNavigator();

            // Unlike GetAttributeByPath, a missing attribute gives an empty string here instead of
            // an exception. Only the empty namespace is searched.
            return navigator.GetAttribute(attributeName, string.Empty);
        }

        /// <summary>
        /// Sets the node value by node path.
        /// </summary>
        /// <param name="nodePath">Node path.</param>
        /// <param name="nodeValue">Node value.</param>
        public void SetNodeValueByPath(string nodePath, string nodeValue)
        {
            IXPathNavigable node = GetNodeByPath(nodePath);
            XPathNavigator navigator = node.CreateNavigator();
            // SetValue on an element replaces all of its child content with the single text value.
            navigator.SetValue(nodeValue);
        }

        /// <summary>
        /// Sets the attribute value by parent node path and attribute 
        /// name in it.
        /// </summary>
        /// <param name="nodePath">Parent node path.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="attributeValue">Text to set as attribute value.</param>
        public void SetAttributeValueByPath(string nodePath, string attributeName, string attributeValue)
        {
            // The attribute must already exist; this method never creates one and throws
            // XmlException when it is absent.
            XPathNavigator navigator = this.GetAttributeByPath(nodePath, attributeName);
            navigator.SetValue(attributeValue);
        }

        /// <summary>
        /// Saves document.
        /// </summary>
        public void Save()
        {
            // Overwrites the file the document was loaded from.
            this.m_xmlDocument.Save(this.m_file);
        }

        /// <summary>
        /// Writes the name and the value of an attribute. 
        /// </summary>
        /// <param name="xml">Writer.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="value">Attribute value.</param>
        public static void WriteAttribute(XmlWriter xml, string name, object value)
        {
            if (xml == null) throw new ArgumentNullException("xml");
            // WriteValue converts the object to its XML string form. For example, true becomes
            // "true".
            xml.WriteStartAttribute(name);
            xml.WriteValue(value);
            xml.WriteEndAttribute();
        }
        /// <summary>
        /// Gets attribute value by specified navigator element path.
        /// </summary>
        /// <param name="element">Element path.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <returns>Found attribute value.</returns>
        public static string GetAttribute(IXPathNavigable element, string attributeName)
        {
            if (element == null || string.IsNullOrEmpty(attributeName))
                return null;

            XPathNavigator navigator = element.CreateNavigator();
            // attributeName is evaluated as an XPath relative to the element. Callers must pass
            // "@name" to read an attribute; a bare "name" selects a child element instead.
            XPathNavigator selectNavigator = navigator.SelectSingleNode(attributeName);
            if (selectNavigator != null)
                return selectNavigator.Value;
            return null;
        }
        /// <summary>
        /// Gets a boolean attribute value by specified navigator element path.
        /// If required attribute found and it could not be parsed then default value returned.
        /// </summary>
        /// <param name="element">Element path.</param>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="defaultValue">Default value to be returned if attribute not found</param>
        /// <returns>Found boolean attribute value.</returns>
        public static bool GetBoolAttribute(IXPathNavigable element, string attributeName, bool defaultValue)
        {
            // A missing attribute and an unparsable one both give defaultValue. For example, "yes"
            // or "1" does not parse, while "True" and "false" do.
            string value = GetAttribute(element, attributeName);
            bool boolResult;
            if (value == null)
                return defaultValue;

            if (Boolean.TryParse(value, out boolResult))
                return boolResult;
            return defaultValue;
        }
        /// <summary>
        /// Gets node's child elements by defined parent node path.
        /// </summary>
        /// <param name="parentNodePath">Path to the parent node.</param>
        /// <param name="navigator">Navigator for the document.</param>
        /// <returns>Collection of child nodes. Null if no child nodes found.</returns>
        public static XPathNodeIterator GetChildElements(XPathNavigator navigator, string parentNodePath)
        {
            if (navigator == null || string.IsNullOrEmpty(parentNodePath))
                return null;

            XPathNavigator parentNode = navigator.SelectSingleNode(parentNodePath);
            // A parent with only text children still passes this check, and the returned iterator
            // is then empty rather than null.
            if (parentNode == null || !parentNode.HasChildren) return null;

            return parentNode.SelectChildren(XPathNodeType.Element);
        }
    }
}
