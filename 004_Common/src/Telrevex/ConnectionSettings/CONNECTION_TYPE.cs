namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// How a server is reached: directly, through a HTTP proxy or through a SOCKS proxy.
	/// </summary>
	public enum CONNECTION_TYPE
	{
		DIRECT,
		PROXY,
		/// <summary>
		/// SOCKS proxy; DirectFileDownloader throws ConnectException when given this type.
		/// </summary>
		SOCK
	}
}
