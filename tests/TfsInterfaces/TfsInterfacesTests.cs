/*
 * Checks the plain data types shared across the TFS layer: their XML serialization shape and round
 * trip, how LinkDescription picks its ArtifactType from its constructor arguments, and that
 * Node.Clone copies its permission list. RoundTrip serializes a value with XmlSerializer, hands
 * back the XML text for string checks, and deserializes that text into a new object.
 */
using System.IO;
using System.Xml.Serialization;
using RALLAZO.TfsInterfaces;
using Xunit;

namespace RALLAZO.Tests.TfsInterfaces
{
    public class TfsInterfacesTests
    {
        private static T RoundTrip<T>(T value, out string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, value);
            xml = writer.ToString();
            // Deserializing from the text just produced means the returned copy carries only what
            // the XML actually held.
            return (T)serializer.Deserialize(new StringReader(xml));
        }

        [Fact]
        public void WorkItemDataRoundTripsThroughXml()
        {
            WorkItemData data = new WorkItemData { Id = "42", WIType = "Task", Title = "Mail", SynchronizedId = "7" };
            data.Fields = new[]
            {
                new WorkItemField { Id = "System.Title", FieldType = "String", Value = "Mail" },
                new WorkItemField { Id = "System.Rev", FieldType = "Integer", Value = 3 }
            };
            string xml;
            WorkItemData copy = RoundTrip(data, out xml);

            Assert.Contains("<WorkItem ", xml);
            Assert.Contains("Type=\"Task\"", xml);
            // The field's type is written as an attribute, and the integer value comes back as int
            // 3, not as a string.
            Assert.Contains("<Field Id=\"System.Rev\" Type=\"Integer\">", xml);
            Assert.Equal("Type: Task, Title: Mail", copy.ToString());
            Assert.Equal("42", copy.Id);
            // SynchronizedId was set but comes back null, so it is not carried through XML.
            Assert.Null(copy.SynchronizedId);
            Assert.Equal(2, copy.Fields.Length);
            Assert.Equal("Mail", copy.Fields[0].Value);
            Assert.Equal(3, copy.Fields[1].Value);
            Assert.Equal("Integer", copy.Fields[1].FieldType);
        }

        [Fact]
        public void LinkTypesFollowTheLinkKind()
        {
            Assert.Equal(ArtifactType.Hyperlink, new LinkDescription("http://x", "c", "Workitem Hyperlink").LinkType);
            // A vstfs: URL with the kind in lower case is expected to be External, not Hyperlink.
            Assert.Equal(ArtifactType.External, new LinkDescription("vstfs:///x", "c", "workitem hyperlink").LinkType);
            LinkDescription related = new LinkDescription(12, "c");
            Assert.Equal(ArtifactType.RelatedItem, related.LinkType);
            Assert.Equal(12, related.Id);
            // A link built from an item id has a Related type and no URL.
            Assert.Null(related.URL);
        }

        [Fact]
        public void NodeCloneCopiesItsPermissionsAndXmlKeepsThem()
        {
            Node node = new Node { Path = @"Alpha\Area", Uri = "vstfs:///n/1" };
            node.Permissions.Add(new Permission { Name = "WORK_ITEM_READ", Grant = "Allow" });
            node.Permissions.Add(new Permission { Name = "WORK_ITEM_WRITE", Grant = "Deny", IsInherited = true });

            Node clone = (Node)node.Clone();
            // The original must keep Allow and both entries, so Clone copies the list and each
            // Permission rather than sharing them.
            clone.Permissions[0].Grant = "Deny";
            clone.Permissions.RemoveAt(1);
            // Name reads back the Path that was set.
            Assert.Equal(@"Alpha\Area", clone.Name);
            Assert.Equal("Allow", node.Permissions[0].Grant);
            Assert.Equal(2, node.Permissions.Count);
            Assert.Equal("WORK_ITEM_READ", clone.Permissions[0].Name);

            string xml;
            Node copy = RoundTrip(node, out xml);
            // IsInherited is written as an attribute; the entry left at its default is not pinned
            // here.
            Assert.Contains("<Permission Name=\"WORK_ITEM_WRITE\" Grant=\"Deny\" IsInherited=\"true\" />", xml);
            Assert.Equal(2, copy.Permissions.Count);
            Assert.True(copy.Permissions[1].IsInherited);
            Assert.Equal("vstfs:///n/1", copy.Uri);
        }
    }
}
