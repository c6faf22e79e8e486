/*
 * Tests XmlDocumentHelper on a small config document written to a fresh temp file before each test
 * and deleted after it. The instance methods read and change the loaded document by XPath, and
 * Save writes it back to the same file. The static helpers work on any navigator or XmlWriter.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using RALLAZO.Infrastructures;
using Xunit;

namespace RALLAZO.Tests.Infrastructures
{
    public class XmlDocumentHelperTests : IDisposable
    {
        private readonly string m_File = Path.Combine(Path.GetTempPath(), "xdh-" + Guid.NewGuid().ToString("N") + ".xml");

        public XmlDocumentHelperTests()
        {
            File.WriteAllText(m_File, "<config><server name=\"tfs\" secure=\"True\"><url>http://old</url></server><empty /></config>");
        }

        public void Dispose()
        {
            File.Delete(m_File);
        }

        [Fact]
        public void NodesAndAttributesAreReadWrittenAndSavedByXPath()
        {
            XmlDocumentHelper helper = new XmlDocumentHelper(m_File);
            Assert.Equal("http://old", helper.GetNodeValueByPath("/config/server/url"));
            Assert.Equal("tfs", helper.GetAttributeValueByPath("/config/server", "name"));

            helper.SetNodeValueByPath("/config/server/url", "http://new");
            helper.SetAttributeValueByPath("/config/server", "name", "tfs2");
            // Save writes to the file the helper was built on; a second helper reloads it to prove
            // the changes were kept.
            helper.Save();

            XmlDocumentHelper reloaded = new XmlDocumentHelper(m_File);
            Assert.Equal("http://new", reloaded.GetNodeValueByPath("/config/server/url"));
            Assert.Equal("tfs2", reloaded.GetAttributeByPath("/config/server", "name").Value);
        }

        [Fact]
        public void MissingAttributesThrowOnlyWhereRequired()
        {
            XmlDocumentHelper helper = new XmlDocumentHelper(m_File);
            // Setting a missing attribute does not add it: the call throws, naming the attribute.
            XmlException ex = Assert.Throws<XmlException>(() => helper.SetAttributeValueByPath("/config/server", "port", "1"));
            Assert.Equal("Required attribute cannot be found - port", ex.Message);
            Assert.Throws<XmlException>(() => helper.GetAttributeByPath("/config/empty", "name"));
            // The value getter gives an empty string where GetAttributeByPath throws, and a
            // missing node gives null rather than an exception.
            Assert.Equal(string.Empty, helper.GetAttributeValueByPath("/config/server", "port"));
            Assert.Null(helper.GetNodeByPath("/config/missing"));
        }

        [Fact]
        public void AttributeHelpersReadWriteAndListChildren()
        {
            XmlDocumentHelper helper = new XmlDocumentHelper(m_File);
            IXPathNavigable server = helper.GetNodeByPath("/config/server");
            Assert.True(XmlDocumentHelper.GetBoolAttribute(server, "@secure", false));
            // "tfs" is not a boolean, and the result equals the default passed.
            Assert.True(XmlDocumentHelper.GetBoolAttribute(server, "@name", true));
            Assert.False(XmlDocumentHelper.GetBoolAttribute(server, "@missing", false));
            Assert.Null(XmlDocumentHelper.GetAttribute(server, "@missing"));

            XPathNodeIterator children = XmlDocumentHelper.GetChildElements(helper.XmlDocument.CreateNavigator(), "/config");
            // The two children of config are server and empty.
            Assert.Equal(2, children.Count);
            // An element without children gives null, not an empty iterator.
            Assert.Null(XmlDocumentHelper.GetChildElements(helper.XmlDocument.CreateNavigator(), "/config/empty"));

            StringWriter text = new StringWriter();
            using (XmlWriter xml = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                xml.WriteStartElement("e");
                // The bool is written in lower case, as XML booleans are.
                XmlDocumentHelper.WriteAttribute(xml, "flag", true);
                xml.WriteEndElement();
            }
            Assert.Equal("<e flag=\"true\" />", text.ToString());
        }
    }
}
