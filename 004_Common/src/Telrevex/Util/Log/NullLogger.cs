using System;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// A logger that writes nothing, for the classes that were given no logger.
	/// </summary>
	public class NullLogger : ILogger
	{
		public NullLogger()
		{
		}

		public void Log(Level level, string message)
		{
		}

		public void Log(Level level, string message, Exception e)
		{
		}

		public bool IsLoggable(Level level)
		{
			// Always false, so callers can skip building messages that would never be written.
			return false;
		}

		public void LogHead(string head)
		{
		}
	}
}
