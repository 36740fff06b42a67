/*
 * Exception that can also carry a URL through its settable Url property; none of the constructors
 * set Url.
 */
using System;

namespace Telrevex.Helpcenter.Quest
{
	public class MovedPermanentlyException : Exception
	{
		private string url;

		public MovedPermanentlyException()
		{
		}

		public MovedPermanentlyException(string message)
			: base(message)
		{
		}

		public MovedPermanentlyException(string message, Exception cause)
			: base(message, cause)
		{
		}

		public string Url
		{
			set { url = value; } 
			get { return url; }
		}

	}
}
