using System;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Thrown when the package server of the help center is not an http or https address
	/// </summary>
	public class PackageContentServerProtocolException: Exception
	{
		/// <summary>
		/// Empty, message-only, and message-plus-inner constructors, with the latter two passing
		/// straight to Exception.
		/// </summary>
		public PackageContentServerProtocolException(){}

		public PackageContentServerProtocolException(string msg): base(msg){}

		public PackageContentServerProtocolException(string msg, Exception inner): base(msg, inner){}
	}
}
