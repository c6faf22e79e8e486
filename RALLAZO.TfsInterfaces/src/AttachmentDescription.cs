namespace RALLAZO.TfsInterfaces
{
    public class AttachmentDescription
    {
        private string m_Path, m_Comment;

        /// <summary>
        /// A file to attach to a work item, with the comment the attachment gets.
        /// </summary>
        public AttachmentDescription(string path, string comment)
        {
            m_Path = path;
            m_Comment = comment;
        }

        public string Path
        {
            get { return m_Path; }
            set { m_Path = value; }
        }

        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }
    }
}
