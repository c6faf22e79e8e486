using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using System.Runtime.Serialization;

namespace RALLAZO.TfsInfrastructures
{
    /// <summary>
    /// Exception thrown by the work item helper.
    /// </summary>
    [Serializable]
    public sealed class WorkItemHelperException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public WorkItemHelperException() : base() { }

        /// <summary>
        /// Initializes a new instance of the WorkItemHelperException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        public WorkItemHelperException(String message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the WorkItemHelperException class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        ///<param name="message">The message that describes the error</param>
        ///<param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified</param>
        public WorkItemHelperException(String message, Exception innerException) : base (message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the WorkItemHelperException class with serialized data.
        /// </summary>
        ///<param name="info">The object that holds the serialized object data.</param>
        ///<param name="context">The contextual information about the source or destination.</param>
        private WorkItemHelperException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
