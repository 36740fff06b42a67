using System;

using Telrevex.Util.Log;
using Telrevex.ConnectionSettings;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Summary description for FactoryFileDownloader.
    /// Factory of IFileDownloader implementations.
	/// </summary>
	public class FactoryFileDownloader
	{
		/// <summary>
		/// Gets a IFileDownloader implementation from a bean.
		/// </summary>
		/// <param name="bean">Connection settings to get the right IFileDownloader</param>
		/// <returns>an object that implements IFileDownloader</returns>
		public static IFileDownloader GetInstance(ConnectionSettingsBean bean)
		{
			try
			{
				switch(bean.ConnectionType)
				{
					case CONNECTION_TYPE.DIRECT :
						return new DirectFileDownloader();
					// Proxy connections get the same downloader as direct ones.
					case CONNECTION_TYPE.PROXY :
						return new DirectFileDownloader();
					case CONNECTION_TYPE.SOCK :
						return new SocksFileDownloader();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("An error ocurred while getting a IFileDownloader implementation: "+e.StackTrace+", "+e.Message);
			}
			// Reached for any connection type not listed and after any caught error, such as a
			// null bean, so callers must check for null.
			return null;
		}
	}
}
