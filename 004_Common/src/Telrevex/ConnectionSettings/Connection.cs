namespace Telrevex.ConnectionSettings
{
	/// <summary>
	/// Connection Settings bean.
	/// </summary>
	public class Connection
	{
		// connection type
		private CONNECTION_TYPE connectionType;
		/// <summary>
		/// The proxy or socks ip address
		/// </summary>
		private string hostIP;
		/// <summary>
		/// The proxy or socks port
		/// </summary>
		private int hostPort;

		/// <summary>
		/// Empty constructor
		/// </summary>
		public Connection()
		{
		}

		// properties
		public CONNECTION_TYPE ConnectionType
		{
			get{return connectionType;}
			set{connectionType = value;}
		}
		/// <summary>
		/// Null until assigned, because the empty constructor sets no fields.
		/// </summary>
		public string HostIP
		{
			get{return hostIP;}
			set{hostIP = value;} 
		}
		/// <summary>
		/// Stored as given with no range check; it stays 0 until assigned.
		/// </summary>
		public int HostPort
		{
			get{return hostPort;}
			set{hostPort = value;}
		}
	}
}
