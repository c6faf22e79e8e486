// Stand-in for the Team Foundation Server itself (see README): the file server.xml of a server's
// store, holding its users, its team projects (with their state) and their area and iteration trees.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Microsoft.TeamFoundation.StandIn
{
    [XmlRoot("Server")]
    public class ServerData
    {
        internal const string FileName = "server.xml";

        /// <summary>Account name of the user the server authenticates (DOMAIN\name).</summary>
        [XmlAttribute] public string CurrentUser;
        /// <summary>Next id handed to a new area or iteration node.</summary>
        [XmlAttribute] public int NextNodeId = 1;

        [XmlArrayItem("User")] public List<UserData> Users = new List<UserData>();
        [XmlArrayItem("Project")] public List<ProjectData> Projects = new List<ProjectData>();

        internal ProjectData FindProject(string name)
        {
            return Projects.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal ProjectData FindProjectByUri(string uri)
        {
            return Projects.Find(p => string.Equals(p.Uri, uri, StringComparison.OrdinalIgnoreCase));
        }

        internal UserData FindUser(string accountName)
        {
            return Users.Find(u => string.Equals(u.AccountName, accountName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(u.Domain + "\\" + u.AccountName, accountName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Finds a node of any project by its URI.</summary>
        internal NodeData FindNode(string uri, out ProjectData project)
        {
            foreach (ProjectData p in Projects)
            {
                NodeData n = p.Areas.Find(uri) ?? p.Iterations.Find(uri);
                if (n != null) { project = p; return n; }
            }
            project = null;
            return null;
        }
    }

    public class UserData
    {
        [XmlAttribute] public string AccountName;
        [XmlAttribute] public string Domain;
        [XmlAttribute] public string DisplayName;
        [XmlAttribute] public string Sid;
        [XmlAttribute] public string DistinguishedName;
        [XmlAttribute] public string MailAddress;
    }

    public class ProjectData
    {
        [XmlAttribute] public string Name;
        /// <summary>vstfs:///Classification/TeamProject/{guid}</summary>
        [XmlAttribute] public string Uri;
        [XmlAttribute] public Microsoft.TeamFoundation.Server.ProjectState Status;
        /// <summary>Root of the area tree; its Name is the project name.</summary>
        public NodeData Areas = new NodeData();
        /// <summary>Root of the iteration tree; its Name is the project name.</summary>
        public NodeData Iterations = new NodeData();
    }

    /// <summary>A node of an area or iteration tree.</summary>
    public class NodeData
    {
        [XmlAttribute] public int Id;
        /// <summary>vstfs:///Classification/Node/{guid}</summary>
        [XmlAttribute] public string Uri;
        [XmlAttribute] public string Name;
        [XmlElement("Node")] public List<NodeData> Children = new List<NodeData>();

        internal NodeData Find(string uri)
        {
            if (string.Equals(Uri, uri, StringComparison.OrdinalIgnoreCase)) return this;
            foreach (NodeData c in Children)
            {
                NodeData n = c.Find(uri);
                if (n != null) return n;
            }
            return null;
        }

        /// <summary>Finds the node of a path such as "Proj\A\B" below this root (named "Proj").</summary>
        internal NodeData FindByPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string[] parts = path.Trim('\\').Split('\\');
            if (!string.Equals(parts[0], Name, StringComparison.OrdinalIgnoreCase)) return null;
            NodeData node = this;
            for (int i = 1; i < parts.Length && node != null; i++)
                node = node.Children.Find(c => string.Equals(c.Name, parts[i], StringComparison.OrdinalIgnoreCase));
            return node;
        }
    }
}
