/*
 * Appends lines of time, level and message to one log file per program, through a single shared
 * instance whose path is fixed when it is built.
 */
using System;
using System.IO;

namespace Tvsu.Service.Common.Util
{
  /// <summary>
  /// Log of the service programs: logs\&lt;program&gt;_log.txt beside the running program.
  /// </summary>
  public sealed class ServiceLogger
  {
    private static readonly ServiceLogger instance = new ServiceLogger();
    private readonly string logFile;

    private ServiceLogger()
    {
      string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
      // For a program named "suservice.exe" the file is logs\suservice_log.txt under the base
      // directory.
      logFile = Path.Combine(logDir, AppDomain.CurrentDomain.FriendlyName.Replace(".exe", "") + "_log.txt");
    }

    public static ServiceLogger Instance
    {
      get { return instance; }
    }

    public void Info(string message)
    {
      Write("INFO", message);
    }

    public void Severe(string message)
    {
      Write("SEVERE", message);
    }

    public void Severe(string message, Exception e)
    {
      Write("SEVERE", message + " " + e);
    }

    private void Write(string level, string message)
    {
      // Serializes writes from threads of this process.
      lock (this)
      {
        try
        {
          // The folder is created on each write; any I/O failure is swallowed, so logging never
          // throws to its caller.
          Directory.CreateDirectory(Path.GetDirectoryName(logFile));
          File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message + System.Environment.NewLine);
        }
        catch (Exception)
        {
        }
      }
    }
  }
}
