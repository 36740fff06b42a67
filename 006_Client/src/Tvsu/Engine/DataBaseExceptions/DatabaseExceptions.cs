using System;

namespace Tvsu.Engine.DataBaseExceptions
{
	/// <summary>
	/// Derives straight from Exception, so only a handler naming this type or Exception catches it.
	/// </summary>
	public class UpdateNotFoundException : Exception
	{
		public UpdateNotFoundException ()
		{}

		/// <param name="msg">The msg<c>String</c></param>
		public UpdateNotFoundException (String msg) : base (msg)
		{}

		/// <param name="msg">Exception message from the source exception<c>String</c></param>
		/// <param name="inner">Source Exception<c>Exception</c></param>
		public UpdateNotFoundException (String msg, Exception inner) : base (msg, inner)
		{}
	}

	/// <summary>
	/// Unrelated to UpdateNotFoundException; neither derives from the other, so each needs its own
	/// catch clause.
	/// </summary>
	public class UpdateStatusNotSupportedException : Exception
	{
		public UpdateStatusNotSupportedException()
		{
		}

		/// <param name="msg">The msg<c>String</c></param>
		public UpdateStatusNotSupportedException(String msg) : base (msg)
		{}

		/// <param name="msg">Exception message from the source exception<c>String</c></param>
		/// <param name="inner">Source Exception<c>Exception</c></param>
		public UpdateStatusNotSupportedException(String msg, Exception inner)
			: base(msg, inner)
		{
		}
	}
}
