using System;
using System.Diagnostics;
using System.IO;
using Tvsu.Util.Log;

namespace Tvsu.Util
{
    /// <summary>
    /// The restart of the system that an installation asks for
    /// </summary>
    public class ExitWindows
    {
        /// <summary>
        /// This is only stored here. RestartSystem does not read it, so callers decide whether to
        /// restart.
        /// </summary>
        private static bool bNeedReboot = false;

        private ExitWindows()
        {
        }

        /// <summary>
        /// Whether an installed update needs the system to restart
        /// </summary>
        public static bool BNeedReboot
        {
            get { return bNeedReboot; }
            set { bNeedReboot = value; }
        }

        /// <summary>
        /// Restarts the system now
        /// </summary>
        public static void RestartSystem()
        {
            TvsuLogger.Instance.Info("Restarting the system");
            try
            {
                // The full path under the system directory means no other shutdown.exe on the
                // search path is picked up. "/r /t 0" restarts with no delay.
                ProcessStartInfo start = new ProcessStartInfo(Path.Combine(System.Environment.SystemDirectory, "shutdown.exe"), "/r /t 0");
                start.CreateNoWindow = true;
                // CreateNoWindow only takes effect when the shell is not used.
                start.UseShellExecute = false;
                Process.Start(start);
            }
            catch (Exception e)
            {
                // A failure is only logged, and the caller carries on.
                TvsuLogger.Instance.Severe("The system could not be restarted", e);
            }
        }
    }
}
