using System;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// This exception is thrown only if the system has a proper URL and 
	/// a repository share but there is no responding server
	/// </summary>
	public class HelpCenterInvalidServerException: Exception
	{
		/// <summary>
		/// Creates a new instance of the HelpCenterInvalidServerException class. 
		/// </summary>
		public HelpCenterInvalidServerException(){}

		/// <summary>
		/// Creates a new instance of the HelpCenterInvalidServerException class with a specified error message.
		/// </summary>
		/// <param name="msg">The error message to be contained in the exception object.</param>
		public HelpCenterInvalidServerException(string msg): base(msg){}

		/// <summary>
		/// Construct a new HelpCenterInvalidServerException passing it a string that describes the error and
		/// an inner exception.
		/// </summary>
		/// <param name="msg">The error message that explains the reason for the exception.</param>
		/// <param name="inner">The exception that is the cause of the current exception.</param>
		public HelpCenterInvalidServerException(string msg, Exception inner): base(msg, inner){}
	}
}
