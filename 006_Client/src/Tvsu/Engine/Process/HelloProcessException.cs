using System;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Thrown when the HelloProcess can not find the system's values that the search needs
	/// </summary>
	public class HelloProcessException: Exception
	{
		/// <summary>
		/// Parameterless form; the message falls back to the base Exception default text.
		/// </summary>
		public HelloProcessException(){}

		public HelloProcessException(string msg): base(msg){}

		public HelloProcessException(string msg, Exception inner): base(msg, inner){}
	}
}
