using System;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Thrown when the MappingInterface file can not be read or does not map a value of this system
	/// </summary>
	public class MappingInterfaceException: Exception
	{
		/// <summary>
		/// Same three constructors as the other process exceptions, each passing its arguments on
		/// to Exception.
		/// </summary>
		public MappingInterfaceException(){}

		public MappingInterfaceException(string msg): base(msg){}

		public MappingInterfaceException(string msg, Exception inner): base(msg, inner){}
	}
}
