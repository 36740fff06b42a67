/*
 * Exception type whose three constructors each pass their arguments unchanged to Exception.
 */
using System;

namespace Telrevex.UNC_Authenticator
{
	public class NullReferenceApplicationIDException : Exception{
		public NullReferenceApplicationIDException():base(){
		}

		public NullReferenceApplicationIDException(String str):base(str){
		}

		public NullReferenceApplicationIDException(String str, Exception exc):base(str,exc){
		}
	}
}
