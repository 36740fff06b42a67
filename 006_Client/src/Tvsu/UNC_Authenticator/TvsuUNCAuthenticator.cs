using System;
using Tvsu.Environment;
using Tvsu.Util.Log;
using Telrevex.UNC_Authenticator;

namespace Tvsu.UNC_Authenticator
{
	/// <summary>
	/// Gives the application access to a repository folder through a UNCAuthenticator set up
	/// with the settings of the application
	/// </summary>
	public class TvsuUNCAuthenticator : IUncAuthenticator
	{
		private const string APPLICATION_NAME = "TVSUAPPLICATION";
		private UNCAuthenticator authenticator;

		#region Implementation of IUncAuthenticator

		/// <summary>
		/// Each call builds a fresh authenticator from the application settings. Disconnect acts on
		/// the one made by the latest call.
		/// </summary>
		public void Connect(string path)
		{
			authenticator = new UNCAuthenticator(APPLICATION_NAME, path);
			authenticator.Logger = TvsuLogger.Instance.Logger;
			authenticator.CommandExecutor = new WindowsCommandExecutor();
			authenticator.InstallDirectory = EnvironmentManager.InstallDirectory;
			int maxAttempts;
			// A missing or non-numeric attempts setting leaves MaxFail at the authenticator's own
			// default.
			if (Int32.TryParse(EnvironmentManager.Instance.UNCMaxAttempts, out maxAttempts))
			{
				authenticator.MaxFail = maxAttempts;
			}
			authenticator.Connect();
		}

		public void Disconnect()
		{
			// Calling Disconnect before any Connect does nothing.
			if (authenticator != null)
			{
				authenticator.Disconnect();
			}
		}

		#endregion
	}
}
