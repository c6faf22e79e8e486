// Stand-in for Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType(Collection),
// FieldDefinition(Collection), FieldType and AllowedValuesCollection (see README): the work item
// types of a project as workitems.xml defines them, each field with its rules.
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// Builds a project's work item types from the stored type data. The first read of
    /// FieldDefinitions looks up each field reference of the type among the store's field
    /// definitions and caches the list, so a type that names an undefined field throws
    /// InvalidOperationException at that point.
    /// </summary>
    public class WorkItemType
    {
        private readonly Project m_Project;
        private readonly TypeData m_Data;
        private FieldDefinitionCollection m_Fields;

        internal WorkItemType(Project project, TypeData data)
        {
            m_Project = project;
            m_Data = data;
        }

        public string Name { get { return m_Data.Name; } }

        internal Project Project { get { return m_Project; } }

        public FieldDefinitionCollection FieldDefinitions
        {
            get
            {
                if (m_Fields == null)
                {
                    List<FieldDefinition> list = new List<FieldDefinition>();
                    foreach (TypeFieldData f in m_Data.Fields)
                    {
                        FieldData definition = m_Project.Store.FindFieldData(f.Ref);
                        if (definition == null)
                            throw new InvalidOperationException("Work item type " + Name + " names an undefined field: " + f.Ref);
                        list.Add(new FieldDefinition(definition, f));
                    }
                    m_Fields = new FieldDefinitionCollection(list);
                }
                return m_Fields;
            }
        }

        public WorkItem NewWorkItem()
        {
            return new WorkItem(this);
        }
    }

    public class WorkItemTypeCollection : ReadOnlyList<WorkItemType>
    {
        internal WorkItemTypeCollection(List<WorkItemType> items) : base(items) { }

        public WorkItemType this[string typeName]
        {
            get
            {
                WorkItemType t = Find(typeName);
                if (t == null) throw new ArgumentException("No work item type of that name: " + typeName, "typeName");
                return t;
            }
        }

        public bool Contains(string typeName)
        {
            return Find(typeName) != null;
        }

        internal WorkItemType Find(string name)
        {
            return m_Items.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public enum FieldType
    {
        String,
        Integer,
        DateTime,
        PlainText,
        Html,
        TreePath,
        History
    }

    public class FieldDefinition
    {
        private readonly FieldData m_Data;
        private readonly TypeFieldData m_Rules;

        internal FieldDefinition(FieldData data, TypeFieldData rules)
        {
            m_Data = data;
            m_Rules = rules;
        }

        public string Name { get { return m_Data.Name; } }

        public string ReferenceName { get { return m_Data.ReferenceName; } }

        public FieldType FieldType
        {
            get { return (FieldType)Enum.Parse(typeof(FieldType), m_Data.Type, true); }
        }

        internal AllowedValuesCollection AllowedValues
        {
            get { return new AllowedValuesCollection(new List<string>(m_Rules.AllowedValues)); }
        }

        internal TypeFieldData Rules { get { return m_Rules; } }
    }

    public class FieldDefinitionCollection : ReadOnlyList<FieldDefinition>
    {
        internal FieldDefinitionCollection(List<FieldDefinition> items) : base(items) { }
    }

    public class AllowedValuesCollection : ReadOnlyList<string>
    {
        internal AllowedValuesCollection(List<string> items) : base(items) { }

        internal bool Contains(string value)
        {
            return m_Items.Exists(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
        }
    }
}
