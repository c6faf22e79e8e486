// Stand-in for the work item tracking database of a Team Foundation Server (see README): the file
// workitems.xml of a server's store, holding the field definitions, the work item types of each
// team project, the registered link types, the work items with every revision, their links and
// attachments (files copied into the store's attachments folder), and the stored queries.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Microsoft.TeamFoundation.StandIn
{
    [XmlRoot("WorkItemTracking")]
    public class WorkItemTrackingData
    {
        public const string FileName = "workitems.xml";
        public const string AttachmentsFolder = "attachments";

        /// <summary>Id handed to the next new work item.</summary>
        [XmlAttribute] public int NextId = 1;

        [XmlArrayItem("LinkType")] public List<LinkTypeData> LinkTypes = new List<LinkTypeData>();
        [XmlArrayItem("Field")] public List<FieldData> Fields = new List<FieldData>();
        [XmlArrayItem("Project")] public List<ProjectTypesData> Projects = new List<ProjectTypesData>();
        [XmlArrayItem("WorkItem")] public List<WorkItemRecord> WorkItems = new List<WorkItemRecord>();
        [XmlArrayItem("Query")] public List<QueryData> Queries = new List<QueryData>();

        public FieldData FindField(string nameOrReferenceName)
        {
            return Fields.Find(f => string.Equals(f.ReferenceName, nameOrReferenceName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(f.Name, nameOrReferenceName, StringComparison.OrdinalIgnoreCase));
        }

        public WorkItemRecord FindWorkItem(int id)
        {
            return WorkItems.Find(w => w.Id == id);
        }
    }

    public class LinkTypeData
    {
        [XmlAttribute] public string Name;
    }

    /// <summary>A field definition of the server: display name, reference name and value type.</summary>
    public class FieldData
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string ReferenceName;
        /// <summary>A name of the FieldType enumeration (String, Integer, DateTime, PlainText, Html, TreePath, History).</summary>
        [XmlAttribute] public string Type = "String";
    }

    /// <summary>The work item types of one team project.</summary>
    public class ProjectTypesData
    {
        [XmlAttribute] public string Name;
        [XmlElement("Type")] public List<TypeData> Types = new List<TypeData>();
    }

    public class TypeData
    {
        [XmlAttribute] public string Name;
        /// <summary>The type's fields, in form order.</summary>
        [XmlElement("Field")] public List<TypeFieldData> Fields = new List<TypeFieldData>();
    }

    /// <summary>A field of a work item type and its rules.</summary>
    public class TypeFieldData
    {
        [XmlAttribute] public string Ref;
        [XmlAttribute] public bool Required;
        /// <summary>Value a new work item of the type starts with.</summary>
        [XmlAttribute] public string Default;
        [XmlElement("AllowedValue")] public List<string> AllowedValues = new List<string>();
    }

    public class WorkItemRecord
    {
        [XmlAttribute] public int Id;
        [XmlAttribute] public string Project;
        [XmlAttribute] public string Type;
        /// <summary>Every revision, the first one first; each holds the values of all fields.</summary>
        [XmlElement("Revision")] public List<RevisionData> Revisions = new List<RevisionData>();
        [XmlElement("Link")] public List<LinkData> Links = new List<LinkData>();
        [XmlElement("Attachment")] public List<AttachmentData> Attachments = new List<AttachmentData>();
    }

    public class RevisionData
    {
        [XmlAttribute] public int Rev;
        [XmlElement("Field")] public List<FieldValueData> Values = new List<FieldValueData>();

        public string Get(string referenceName)
        {
            FieldValueData v = Values.Find(x => string.Equals(x.Ref, referenceName, StringComparison.OrdinalIgnoreCase));
            return v == null ? null : v.Value;
        }
    }

    public class FieldValueData
    {
        [XmlAttribute] public string Ref;
        [XmlText] public string Value;
    }

    /// <summary>A link of a work item; Kind is Hyperlink, Related or External.</summary>
    public class LinkData
    {
        [XmlAttribute] public string Kind;
        [XmlAttribute] public string LinkType;
        /// <summary>URL, related work item id or artifact URI.</summary>
        [XmlAttribute] public string Target;
        [XmlAttribute] public string Comment;
        /// <summary>Revision that added the link.</summary>
        [XmlAttribute] public int Rev;
    }

    public class AttachmentData
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Comment;
        /// <summary>Path of the stored copy, relative to the server's folder.</summary>
        [XmlAttribute] public string File;
        [XmlAttribute] public long Length;
        /// <summary>Revision that added the attachment.</summary>
        [XmlAttribute] public int Rev;
    }

    public class QueryData
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Project;
        /// <summary>Public or Private.</summary>
        [XmlAttribute] public string Scope = "Public";
        /// <summary>Account name of the owner of a private query.</summary>
        [XmlAttribute] public string Owner;
        [XmlText] public string Text;
    }
}
