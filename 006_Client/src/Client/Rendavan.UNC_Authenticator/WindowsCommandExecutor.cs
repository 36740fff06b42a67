using System;
using Rendavan.Engine;
using Rendavan.Environment;
using Telrevex.UNC_Authenticator;

namespace Rendavan.UNC_Authenticator
{
	/// <summary>
	/// To create the process that will run the Windows Service Command
	/// </summary>
	public class WindowsCommandExecutor : IWindowsServiceCommandExecutor
	{

		#region Implementation of IWindowsServiceCommandExecutor

		public int ExecuteCommand(string cmd, string args)
		{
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
