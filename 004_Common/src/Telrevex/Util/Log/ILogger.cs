using System;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// A logger of the application.
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Logs a message at the given level.
		/// </summary>
		void Log(Level level, string message);

		/// <summary>
		/// Logs a message and an exception at the given level.
		/// </summary>
		void Log(Level level, string message, Exception e);

		/// <summary>
		/// Whether a message of this level would be written.
		/// </summary>
		bool IsLoggable(Level level);

		/// <summary>
		/// Writes a heading line, whatever the current level.
		/// </summary>
		void LogHead(string head);
	}
}
