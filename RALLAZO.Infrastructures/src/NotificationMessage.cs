namespace RALLAZO.Infrastructures {
    /// <summary>
    /// Defines what kind of information the message describes.
    /// </summary>
    public enum Severity {
        /// <summary>
        /// surely an information message
        /// </summary>
        information = 4,

        /// <summary>
        /// an error message
        /// </summary>
        error = 1,

        /// <summary>
        /// a warning message
        /// </summary>
        warning = 2
    }

    /// <summary>
    /// message to be send using INotifyable 
    /// </summary>
    public class NotificationMessage {
        #region fields
        private Severity m_MessageSeverity;
        private string m_Sender;
        private string m_Message;
        #endregion //fields

        #region construction
        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="sev">Default value is information.</param>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="message">The message to be shown.</param>
        public NotificationMessage(Severity sev, string sender, string message) {
            m_MessageSeverity = sev;
            m_Sender = sender;
            m_Message = message;
        }
        #endregion //construction

        #region properties
        /// <summary>
        /// Gets or sets the MessageSeverity.
        /// </summary>
        public Severity MessageSeverity {
            get { return m_MessageSeverity; }
            set { m_MessageSeverity = value; }
        }

        /// <summary>
        /// Gets or sets the Sender.
        /// </summary>
        public string Sender {
            get { return m_Sender; }
            set { m_Sender = value; }
        }

        /// <summary>
        /// Gets or sets the Message.
        /// </summary>
        public string Message {
            get { return m_Message; }
            set { m_Message = value; }
        }
        #endregion //properties
    }
}
