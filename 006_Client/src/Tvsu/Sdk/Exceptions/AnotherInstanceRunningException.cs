using System;

namespace Tvsu.Sdk.Exceptions
{
	/// <summary>
	/// Thrown when another instance of the application is running
	/// </summary>
	public class AnotherInstanceRunningException: Exception
	{
		/// <summary>
		/// The usual three constructors, so callers can add a message and an inner exception.
		/// </summary>
		public AnotherInstanceRunningException(){}

		public AnotherInstanceRunningException(string msg): base(msg){}

		public AnotherInstanceRunningException(string msg, Exception inner): base(msg, inner){}
	}
}
