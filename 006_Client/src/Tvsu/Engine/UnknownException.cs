using System;

namespace Tvsu.Engine
{
	/// <summary>
	/// The two-argument constructor keeps the source exception as InnerException.
	/// </summary>
	public class UnknownException : Exception
	{
		public UnknownException()
		{}

		/// <param name="msg">The msg<c>String</c></param>
		public UnknownException(String msg) : base (msg)
		{}

		/// <param name="msg">Exception message from the source exception<c>String</c></param>
		/// <param name="inner">Source Exception<c>Exception</c></param>
		public UnknownException(String msg, Exception inner) : base (msg, inner)
		{}
	}
}
