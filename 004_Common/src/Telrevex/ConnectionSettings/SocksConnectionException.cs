using System;

namespace Telrevex.ConnectionSettings
{
	//<summary>
	//Exception relative to an error within the Socks Connection
	//</summary>
	
	public class SocksConnectionException : ApplicationException
	{
        /// <summary>
        /// Derives from ApplicationException, so handlers catching ApplicationException will
        /// receive it too.
        /// </summary>
        public SocksConnectionException() :base()
		{
		}

        public SocksConnectionException(String str) :base(str)
		{
		}

        public SocksConnectionException(String str, Exception exc) :base(str, exc)
		{
		}

	}
}
