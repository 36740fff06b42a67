using System;

namespace Tvsu.Sdk.Exceptions
{
	/// <summary>
	/// Thrown when a search finds no update to show
	/// </summary>
	public class NoResultsFoundException: Exception
	{
		/// <summary>
		/// The usual three constructors, for a message and an inner exception.
		/// </summary>
		public NoResultsFoundException(){}

		public NoResultsFoundException(string msg): base(msg){}

		public NoResultsFoundException(string msg, Exception inner): base(msg, inner){}
	}
}
