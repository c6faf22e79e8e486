// Stand-in for Microsoft.TeamFoundation.WorkItemTracking.Client.Link, Hyperlink, RelatedLink,
// ExternalLink, LinkCollection, RegisteredLinkType(Collection), Attachment and
// AttachmentCollection (see README): the links and attached files of a work item. A saved
// attachment is a copy in the store's attachments folder, downloadable through its file:// URI.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public abstract class Link
    {
        private string m_Comment;

        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }

        public abstract RegisteredLinkType ArtifactLinkType { get; }

        #region Stand-in internals

        /// <summary>Revision that added the link; 0 while it is not saved.</summary>
        internal int Rev;

        internal abstract LinkData ToData(int rev);

        internal static Link FromData(LinkData d)
        {
            Link link;
            switch (d.Kind)
            {
                case "Hyperlink":
                    link = new Hyperlink(d.Target);
                    break;
                case "Related":
                    link = new RelatedLink(int.Parse(d.Target, CultureInfo.InvariantCulture));
                    break;
                default:
                    link = new ExternalLink(new RegisteredLinkType(d.LinkType), d.Target);
                    break;
            }
            link.Comment = d.Comment;
            link.Rev = d.Rev;
            return link;
        }

        #endregion
    }

    public class Hyperlink : Link
    {
        private readonly string m_Location;

        public Hyperlink(string location)
        {
            if (string.IsNullOrEmpty(location)) throw new ArgumentException("A hyperlink needs a location.", "location");
            m_Location = location;
        }

        public string Location { get { return m_Location; } }

        public override RegisteredLinkType ArtifactLinkType { get { return new RegisteredLinkType("Workitem Hyperlink"); } }

        internal override LinkData ToData(int rev)
        {
            return new LinkData { Kind = "Hyperlink", LinkType = ArtifactLinkType.Name, Target = m_Location, Comment = Comment, Rev = rev };
        }
    }

    /// <summary>
    /// Unlike the library's RelatedLink, this one does not expose the linked work item's id,
    /// because it has no RelatedWorkItemId property.
    /// </summary>
    public class RelatedLink : Link
    {
        private readonly int m_Id;

        public RelatedLink(int relatedWorkItemId)
        {
            m_Id = relatedWorkItemId;
        }

        public override RegisteredLinkType ArtifactLinkType { get { return new RegisteredLinkType("Related Workitem"); } }

        internal override LinkData ToData(int rev)
        {
            return new LinkData { Kind = "Related", LinkType = ArtifactLinkType.Name, Target = m_Id.ToString(CultureInfo.InvariantCulture), Comment = Comment, Rev = rev };
        }
    }

    public class ExternalLink : Link
    {
        private readonly RegisteredLinkType m_Type;
        private readonly string m_Uri;

        public ExternalLink(RegisteredLinkType linkType, string artifactUri)
        {
            if (linkType == null) throw new ArgumentNullException("linkType");
            m_Type = linkType;
            m_Uri = artifactUri;
        }

        public string LinkedArtifactUri { get { return m_Uri; } }

        public override RegisteredLinkType ArtifactLinkType { get { return m_Type; } }

        internal override LinkData ToData(int rev)
        {
            return new LinkData { Kind = "External", LinkType = m_Type.Name, Target = m_Uri, Comment = Comment, Rev = rev };
        }
    }

    /// <summary>
    /// Only Add is offered here; the library's LinkCollection can also remove a link.
    /// </summary>
    public class LinkCollection : ReadOnlyList<Link>
    {
        internal LinkCollection(List<Link> items) : base(items) { }

        /// <summary>Adds a link that the next save stores; returns its index.</summary>
        public int Add(Link link)
        {
            if (link == null) throw new ArgumentNullException("link");
            m_Items.Add(link);
            return m_Items.Count - 1;
        }

        internal void Reset(List<Link> links)
        {
            m_Items.Clear();
            m_Items.AddRange(links);
        }
    }

    public class RegisteredLinkType
    {
        private readonly string m_Name;

        internal RegisteredLinkType(string name)
        {
            m_Name = name;
        }

        public string Name { get { return m_Name; } }
    }

    public class RegisteredLinkTypeCollection : ReadOnlyList<RegisteredLinkType>
    {
        internal RegisteredLinkTypeCollection(List<RegisteredLinkType> items) : base(items) { }

        /// <summary>The link type the server registered under that name.</summary>
        public RegisteredLinkType this[string linkTypeName]
        {
            get
            {
                RegisteredLinkType t = m_Items.Find(x => string.Equals(x.Name, linkTypeName, StringComparison.OrdinalIgnoreCase));
                if (t == null) throw new ArgumentException("The server has no link type of that name: " + linkTypeName, "linkTypeName");
                return t;
            }
        }
    }

    public class Attachment
    {
        private readonly string m_Path;
        private readonly string m_Name;
        private readonly string m_Comment;

        /// <summary>A file to attach; the next save copies it into the store.</summary>
        public Attachment(string path, string comment)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("An attachment needs a file.", "path");
            m_Path = path;
            m_Name = path.Substring(Math.Max(path.LastIndexOf('\\'), path.LastIndexOf('/')) + 1);
            m_Comment = comment;
        }

        internal Attachment(AttachmentData data, string storedPath)
        {
            m_Path = storedPath;
            m_Name = data.Name;
            m_Comment = data.Comment;
            Rev = data.Rev;
        }

        public string Name { get { return m_Name; } }

        public string Comment { get { return m_Comment; } }

        /// <summary>Where the file can be downloaded: the stored copy once saved.</summary>
        public Uri Uri { get { return new Uri(Path.GetFullPath(m_Path)); } }

        #region Stand-in internals

        /// <summary>Revision that added the attachment; 0 while it is not saved.</summary>
        internal int Rev;

        internal AttachmentData CopyInto(ServerStore store, int id, int rev)
        {
            string relative = WorkItemTrackingData.AttachmentsFolder + "/" + id.ToString(CultureInfo.InvariantCulture)
                + "/" + Guid.NewGuid().ToString("N") + "/" + m_Name;
            string target = Path.Combine(store.Folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(m_Path, target);
            return new AttachmentData { Name = m_Name, Comment = m_Comment, File = relative, Length = new FileInfo(target).Length, Rev = rev };
        }

        #endregion
    }

    /// <summary>
    /// Only Add is offered here; the library's AttachmentCollection can also remove an attachment.
    /// </summary>
    public class AttachmentCollection : ReadOnlyList<Attachment>
    {
        internal AttachmentCollection(List<Attachment> items) : base(items) { }

        /// <summary>Adds a file that the next save copies into the store; returns its index.</summary>
        public int Add(Attachment attachment)
        {
            if (attachment == null) throw new ArgumentNullException("attachment");
            m_Items.Add(attachment);
            return m_Items.Count - 1;
        }

        internal void Reset(List<Attachment> attachments)
        {
            m_Items.Clear();
            m_Items.AddRange(attachments);
        }
    }
}
