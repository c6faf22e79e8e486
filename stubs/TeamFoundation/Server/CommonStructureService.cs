// Stand-in for Microsoft.TeamFoundation.Server.ICommonStructureService, ProjectInfo, ProjectState
// and NodeInfo (see README): the team projects and the area and iteration trees of server.xml.
// Work items (workitems.xml) name their area and iteration by path, so renaming, moving and
// deleting a node (reclassifying) changes the paths of its items.
// Paths have the form \Project\Area\Node or \Project\Iteration\Node (the leading \ optional);
// a server-side failure is raised as a SoapException, as the web service's client would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.Server
{
    /// <summary>
    /// This stub's interface has only these ten members; the real service has more, such as
    /// GetProjectFromName and ListProjects.
    /// </summary>
    public interface ICommonStructureService
    {
        ProjectInfo[] ListAllProjects();
        ProjectInfo GetProject(string projectUri);
        NodeInfo GetNode(string nodeUri);
        NodeInfo GetNodeFromPath(string nodePath);
        XmlElement GetNodesXml(string[] nodeUris, bool childNodes);
        string CreateNode(string nodeName, string parentNodeUri);
        void RenameNode(string nodeUri, string newNodeName);
        void ReorderNode(string nodeUri, int moveBy);
        void MoveBranch(string nodeUri, string newParentNodeUri);
        void DeleteBranches(string[] nodeUris, string reclassifyUri);
    }

    public enum ProjectState
    {
        WellFormed,
        Deleting
    }

    public class ProjectInfo
    {
        private readonly string m_Name;
        private readonly string m_Uri;
        private readonly ProjectState m_Status;

        internal ProjectInfo(ProjectData data)
        {
            m_Name = data.Name;
            m_Uri = data.Uri;
            m_Status = data.Status;
        }

        public string Name { get { return m_Name; } }

        public string Uri { get { return m_Uri; } }

        public ProjectState Status { get { return m_Status; } }
    }

    /// <summary>
    /// This stub's NodeInfo has only Uri and ParentUri; the real class also gives the node's Name,
    /// Path, ProjectUri and StructureType.
    /// </summary>
    public class NodeInfo
    {
        private readonly string m_Uri;
        private readonly string m_ParentUri;

        internal NodeInfo(string uri, string parentUri)
        {
            m_Uri = uri;
            m_ParentUri = parentUri;
        }

        public string Uri { get { return m_Uri; } }

        /// <summary>Null for the root of an area or iteration tree.</summary>
        public string ParentUri { get { return m_ParentUri; } }
    }

    /// <summary>Server-side failures of the stand-in's services.</summary>
    internal static class Fault
    {
        public static SoapException Of(string format, params object[] args)
        {
            return new SoapException(string.Format(CultureInfo.InvariantCulture, format, args), SoapException.ServerFaultCode);
        }
    }

    internal class CommonStructureService : ICommonStructureService
    {
        private const string NodeUriPrefix = "vstfs:///Classification/Node/";
        private readonly TeamFoundationServer m_Server;

        public CommonStructureService(TeamFoundationServer server)
        {
            m_Server = server;
        }

        /// <summary>A node found in a tree: its project, tree and the chain from the tree's root.</summary>
        private sealed class Location
        {
            public ProjectData Project;
            public bool IsArea;
            public List<NodeData> Chain = new List<NodeData>();

            public NodeData Node { get { return Chain[Chain.Count - 1]; } }

            public NodeData Parent { get { return Chain.Count > 1 ? Chain[Chain.Count - 2] : null; } }

            public string PathOf(int depth)
            {
                string path = @"\" + Project.Name + (IsArea ? @"\Area" : @"\Iteration");
                for (int i = 1; i <= depth; i++) path += @"\" + Chain[i].Name;
                return path;
            }

            /// <summary>Path as work items name it: Project\Node.</summary>
            public string ItemPath()
            {
                return string.Join(@"\", Chain.ConvertAll(n => n.Name).ToArray());
            }

            public NodeInfo Info()
            {
                return new NodeInfo(Node.Uri, Parent == null ? null : Parent.Uri);
            }
        }

        public ProjectInfo[] ListAllProjects()
        {
            return m_Server.Store.LoadServer().Projects.ConvertAll(p => new ProjectInfo(p)).ToArray();
        }

        public ProjectInfo GetProject(string projectUri)
        {
            ProjectData project = m_Server.Store.LoadServer().FindProjectByUri(projectUri);
            if (project == null) throw Fault.Of("TF200001: The team project does not exist: {0}", projectUri);
            return new ProjectInfo(project);
        }

        public NodeInfo GetNode(string nodeUri)
        {
            return Locate(m_Server.Store.LoadServer(), nodeUri).Info();
        }

        public NodeInfo GetNodeFromPath(string nodePath)
        {
            ServerData data = m_Server.Store.LoadServer();
            string[] parts = (nodePath ?? string.Empty).Trim('\\').Split('\\');
            ProjectData project = data.FindProject(parts[0]);
            bool isArea = parts.Length > 1 && string.Equals(parts[1], "Area", StringComparison.OrdinalIgnoreCase);
            if (project != null && (isArea || parts.Length > 1 && string.Equals(parts[1], "Iteration", StringComparison.OrdinalIgnoreCase)))
            {
                NodeData root = isArea ? project.Areas : project.Iterations;
                List<string> names = new List<string>(parts);
                names.RemoveAt(1);
                names[0] = root.Name;
                NodeData node = root.FindByPath(string.Join(@"\", names.ToArray()));
                if (node != null) return Locate(data, node.Uri).Info();
            }
            throw Fault.Of("TF200014: The following node does not exist: {0}", nodePath);
        }

        public XmlElement GetNodesXml(string[] nodeUris, bool childNodes)
        {
            ServerData data = m_Server.Store.LoadServer();
            XmlDocument doc = new XmlDocument();
            XmlElement nodes = doc.CreateElement("Nodes");
            doc.AppendChild(nodes);
            foreach (string uri in nodeUris)
            {
                Location at = Locate(data, uri);
                nodes.AppendChild(NodeElement(doc, at, at.Chain.Count - 1, at.Parent == null ? null : at.Parent.Uri, childNodes));
            }
            return nodes;
        }

        public string CreateNode(string nodeName, string parentNodeUri)
        {
            string uri = NodeUriPrefix + Guid.NewGuid().ToString();
            m_Server.Store.UpdateServer(data =>
            {
                NodeData parent = Locate(data, parentNodeUri).Node;
                CheckName(parent, nodeName, null);
                parent.Children.Add(new NodeData { Id = data.NextNodeId++, Uri = uri, Name = nodeName });
            });
            return uri;
        }

        public void RenameNode(string nodeUri, string newNodeName)
        {
            Location at = null;
            string oldPath = null;
            m_Server.Store.UpdateServer(data =>
            {
                at = LocateBelowRoot(data, nodeUri);
                oldPath = at.ItemPath();
                CheckName(at.Parent, newNodeName, at.Node);
                at.Node.Name = newNodeName;
            });
            Repath(at.IsArea, oldPath, at.ItemPath());
        }

        /// <summary>Moves the node moveBy places among its siblings (negative: earlier).</summary>
        public void ReorderNode(string nodeUri, int moveBy)
        {
            m_Server.Store.UpdateServer(data =>
            {
                Location at = LocateBelowRoot(data, nodeUri);
                List<NodeData> siblings = at.Parent.Children;
                int index = siblings.IndexOf(at.Node) + moveBy;
                if (index < 0 || index >= siblings.Count)
                    throw Fault.Of("TF200017: The node cannot be moved {0} places: {1}", moveBy, at.PathOf(at.Chain.Count - 1));
                siblings.Remove(at.Node);
                siblings.Insert(index, at.Node);
            });
        }

        public void MoveBranch(string nodeUri, string newParentNodeUri)
        {
            Location at = null, to = null;
            m_Server.Store.UpdateServer(data =>
            {
                at = LocateBelowRoot(data, nodeUri);
                to = Locate(data, newParentNodeUri);
                if (to.Project != at.Project || to.IsArea != at.IsArea || to.Chain.Contains(at.Node))
                    throw Fault.Of("TF200018: The node cannot be moved below {0}: {1}", to.PathOf(to.Chain.Count - 1), at.PathOf(at.Chain.Count - 1));
                CheckName(to.Node, at.Node.Name, at.Node);
                at.Parent.Children.Remove(at.Node);
                to.Node.Children.Add(at.Node);
            });
            Repath(at.IsArea, at.ItemPath(), to.ItemPath() + @"\" + at.Node.Name);
        }

        /// <summary>Deletes the branches; the reclassify node must be of the same tree and outside them.</summary>
        public void DeleteBranches(string[] nodeUris, string reclassifyUri)
        {
            List<string> deleted = new List<string>();
            List<Location> branches = new List<Location>();
            Location to = null;
            m_Server.Store.UpdateServer(data =>
            {
                to = Locate(data, reclassifyUri);
                foreach (string uri in nodeUris)
                {
                    Location at = LocateBelowRoot(data, uri);
                    if (to.Project != at.Project || to.IsArea != at.IsArea || to.Chain.Contains(at.Node))
                        throw Fault.Of("TF200019: Work items of {0} cannot be moved to {1}.", at.PathOf(at.Chain.Count - 1), to.PathOf(to.Chain.Count - 1));
                    at.Parent.Children.Remove(at.Node);
                    CollectUris(at.Node, deleted);
                    branches.Add(at);
                }
            });
            foreach (Location at in branches) Repath(at.IsArea, at.ItemPath(), to.ItemPath());
            // The access control entries of the deleted nodes go with them.
            m_Server.Store.Update<SecurityData>(SecurityData.FileName,
                security => security.Aces.RemoveAll(a => deleted.Contains(a.Object)));
        }

        #region Stand-in internals

        /// <summary>Gives the work items at or below oldPath the same place below newPath, in every revision.</summary>
        private void Repath(bool isArea, string oldPath, string newPath)
        {
            string field = isArea ? "System.AreaPath" : "System.IterationPath";
            m_Server.Store.Update<WorkItemTrackingData>(WorkItemTrackingData.FileName, data =>
            {
                foreach (WorkItemRecord item in data.WorkItems)
                    foreach (RevisionData revision in item.Revisions)
                        foreach (FieldValueData value in revision.Values)
                            if (string.Equals(value.Ref, field, StringComparison.OrdinalIgnoreCase) && value.Value != null
                                && (string.Equals(value.Value, oldPath, StringComparison.OrdinalIgnoreCase)
                                || value.Value.StartsWith(oldPath + @"\", StringComparison.OrdinalIgnoreCase)))
                                value.Value = newPath + value.Value.Substring(oldPath.Length);
            });
        }

        private static void CollectUris(NodeData node, List<string> uris)
        {
            uris.Add(node.Uri);
            foreach (NodeData child in node.Children) CollectUris(child, uris);
        }

        /// <summary>Finds a node of any project's tree by its URI; throws when there is none.</summary>
        private static Location Locate(ServerData data, string nodeUri)
        {
            Location at = new Location();
            foreach (ProjectData project in data.Projects)
            {
                at.Project = project;
                at.IsArea = true;
                if (Chain(project.Areas, nodeUri, at.Chain)) return at;
                at.IsArea = false;
                if (Chain(project.Iterations, nodeUri, at.Chain)) return at;
            }
            throw Fault.Of("TF200013: The node does not exist: {0}", nodeUri);
        }

        /// <summary>Finds a node that is not the root of its tree.</summary>
        private static Location LocateBelowRoot(ServerData data, string nodeUri)
        {
            Location at = Locate(data, nodeUri);
            if (at.Parent == null) throw Fault.Of("TF200015: The root of a tree cannot be changed: {0}", at.PathOf(0));
            return at;
        }

        private static bool Chain(NodeData node, string uri, List<NodeData> chain)
        {
            chain.Add(node);
            if (string.Equals(node.Uri, uri, StringComparison.OrdinalIgnoreCase)) return true;
            foreach (NodeData child in node.Children)
                if (Chain(child, uri, chain)) return true;
            chain.RemoveAt(chain.Count - 1);
            return false;
        }

        /// <summary>A node name is not empty, holds no \ or /, and no other child of the parent has it.</summary>
        private static void CheckName(NodeData parent, string name, NodeData self)
        {
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0 || name.IndexOfAny(new char[] { '\\', '/' }) >= 0)
                throw Fault.Of("TF200020: The node name is not valid: '{0}'", name);
            if (parent.Children.Exists(c => c != self && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw Fault.Of("TF200021: A node named '{0}' already exists there.", name);
        }

        private static XmlElement NodeElement(XmlDocument doc, Location at, int depth, string parentUri, bool childNodes)
        {
            NodeData node = at.Chain[depth];
            XmlElement e = doc.CreateElement("Node");
            e.SetAttribute("NodeID", node.Uri);
            e.SetAttribute("Name", node.Name);
            e.SetAttribute("ParentID", parentUri ?? string.Empty);
            e.SetAttribute("Path", at.PathOf(depth));
            e.SetAttribute("ProjectID", at.Project.Uri);
            e.SetAttribute("StructureType", at.IsArea ? "ProjectModelHierarchy" : "ProjectLifecycle");
            if (childNodes && node.Children.Count > 0)
            {
                XmlElement children = doc.CreateElement("Children");
                e.AppendChild(children);
                foreach (NodeData child in node.Children)
                {
                    at.Chain.RemoveRange(depth + 1, at.Chain.Count - depth - 1);
                    at.Chain.Add(child);
                    children.AppendChild(NodeElement(doc, at, depth + 1, node.Uri, true));
                }
            }
            return e;
        }

        #endregion
    }
}
