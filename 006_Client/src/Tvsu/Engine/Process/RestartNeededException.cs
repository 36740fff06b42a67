using System;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Thrown by the HelloProcess when the update definition file installed a new client: the application must restart
	/// </summary>
	public class RestartNeededException: Exception
	{
		/// <summary>
		/// The usual three exception constructors, so a message and an inner cause can be carried.
		/// </summary>
		public RestartNeededException(){}

		public RestartNeededException(string msg): base(msg){}

		public RestartNeededException(string msg, Exception inner): base(msg, inner){}
	}
}
