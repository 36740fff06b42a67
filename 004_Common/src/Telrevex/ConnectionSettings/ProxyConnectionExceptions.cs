using System;

namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// Holds exceptions class
	/// for end-user errors
	/// </summary>

	//a user error in proxy/port configuration.
	public class ProxyConnectionException : System.ApplicationException
	{
		public ProxyConnectionException()
		{
		}
		public ProxyConnectionException(string str):base(str)
		{
		}
		public ProxyConnectionException(string str, Exception exc):base(str, exc)
		{
		}
	}

	//	a user error in password/username
	public class ProxyAuthenticationException : System.ApplicationException
	{
		/// <summary>
		/// Thrown by ConnectionSettings when the proxy still answers 407 and no more dialogs may be
		/// shown.
		/// </summary>
		public ProxyAuthenticationException()
		{
		}
		public ProxyAuthenticationException(string str):base(str)
		{
		}
		public ProxyAuthenticationException(string str, Exception exc):base(str, exc)
		{
		}
	}
}

namespace Telrevex.ConnectionSettings
{
	//	the user canceled the proxy login dialog
	public class ProxyAuthenticationCanceledException : System.ApplicationException
	{
		/// <summary>
		/// Thrown by ConnectionSettings when the login dialog is canceled; StartDownload logs it
		/// and rethrows.
		/// </summary>
		public ProxyAuthenticationCanceledException()
		{
		}
		public ProxyAuthenticationCanceledException(string str):base(str)
		{
		}
	}
}
