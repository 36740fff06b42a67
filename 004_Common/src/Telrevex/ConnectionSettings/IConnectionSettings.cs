namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// Gives the connection to use for a URL.
	/// </summary>
	public interface IConnectionSettings
	{
		/// <summary>
		/// ConnectionSettings throws ProxyAuthenticationException or
		/// ProxyAuthenticationCanceledException from here.
		/// </summary>
		ConnectionSettingsBean GetConnectionForURL(string url);
	}
}
