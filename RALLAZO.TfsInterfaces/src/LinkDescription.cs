/*
 * Holds one link attached to a work item, in one of two forms: a URL and comment whose kind is
 * parsed from a link type name, or a related item's numeric id and comment. Every field can still
 * be changed through its property after construction.
 */
namespace RALLAZO.TfsInterfaces
{
    public class LinkDescription
    {
        private string m_URL,m_Comment;
        private ArtifactType m_LinkType;
        private int m_Id;

        /// <summary>
        /// In this URL form, Id stays at 0.
        /// </summary>
        public LinkDescription(string url, string comment, string linkType)
        {
            m_URL = url;
            m_Comment = comment;
            m_LinkType = parseLinkType(linkType);
        }

        /// <summary>
        /// Matches the whole name exactly and with case; only "Workitem Hyperlink" gives Hyperlink,
        /// and any other string, including null, falls through to External.
        /// </summary>
        private ArtifactType parseLinkType(string linkType)
        {
                //see http://msdn.microsoft.com/en-us/library/ms182079.aspx
 	        switch(linkType)
            {
                case "Workitem Hyperlink":
                    return ArtifactType.Hyperlink;
                default:
                    return ArtifactType.External;
            }
        }

        /// <summary>
        /// In this related-item form, URL stays null and the kind is always RelatedItem.
        /// </summary>
        public LinkDescription(int id, string comment){
            m_Id = id;
            m_Comment = comment;
            m_LinkType = ArtifactType.RelatedItem;
        }

        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public string URL
        {
            get { return m_URL; }
            set { m_URL = value; }
        }

        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }

        public ArtifactType LinkType
        {
            get { return m_LinkType; }
            set { m_LinkType = value; }
        }
    }
}
