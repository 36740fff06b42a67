using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// Logger that appends its messages to a file, one line per message:
	/// <code>date time level class.method: message</code>, followed by the exception when there is one.
	/// </summary>
	public class TelrevexLogger : ILogger, IDisposable
	{
		private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

		private Level currentLevel = Level.Info;
		private StreamWriter writer;

		/// <param name="filePath">the log file, created when it does not exist</param>
		public TelrevexLogger(string filePath)
		{
			// Append creates a missing file; FileShare.ReadWrite lets other processes open the
			// file while this logger holds it.
			FileStream stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			writer = new StreamWriter(stream, Encoding.UTF8);
			// Each line reaches the file at once, even if Dispose is never called.
			writer.AutoFlush = true;
		}

		/// <summary>
		/// The least important level that is written. Info by default.
		/// </summary>
		public Level CurrentLevel
		{
			get { return currentLevel; }
			set { currentLevel = value; }
		}

		public bool IsLoggable(Level level)
		{
			return level >= currentLevel;
		}

		public void Log(Level level, string message)
		{
			Write(level, message, null, 1);
		}

		public void Log(Level level, string message, Exception e)
		{
			Write(level, message, e, 1);
		}

		/// <param name="skipFrames">the number of callers to pass over to reach the one that is named in the log</param>
		public void Log(Level level, string message, int skipFrames)
		{
			// The extra 1 counts this overload's own frame.
			Write(level, message, null, skipFrames + 1);
		}

		/// <param name="skipFrames">the number of callers to pass over to reach the one that is named in the log</param>
		public void Log(Level level, string message, Exception e, int skipFrames)
		{
			Write(level, message, e, skipFrames + 1);
		}

		public void LogHead(string head)
		{
			lock (this)
			{
				if (writer != null)
				{
					writer.WriteLine(head);
				}
			}
		}

		public void Dispose()
		{
			lock (this)
			{
				if (writer != null)
				{
					writer.Close();
					writer = null;
				}
			}
		}

		private void Write(Level level, string message, Exception e, int skipFrames)
		{
			// Checked before the stack walk, so filtered messages cost no frame lookup.
			if (!IsLoggable(level))
			{
				return;
			}
			// The +1 skips Write itself. From Log(level, message), skipFrames is 1, so frame 2 is
			// the method that called Log.
			MethodBase caller = new StackFrame(skipFrames + 1).GetMethod();
			// Empty when the frame or its type cannot be found.
			string source = caller == null || caller.DeclaringType == null ? "" : caller.DeclaringType.Name + "." + caller.Name;
			lock (this)
			{
				if (writer == null)
				{
					// After Dispose, messages are dropped silently.
					return;
				}
				writer.WriteLine(DateTime.Now.ToString(DATE_FORMAT) + " " + level + " " + source + ": " + message);
				if (e != null)
				{
					writer.WriteLine(e.ToString());
				}
			}
		}
	}
}
