using System;
using Tvsu.Engine;
using Tvsu.Environment;
using Telrevex.UNC_Authenticator;

namespace Tvsu.UNC_Authenticator
{
	/// <summary>
	/// To create the process that will run the Windows Service Command
	/// </summary>
	public class WindowsCommandExecutor : IWindowsServiceCommandExecutor
	{

		#region Implementation of IWindowsServiceCommandExecutor

		public int ExecuteCommand(string cmd, string args)
		{
			// Any exception from the command is swallowed and reported as this code, so callers
			// only ever get a return value.
			int resultValue = -1111;
			try
			{
				resultValue = WindowsServiceInstaller.ExecuteCommand(EnvironmentManager.InstallDirectory, cmd, args);
			}
			catch (Exception)
			{
			}
			return resultValue;
		}

		#endregion
	}
}
