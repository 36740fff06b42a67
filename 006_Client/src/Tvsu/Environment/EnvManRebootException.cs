/*
 * An exception with only a message and an optional cause; EnvironmentManager's constructor throws
 * it after restoring the user settings.
 */
using System;

namespace Tvsu.Environment
{


	public class EnvManRebootException : Exception {
		
		public EnvManRebootException() : base(){}
		public EnvManRebootException(string message) : base(message){}
		public EnvManRebootException(string message, Exception cause)
			: base(message, cause){}
	}

}
