using System;
using System.Runtime.Serialization;

namespace RALLAZO.Infrastructures {
    /// <summary>
    /// Exception thrown by the infrastructure helpers.
    /// </summary>
    [Serializable]
    public class InfrastructureException : Exception {
        /// <summary>
        /// Initializes a new instance of the InfrastructureException class.
        /// </summary>
        public InfrastructureException() : base() { }

        /// <summary>
        /// Initializes a new instance of the InfrastructureException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error</param>
        public InfrastructureException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the InfrastructureException class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        ///<param name="message">The message that describes the error</param>
        ///<param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified</param>
        public InfrastructureException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the InfrastructureException class with serialized data.
        /// </summary>
        ///<param name="info">The object that holds the serialized object data.</param>
        ///<param name="context">The contextual information about the source or destination.</param>
        protected InfrastructureException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
