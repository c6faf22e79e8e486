using System;
using System.Runtime.Serialization;

namespace RALLAZO.TfsInfrastructures
{
	#region Exception/Error handling...............

	/// <summary>
	/// The protected constructor with SerializationInfo is what lets the Serializable exception be
	/// rebuilt when deserialized.
	/// </summary>
	[Serializable]
	public class SharePointHelperException : Exception
	{
		public SharePointHelperException() { }

		public SharePointHelperException(string message) : base(message) { }

		public SharePointHelperException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		protected SharePointHelperException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}

	/// <summary>
	/// Thrown when a tool id has zero or several registration entries, or when its entry has no
	/// service interface with the requested name.
	/// </summary>
	[Serializable]
	public class RegistrationHelperException : Exception
	{
		public RegistrationHelperException() { }

		public RegistrationHelperException(string message) : base(message) { }

		public RegistrationHelperException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		protected RegistrationHelperException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}

	/// <summary>
	/// Thrown by the local-path and name-and-owner constructors when no local workspace matches
	/// what was given.
	/// </summary>
	[Serializable]
	public class SourceControlHelperException : Exception
	{
		public SourceControlHelperException() { }

		public SourceControlHelperException(string message) : base(message) { }

		public SourceControlHelperException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		protected SourceControlHelperException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}

	#endregion Exception handling..................
}
