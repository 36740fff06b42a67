using System;

namespace Tvsu.Gur
{
	/// <summary>
	/// Thrown when an update can not be prepared for the evaluation of its rules
	/// </summary>
	public class GurException: Exception
	{
		/// <summary>
		/// The three constructors mirror those of Exception, so a cause can be chained.
		/// </summary>
		public GurException(){}

		public GurException(string msg): base(msg){}

		public GurException(string msg, Exception inner): base(msg, inner){}
	}
}
