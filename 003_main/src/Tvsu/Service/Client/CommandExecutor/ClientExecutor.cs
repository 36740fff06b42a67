/*
 * Wraps a command string in a sealed Executor subclass that callers can only obtain through its
 * static factory.
 */
using Tvsu.Service.Common.CommandExecutor;
using Tvsu.Service.Common.Util;

namespace Tvsu.Service.Client.CommandExecutor
{
	public sealed class ClientExecutor: Executor
	{
		private ClientExecutor(string command):base(command)
		{
		}

		/// <summary>
		/// Each call builds a new instance; nothing is cached or shared.
		/// </summary>
		public static Executor Instance(string command)
		{
			return new ClientExecutor(command);
		}		
	}
}
