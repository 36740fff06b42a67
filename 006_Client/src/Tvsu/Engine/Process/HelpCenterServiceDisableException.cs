using System;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Thrown when the settings do not allow this system to contact the help center
	/// </summary>
	public class HelpCenterServiceDisableException: Exception
	{
		/// <summary>
		/// Standard constructor set, so the exception can be thrown with no message, a message, or
		/// a wrapped cause.
		/// </summary>
		public HelpCenterServiceDisableException(){}

		public HelpCenterServiceDisableException(string msg): base(msg){}

		public HelpCenterServiceDisableException(string msg, Exception inner): base(msg, inner){}
	}
}
