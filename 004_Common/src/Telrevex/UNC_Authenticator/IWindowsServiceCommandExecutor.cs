namespace Telrevex.UNC_Authenticator
{
	/// <summary>
	/// Runs a command through the Windows service, in the system context.
	/// </summary>
	public interface IWindowsServiceCommandExecutor
	{
		/// <returns>the exit code of the command</returns>
		int ExecuteCommand(string cmd, string args);
	}
}
