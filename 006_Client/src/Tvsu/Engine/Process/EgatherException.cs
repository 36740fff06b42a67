using System;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Thrown when the inventory of the system (eGather) can not be run or read
	/// </summary>
	public class EgatherException: Exception
	{
		public EgatherException(){}

		public EgatherException(string msg): base(msg){}

		public EgatherException(string msg, Exception inner): base(msg, inner){}
	}
}
