using System;
using Microsoft.TeamFoundation.Client;
using RALLAZO.Infrastructures;
using Microsoft.TeamFoundation.Server;
using System.Security.Principal;
using System.Runtime.Serialization;

namespace RALLAZO.TfsInfrastructures
{
	/// <summary>
	/// Exception thrown by the TFS utilities.
	/// </summary>
	[Serializable]
	public class TfsUtilitiesException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the TfsUtilitiesException class
		/// </summary>
		public TfsUtilitiesException() : base() { }
        
		/// <summary>
		/// Initializes a new instance of the TfsUtilitiesException class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error</param>
		public TfsUtilitiesException(string message) : base(message) { }
        
		/// <summary>
		/// Initializes a new instance of the TfsUtilitiesException class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		///<param name="message">The message that describes the error</param>
		///<param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified</param>
		public TfsUtilitiesException(string message, Exception innerException) : base (message, innerException) { }
        
		/// <summary>
		/// Initializes a new instance of the TfsUtilitiesException class with serialized data.
		/// </summary>
		///<param name="info">The object that holds the serialized object data.</param>
		///<param name="context">The contextual information about the source or destination.</param>
		protected TfsUtilitiesException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
