using System;
using System.Net;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.UNC_Authenticator;
using Telrevex.ProxyAuthentication;

namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// Finds the connection to a server from the system's proxy settings: direct when the
	/// URL bypasses the proxy (or through their SOCKS proxy, if they name one), else through
	/// the proxy. When the proxy asks for credentials,
	/// the given User/Password are tried, then, if ShowDialog allows it, the ones the user
	/// types in the login dialog, at most MaxFail times.
	/// </summary>
	public class ConnectionSettings : IConnectionSettings
	{
		private const string INTERNET_SETTINGS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
		/// <summary>
		/// Static, so one setting covers every ConnectionSettings instance in the process.
		/// </summary>
		private static bool showDialog = true;

		private ILogger logger = new NullLogger();
		private string dialogTitle;
		private string dialogHeading;
		private string dialogUser;
		private string dialogPassword;
		private string dialogSavePassword;
		private string dialogOk;
		private string dialogCancel;
		private int maxFail = 3;
		private string user;
		private string password;
		private string userAgent;

		public ConnectionSettings()
		{
		}

		/// <summary>
		/// Whether the login dialogs may be shown (false in the silent command-line mode).
		/// </summary>
		public static bool ShowDialog
		{
			get { return showDialog; }
			set { showDialog = value; }
		}

		public ConnectionSettingsBean GetConnectionForURL(string url)
		{
			Uri uri = new Uri(url);
			ConnectionSettingsBean bean = new ConnectionSettingsBean();
			IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
			// A missing system proxy counts as a bypass. SOCKS is only looked at on this branch,
			// so an HTTP proxy that applies to the URL takes precedence.
			if (systemProxy == null || systemProxy.IsBypassed(uri))
			{
				string socks = SocksProxy();
				if (socks != null)
				{
					logger.Log(Level.Info, "Connection to " + uri.Host + " through the SOCKS proxy " + socks);
					bean.ConnectionType = CONNECTION_TYPE.SOCK;
					// Splits at the last colon, e.g. "socks.local:1080" gives host "socks.local"
					// and port 1080. A value with no colon makes Substring throw, and a
					// non-numeric port makes int.Parse throw.
					bean.HostAddress = socks.Substring(0, socks.LastIndexOf(':'));
					bean.HostPort = int.Parse(socks.Substring(socks.LastIndexOf(':') + 1));
					return bean;
				}
				logger.Log(Level.Info, "Direct connection to " + uri.Host);
				bean.ConnectionType = CONNECTION_TYPE.DIRECT;
				return bean;
			}
			Uri proxy = systemProxy.GetProxy(uri);
			logger.Log(Level.Info, "Connection to " + uri.Host + " through the proxy " + proxy.Authority);
			bean.ConnectionType = CONNECTION_TYPE.PROXY;
			bean.HostAddress = proxy.Host;
			bean.HostPort = proxy.Port;
			bean.User = user;
			bean.Password = password;
			// Only a non-empty User turns authentication on; a Password alone does not.
			bean.NeedsAuthentication = user != null && user.Length > 0;

			// Each pass probes again with the current credentials and stops as soon as the proxy
			// no longer answers 407. attempt counts the dialogs shown: with MaxFail 3, attempts 0
			// to 2 show a dialog and attempt 3 throws. That makes four probes at most.
			for (int attempt = 0; ProxyAsksForCredentials(uri, bean); attempt++)
			{
				// With dialogs off, or MaxFail 0 or less, the first 407 throws, so the given
				// User/Password get exactly one try.
				if (!showDialog || attempt >= maxFail)
				{
					logger.Log(Level.Severe, "The proxy " + proxy.Authority + " refused the credentials");
					throw new ProxyAuthenticationException("The proxy " + proxy.Authority + " refused the credentials");
				}
				LoginInfo login = LoginDialog.GetLoginInfo(dialogTitle, dialogHeading, dialogUser, dialogPassword, dialogSavePassword, dialogOk, dialogCancel);
				if (login.UserCanceled)
				{
					logger.Log(Level.Warning, "The user canceled the authentication with the proxy " + proxy.Authority);
					throw new ProxyAuthenticationCanceledException("The user canceled the authentication with the proxy");
				}
				// Typed credentials always switch authentication on, even when the typed user name
				// is empty.
				bean.NeedsAuthentication = true;
				bean.User = login.UserName;
				bean.Password = login.Password;
				bean.StoreCredentials = login.SavePassword;
			}
			// ProxyAuthenticator is only written when credentials were in use; otherwise its
			// values are left untouched here.
			if (bean.NeedsAuthentication)
			{
				ProxyAuthenticator.Proxy_user = bean.User;
				ProxyAuthenticator.Proxy_password = bean.Password;
			}
			return bean;
		}

		/// <summary>
		/// The SOCKS proxy of the system's proxy settings: "socks=host:port" in ProxyServer, while ProxyEnable is 1.
		/// </summary>
		/// <returns>host:port, or null when there is none</returns>
		private static string SocksProxy()
		{
			// ProxyEnable must read exactly "1". Any other result means there is no SOCKS proxy.
			if (RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_CURRENT_USER, INTERNET_SETTINGS, "ProxyEnable") != "1")
			{
				return null;
			}
			string servers = RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_CURRENT_USER, INTERNET_SETTINGS, "ProxyServer");
			// A null ProxyServer becomes one empty entry that matches nothing. In a list such as
			// "http=h:80;socks=s:1080", the first "socks=" entry wins, matched case-insensitively.
			foreach (string server in (servers == null ? "" : servers).Split(';'))
			{
				if (server.Trim().StartsWith("socks=", StringComparison.OrdinalIgnoreCase))
				{
					return server.Trim().Substring("socks=".Length);
				}
			}
			return null;
		}

		/// <summary>
		/// Sends a HEAD request for the URL through the proxy of the bean.
		/// </summary>
		/// <returns>true if the proxy answered 407 (Proxy Authentication Required)</returns>
		private bool ProxyAsksForCredentials(Uri uri, ConnectionSettingsBean bean)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
			request.Method = "HEAD";
			request.Proxy = new WebProxy(bean.HostAddress, bean.HostPort);
			if (bean.NeedsAuthentication)
			{
				// A null password is sent as an empty one. NetworkCredential splits off any domain
				// in the user name.
				request.Proxy.Credentials = bean.NetworkCredential(bean.User, bean.Password == null ? "" : bean.Password);
			}
			if (userAgent != null)
			{
				request.UserAgent = userAgent;
			}
			try
			{
				request.GetResponse().Close();
			}
			catch (WebException e)
			{
				// Only an HTTP status can signal 407. Any other status, such as a 404 from the
				// target, counts as "no credentials asked".
				HttpWebResponse response = e.Response as HttpWebResponse;
				if (response != null)
				{
					response.Close();
					return response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired;
				}
				// With no HTTP response at all (DNS, timeout, refused), the check counts as passed
				// and the current credentials are kept.
				logger.Log(Level.Warning, "The proxy could not be checked: " + e.Message);
			}
			return false;
		}

		public ILogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}

		public string DialogTitle
		{
			set { dialogTitle = value; }
		}

		public string DialogHeading
		{
			set { dialogHeading = value; }
		}

		public string DialogUser
		{
			set { dialogUser = value; }
		}

		public string DialogPassword
		{
			set { dialogPassword = value; }
		}

		public string DialogSavePassword
		{
			set { dialogSavePassword = value; }
		}

		public string DialogOk
		{
			set { dialogOk = value; }
		}

		public string DialogCancel
		{
			set { dialogCancel = value; }
		}

		/// <summary>
		/// How many times the login dialog is shown at most. 3 by default.
		/// </summary>
		public int MaxFail
		{
			// Not validated; 0 or a negative value means the first 407 throws without a dialog.
			set { maxFail = value; }
		}

		/// <summary>
		/// The credentials tried first with a proxy.
		/// </summary>
		public string User
		{
			set { user = value; }
		}

		public string Password
		{
			set { password = value; }
		}

		public string UserAgent
		{
			set { userAgent = value; }
		}
	}
}
