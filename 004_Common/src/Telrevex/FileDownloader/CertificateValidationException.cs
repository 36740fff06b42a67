using System;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Exception relative to a failure of certificate validation
	/// </summary>
	public class CertificateValidationException : Exception
	{
		/// <summary>
		/// Derives directly from Exception, so catching ApplicationException will not intercept
		/// certificate validation failures.
		/// </summary>
		public CertificateValidationException():base()
		{
		}

		public CertificateValidationException(String msg):base(msg)
		{
		}

		public CertificateValidationException(String msg, Exception inner):base(msg,inner)
		{
		}
	}
}
