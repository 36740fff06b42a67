/*
 * Exception type with the three standard constructors, carrying a message and an optional inner
 * exception.
 */
using System;

namespace Tvsu.Environment
{


	public class EnvManShutDownException : Exception {
		
		public EnvManShutDownException() : base(){}
		public EnvManShutDownException(string message) : base(message){}
		public EnvManShutDownException(string message, Exception cause)
			: base(message, cause){}
	}

}
