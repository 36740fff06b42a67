using System;

namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// This will be an end-user error when evaluating proxy autoscript
	/// </summary>
	public class AutoScriptEvaluationException : System.ApplicationException
	{
		public AutoScriptEvaluationException()
		{
		}
		public AutoScriptEvaluationException(string str):base(str)
		{
		}
		/// <summary>
		/// Keeps the underlying script failure available through InnerException while giving the
		/// user a readable message.
		/// </summary>
		public AutoScriptEvaluationException(string str, Exception exc):base(str, exc)
		{
		}
	}
}
