/*
 * Parses one command line with a regular expression into a command, its arguments, a working
 * directory, a type and trailing options. INF types install a driver through newdev.dll; COMMAND
 * and SHELL start a process. Either way the result comes back as a string code. Subclasses only
 * hand the command text to the constructor, and Execute does the rest, logging through the shared
 * ServiceLogger.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Tvsu.Service.Common.Util;

namespace Tvsu.Service.Common.CommandExecutor
{
  /// <summary>
  /// Runs a command line of the form
  /// /execute &lt;cmd&gt; /arguments &lt;args&gt; /directory &lt;dir&gt; /type COMMAND|SHELL|INF|INF_BY_COMPATIBLE_ID [/hide] [/timeout &lt;ms&gt;]
  /// and returns the exit code as a string.
  /// </summary>
  public abstract class Executor
  {
    /// <summary>
    /// Example: "/execute setup.exe /arguments -s /directory C:\pkg /type COMMAND /hide /timeout
    /// 5000" gives cmd "setup.exe", args "-s", dir "C:\pkg", type "COMMAND" and options " /hide
    /// /timeout 5000"; Singleline lets the dot match line breaks.
    /// </summary>
    private static readonly Regex commandLine = new Regex(
      @"^\s*/execute\s+(?<cmd>.+?)\s+/arguments\s?(?<args>.*?)\s*/directory\s+(?<dir>.+?)\s+/type\s+(?<type>\S+)(?<options>.*)$",
      RegexOptions.IgnoreCase | RegexOptions.Singleline);
    /// <summary>
    /// Only digits are taken, so the timeout is a whole number of milliseconds.
    /// </summary>
    private static readonly Regex timeoutOption = new Regex(@"/timeout\s+(?<ms>\d+)", RegexOptions.IgnoreCase);

    // INSTALLFLAG_FORCE: install the driver even if the installed one is a better match
    private const int INSTALLFLAG_FORCE = 1;

    /// <summary>
    /// Returns false on failure; SetLastError keeps the Win32 error for GetLastWin32Error.
    /// </summary>
    [DllImport("newdev.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool UpdateDriverForPlugAndPlayDevices(IntPtr hwndParent, string hardwareId,
      string fullInfPath, int installFlags, out bool rebootRequired);

    private ServiceLogger logger = ServiceLogger.Instance;
    private string command;

    protected Executor(string command)
    {
      this.command = command;
    }

    public string Execute()
    {
      Match match = commandLine.Match(command);
      if (!match.Success)
      {
        throw new ArgumentException("Wrong command line: " + command);
      }
      // Only the outer quotes of cmd and dir are trimmed; args keeps its quotes for the process.
      string cmd = match.Groups["cmd"].Value.Trim('"');
      string args = match.Groups["args"].Value;
      string dir = match.Groups["dir"].Value.Trim('"');
      // Upper-cased so that "shell" or "Inf" match the checks below.
      string type = match.Groups["type"].Value.ToUpper();
      string options = match.Groups["options"].Value;

      if (type == "INF" || type == "INF_BY_COMPATIBLE_ID")
      {
        // the inf file is the command and the hardware id the argument
        bool reboot;
        string inf = Path.Combine(dir, cmd);
        logger.Info("Installing " + inf + " for " + args);
        // The hardware id is args without its outer quotes; a failure returns the Win32 error code
        // as text, a success "0".
        if (!UpdateDriverForPlugAndPlayDevices(IntPtr.Zero, args.Trim('"'), inf, INSTALLFLAG_FORCE, out reboot))
        {
          return Marshal.GetLastWin32Error().ToString();
        }
        return "0";
      }
      if (type != "COMMAND" && type != "SHELL")
      {
        throw new ArgumentException("Wrong command type: " + type);
      }

      // Uses the file in dir when it exists, else passes cmd as given for the system to resolve.
      ProcessStartInfo startInfo = new ProcessStartInfo(File.Exists(Path.Combine(dir, cmd)) ? Path.Combine(dir, cmd) : cmd, args);
      startInfo.WorkingDirectory = dir;
      startInfo.UseShellExecute = type == "SHELL";
      // "/hide" is found anywhere in the options, in any case.
      if (options.ToLower().IndexOf("/hide") != -1)
      {
        startInfo.CreateNoWindow = true;
        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
      }
      Match timeout = timeoutOption.Match(options);

      logger.Info("Executing " + startInfo.FileName + " " + args + " in " + dir);
      using (Process process = Process.Start(startInfo))
      {
        // Without /timeout the wait is endless; on expiry the process is killed and "-2147483648"
        // (int.MinValue) is returned.
        if (!process.WaitForExit(timeout.Success ? int.Parse(timeout.Groups["ms"].Value) : Timeout.Infinite))
        {
          logger.Severe("The command did not end in time: " + cmd);
          process.Kill();
          return int.MinValue.ToString();
        }
        return process.ExitCode.ToString();
      }
    }
  }
}
