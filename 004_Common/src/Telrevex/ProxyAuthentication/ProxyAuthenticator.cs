using System;

namespace Telrevex.ProxyAuthentication
{
	/// <summary>
	/// The credentials that the proxy accepted last, for the requests that are not made
	/// through a ConnectionSettingsBean.
	/// </summary>
	public class ProxyAuthenticator
	{
		private static string proxyUser = string.Empty;
		private static string proxyPassword = string.Empty;

		/// <summary>
		/// Static members only; no instance is ever created.
		/// </summary>
		private ProxyAuthenticator()
		{
		}

		public static string Proxy_user
		{
			get { return proxyUser; }
			// Null is stored as empty, so readers never get null.
			set { proxyUser = value == null ? string.Empty : value; }
		}

		public static string Proxy_password
		{
			get { return proxyPassword; }
			set { proxyPassword = value == null ? string.Empty : value; }
		}
	}
}
