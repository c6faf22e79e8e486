// Stand-in for Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem, Field, FieldCollection,
// FieldStatus and ValidationException (see README): a work item of the stand-in's store at one of
// its revisions. Fields are found by name or reference name; Save checks the type's rules
// (required fields, allowed values, value types, area and iteration paths), gives a new item the
// next id, writes a new revision with the system fields, copies new attachments into the store and
// records new links.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItem
    {
        private readonly WorkItemType m_Type;
        private readonly FieldCollection m_Fields;
        private readonly LinkCollection m_Links;
        private readonly AttachmentCollection m_Attachments;
        private int m_Id;
        private int m_Rev;

        /// <summary>A new, unsaved work item of the type, its fields at the type's defaults.</summary>
        public WorkItem(WorkItemType type)
        {
            if (type == null) throw new ArgumentNullException("type");
            m_Type = type;
            m_Fields = new FieldCollection(this, null);
            m_Links = new LinkCollection(new List<Link>());
            m_Attachments = new AttachmentCollection(new List<Attachment>());
        }

        /// <summary>A stored work item as of one revision.</summary>
        internal WorkItem(WorkItemType type, WorkItemRecord record, int revision)
        {
            m_Type = type;
            m_Id = record.Id;
            m_Rev = revision;
            m_Fields = new FieldCollection(this, record.Revisions[revision - 1]);
            m_Links = new LinkCollection(LinksOf(record, revision));
            m_Attachments = new AttachmentCollection(AttachmentsOf(record, revision));
        }

        public int Id { get { return m_Id; } }

        public int Rev { get { return m_Rev; } }

        public WorkItemType Type { get { return m_Type; } }

        internal Project Project { get { return m_Type.Project; } }

        public WorkItemStore Store { get { return m_Type.Project.Store; } }

        public FieldCollection Fields { get { return m_Fields; } }

        public LinkCollection Links { get { return m_Links; } }

        public AttachmentCollection Attachments { get { return m_Attachments; } }

        public int AttachedFileCount { get { return m_Attachments.Count; } }

        public string Title
        {
            get { return (string)m_Fields["System.Title"].Value; }
            set { m_Fields["System.Title"].Value = value; }
        }

        public string Description
        {
            // Description has only a getter in this stub, unlike the library's
            // WorkItem.Description, which can also be set. Here it is written through
            // Fields["System.Description"].Value.
            get { return (string)m_Fields["System.Description"].Value; }
        }

        public string History
        {
            get { return (string)m_Fields["System.History"].Value; }
            set { m_Fields["System.History"].Value = value; }
        }

        public string State
        {
            get { return (string)m_Fields["System.State"].Value; }
            set { m_Fields["System.State"].Value = value; }
        }

        public string Reason
        {
            get { return (string)m_Fields["System.Reason"].Value; }
            set { m_Fields["System.Reason"].Value = value; }
        }

        public string ChangedBy
        {
            get { return (string)m_Fields["System.ChangedBy"].Value; }
        }

        public DateTime ChangedDate
        {
            get { object v = m_Fields["System.ChangedDate"].Value; return v == null ? DateTime.MinValue : (DateTime)v; }
        }

        /// <summary>True for a new item and for one with changed fields or new links or attachments.</summary>
        public bool IsDirty
        {
            get
            {
                if (m_Id == 0) return true;
                foreach (Field f in m_Fields)
                    if (f.IsChanged) return true;
                foreach (Link l in m_Links)
                    if (l.Rev == 0) return true;
                foreach (Attachment a in m_Attachments)
                    if (a.Rev == 0) return true;
                return false;
            }
        }

        /// <summary>The fields that break the type's rules.</summary>
        public ArrayList Validate()
        {
            ArrayList invalid = new ArrayList();
            foreach (Field f in m_Fields)
                if (f.Status != FieldStatus.Valid) invalid.Add(f);
            return invalid;
        }

        public bool IsValid()
        {
            return Validate().Count == 0;
        }

        /// <summary>Writes the item as a new revision; an invalid item throws ValidationException.</summary>
        public void Save()
        {
            ArrayList invalid = Validate();
            if (invalid.Count > 0)
            {
                StringBuilder names = new StringBuilder();
                foreach (Field f in invalid)
                    names.Append(names.Length > 0 ? ", " : string.Empty).Append(f.Name).Append(" (").Append(f.Status).Append(')');
                throw new ValidationException("TF26201: This work item has unsupported fields, or user does not have permissions: " + names);
            }

            ServerStore store = Store.Store;
            string user = Store.TeamFoundationServer.AuthenticatedUserDisplayName;
            WorkItemRecord saved = null;
            int rev = 0;
            store.Update<WorkItemTrackingData>(WorkItemTrackingData.FileName, data =>
            {
                WorkItemRecord record;
                if (m_Id == 0)
                {
                    record = new WorkItemRecord { Id = data.NextId++, Project = Project.Name, Type = m_Type.Name };
                    data.WorkItems.Add(record);
                }
                else
                {
                    record = data.FindWorkItem(m_Id);
                }
                rev = record.Revisions.Count + 1;
                // Here the changed and created dates come from this machine's local clock, moved
                // one millisecond past the last revision when needed. In Team Foundation Server,
                // the server stamps these system fields when it accepts the save.
                DateTime now = DateTime.Now;
                // A save within the same instant as the last one still sorts after it.
                if (record.Revisions.Count > 0)
                {
                    DateTime last = ParseDate(record.Revisions[record.Revisions.Count - 1].Get("System.ChangedDate"));
                    if (now <= last) now = last.AddMilliseconds(1);
                }

                SetSystem("System.Id", record.Id);
                SetSystem("System.Rev", rev);
                SetSystem("System.WorkItemType", m_Type.Name);
                SetSystem("System.TeamProject", Project.Name);
                SetSystem("System.ChangedDate", now);
                SetSystem("System.ChangedBy", user);
                if (rev == 1)
                {
                    SetSystem("System.CreatedDate", now);
                    SetSystem("System.CreatedBy", user);
                }
                DefaultPath("System.AreaPath");
                DefaultPath("System.IterationPath");

                RevisionData revision = new RevisionData { Rev = rev };
                foreach (Field f in m_Fields)
                {
                    // The history is a comment of one revision: it is kept only where it was written.
                    if (f.FieldDefinition.FieldType == FieldType.History && !f.IsChanged) continue;
                    string text = f.StoredText;
                    if (text != null) revision.Values.Add(new FieldValueData { Ref = f.ReferenceName, Value = text });
                }
                record.Revisions.Add(revision);

                foreach (Link l in m_Links)
                    if (l.Rev == 0) record.Links.Add(l.ToData(rev));
                foreach (Attachment a in m_Attachments)
                    if (a.Rev == 0) record.Attachments.Add(a.CopyInto(store, record.Id, rev));
                saved = record;
            });

            m_Id = saved.Id;
            m_Rev = rev;
            m_Fields.Load(saved.Revisions[rev - 1]);
            m_Links.Reset(LinksOf(saved, rev));
            m_Attachments.Reset(AttachmentsOf(saved, rev));
        }

        #region Stand-in internals

        internal static DateTime ParseDate(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        private void SetSystem(string referenceName, object value)
        {
            Field f = m_Fields.Find(referenceName);
            if (f != null) f.Value = value;
        }

        private void DefaultPath(string referenceName)
        {
            Field f = m_Fields.Find(referenceName);
            if (f != null && string.IsNullOrEmpty(f.Value as string)) f.Value = Project.Name;
        }

        private List<Link> LinksOf(WorkItemRecord record, int revision)
        {
            List<Link> links = new List<Link>();
            foreach (LinkData d in record.Links)
                if (d.Rev <= revision) links.Add(Link.FromData(d));
            return links;
        }

        private List<Attachment> AttachmentsOf(WorkItemRecord record, int revision)
        {
            List<Attachment> list = new List<Attachment>();
            foreach (AttachmentData d in record.Attachments)
                if (d.Rev <= revision) list.Add(new Attachment(d, Path.Combine(Store.Store.Folder, d.File)));
            return list;
        }

        #endregion
    }

    public enum FieldStatus
    {
        Valid,
        InvalidEmpty,
        InvalidListValue,
        InvalidType,
        InvalidPath
    }

    public class Field
    {
        private readonly WorkItem m_Item;
        private readonly FieldDefinition m_Definition;
        private object m_Value;
        private object m_Original;
        private bool m_BadType;

        internal Field(WorkItem item, FieldDefinition definition)
        {
            m_Item = item;
            m_Definition = definition;
        }

        public string Name { get { return m_Definition.Name; } }

        public string ReferenceName { get { return m_Definition.ReferenceName; } }

        public FieldDefinition FieldDefinition { get { return m_Definition; } }

        public AllowedValuesCollection AllowedValues { get { return m_Definition.AllowedValues; } }

        /// <summary>The value as its field type holds it (string, int or DateTime), or null.</summary>
        public object Value
        {
            get { return m_Value; }
            set
            {
                m_BadType = false;
                m_Value = Convert(value, out m_BadType);
            }
        }

        /// <summary>
        /// Status reports only four problems: an empty required field, a value outside the allowed
        /// list, a value that does not convert to the field's type, or an unknown tree path. The
        /// library's FieldStatus also has states such as InvalidTooLong and InvalidNotEmpty, and
        /// the library checks a new State against the type's workflow; this stub does neither.
        /// </summary>
        public FieldStatus Status
        {
            get
            {
                string text = m_Value == null ? string.Empty : StoredText;
                if (m_BadType) return FieldStatus.InvalidType;
                if (text.Length == 0)
                    return m_Definition.Rules.Required ? FieldStatus.InvalidEmpty : FieldStatus.Valid;
                if (m_Definition.Rules.AllowedValues.Count > 0 && !AllowedValues.Contains(text))
                    return FieldStatus.InvalidListValue;
                if (m_Definition.FieldType == FieldType.TreePath && !PathExists(text))
                    return FieldStatus.InvalidPath;
                return FieldStatus.Valid;
            }
        }

        public bool IsValid { get { return Status == FieldStatus.Valid; } }

        #region Stand-in internals

        internal bool IsChanged { get { return !object.Equals(m_Value, m_Original); } }

        /// <summary>The value as the store writes it.</summary>
        internal string StoredText
        {
            get
            {
                if (m_Value == null) return null;
                if (m_Value is DateTime) return ((DateTime)m_Value).ToString("o", CultureInfo.InvariantCulture);
                return System.Convert.ToString(m_Value, CultureInfo.InvariantCulture);
            }
        }

        internal void Load(string storedText)
        {
            bool bad;
            m_Value = Convert(storedText, out bad);
            m_BadType = bad;
            m_Original = m_Value;
        }

        private object Convert(object value, out bool bad)
        {
            bad = false;
            if (value == null) return null;
            string text = value as string;
            if (text == null) return value;
            try
            {
                switch (m_Definition.FieldType)
                {
                    case FieldType.Integer:
                        return text.Length == 0 ? null : (object)int.Parse(text, CultureInfo.InvariantCulture);
                    case FieldType.DateTime:
                        return text.Length == 0 ? null : (object)WorkItem.ParseDate(text);
                    default:
                        return text;
                }
            }
            catch (FormatException)
            {
                bad = true;
                return text;
            }
            catch (OverflowException)
            {
                bad = true;
                return text;
            }
        }

        private bool PathExists(string path)
        {
            ProjectData project = m_Item.Project.Data;
            NodeData root = ReferenceName.IndexOf("Iteration", StringComparison.OrdinalIgnoreCase) >= 0 ? project.Iterations : project.Areas;
            return root.FindByPath(path) != null;
        }

        #endregion
    }

    public class FieldCollection : ReadOnlyList<Field>
    {
        internal FieldCollection(WorkItem item, RevisionData revision)
            : base(new List<Field>())
        {
            foreach (FieldDefinition d in item.Type.FieldDefinitions)
            {
                Field f = new Field(item, d);
                f.Load(revision == null ? d.Rules.Default : null);
                m_Items.Add(f);
            }
            if (revision != null) Load(revision);
        }

        /// <summary>The field of that name or reference name.</summary>
        public Field this[string name]
        {
            get
            {
                Field f = Find(name);
                // A name that matches no field throws ArgumentException in this stub. The library
                // throws FieldDefinitionNotExistException with this TF26027 message.
                if (f == null) throw new ArgumentException("TF26027: A field definition " + name + " in the work item type definition file does not exist.", "name");
                return f;
            }
        }

        public bool Contains(string name)
        {
            return Find(name) != null;
        }

        internal Field Find(string name)
        {
            return m_Items.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(f.ReferenceName, name, StringComparison.OrdinalIgnoreCase));
        }

        internal void Load(RevisionData revision)
        {
            foreach (Field f in m_Items)
                f.Load(revision.Get(f.ReferenceName));
        }
    }

    /// <summary>Thrown by Save when fields break the type's rules.</summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
