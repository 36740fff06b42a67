using System;
using Microsoft.Win32;
using Telrevex.Commonscheduler;
using Tvsu.Environment;
using Tvsu.Util.Log;

namespace Tvsu.Commonscheduler
{
    /// <summary>
    /// Writes the scheduler settings of the user (EnvironmentManager.Scheduler*) as the task of the scheduler
    /// (HKLM\SOFTWARE\Evritra\Scheduler\Tasks\TVSUAPPLICATION, through the SchedulerParser): the task starts
    /// Tvsu.exe in command-line mode with the search and the action the user chose.
    /// </summary>
    public class SchedulerManager
    {
        /// <summary>
        /// The task's subkey under TASKS_KEY, which is also the name handed to SchedulerParser.
        /// </summary>
        private const string APPLICATION = "TVSUAPPLICATION";
        private const string TASKS_KEY = @"SOFTWARE\Evritra\Scheduler\Tasks\";
        private const string TASK = "Tvsu.exe";
        /// <summary>
        /// A day's position here is the day number written to the task: SUNDAY is 0 and SATURDAY is
        /// 6.
        /// </summary>
        private static readonly string[] DAYS_OF_WEEK = { "SUNDAY", "MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY" };

        /// <summary>
        /// Created on the first call to Instance. The getter takes no lock.
        /// </summary>
        private static SchedulerManager instance = null;
        private TvsuLogger logger = TvsuLogger.Instance;

        private SchedulerManager()
        {
        }

        public static SchedulerManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new SchedulerManager();
                return instance;
            }
        }

        /// <summary>
        /// Writes the task the first time the application runs: when the scheduler holds no task for it yet
        /// </summary>
        public void SaveFirst()
        {
            // Only whether the task key exists is checked, and its values are not read, so an
            // existing task is never overwritten here.
            using (RegistryKey task = Registry.LocalMachine.OpenSubKey(TASKS_KEY + APPLICATION))
            {
                if (task != null)
                    return;
            }
            try
            {
                Save();
            }
            catch (SchedulerException e)
            {
                // The failure is logged and not rethrown, so the first run carries on without a
                // schedule.
                logger.Severe("The first schedule of the application could not be saved.", e);
            }
        }

        /// <summary>
        /// Writes the task from the scheduler settings
        /// </summary>
        /// <exception cref="SchedulerException">The settings could not be written</exception>
        public void Save()
        {
            EnvironmentManager env = EnvironmentManager.Instance;
            try
            {
                bool enabled = Telrevex.Util.StringUtilities.Compare(env.SchedulerAbility, "YES", true);
                bool weekly = Telrevex.Util.StringUtilities.Compare(env.SchedulerFrecuency, "WEEKLY", true);
                // "0" when scheduling is disabled, "4" for weekly, and "8" for any other
                // frequency.
                string mode = !enabled ? "0" : (weekly ? "4" : "8");
                // An unknown day name gives IndexOf -1, which is clamped to 0 (Sunday). For
                // example, "Friday" gives "5". A null SchedulerRunOn throws here and surfaces as a
                // SchedulerException.
                string dayOfWeek = weekly ? Math.Max(0, Array.IndexOf(DAYS_OF_WEEK, env.SchedulerRunOn.ToUpper())).ToString() : "0";
                // For a monthly run the day text is passed through unchecked, and a blank value
                // becomes "1".
                string dayOfMonth = weekly ? "0" : (env.SchedulerRunOn.Trim() == "" ? "1" : env.SchedulerRunOn.Trim());

                // The appended "::" guarantees at least three parts. "14:30" splits to "14", "30",
                // "", "", giving second "0"; an empty value gives 0:0:0.
                string[] time = (env.SchedulerRunAt + "::").Split(':');
                string hour = time[0].Trim() == "" ? "0" : time[0].Trim();
                string minute = time[1].Trim() == "" ? "0" : time[1].Trim();
                string second = time[2].Trim() == "" ? "0" : time[2].Trim();

                logger.Info("Saving the schedule: mode " + mode + ", day " + dayOfMonth + "/" + dayOfWeek + ", at " + hour + ":" + minute + ":" + second);
                // The values are positional strings, and their order must match what SetValues
                // expects.
                new SchedulerParser(APPLICATION).SetValues(mode, dayOfMonth, dayOfWeek, hour, minute, second, "1", "0",
                    "", "", "0", "", "", "0", EnvironmentManager.InstallDirectory + TASK, TaskParameters(env), "1", "3",
                    "0", "0", "0", "0", "0", "0", "0", "0", "", "");
            }
            catch (Exception e)
            {
                // Any failure, including reading the settings, reaches the caller as a
                // SchedulerException.
                throw new SchedulerException("The schedule could not be saved", e);
            }
        }

        /// <summary>
        /// The command line of the scheduled run: the updates searched (SearchMode) and what is done with them (NotifyOptions)
        /// </summary>
        private static string TaskParameters(EnvironmentManager env)
        {
            // Any search mode other than CRITICAL or RECOMMENDED, including an empty one, searches
            // all updates ("A").
            string search = "A";
            if (Telrevex.Util.StringUtilities.Compare(env.SchedulerSearchMode, "CRITICAL", true))
                search = "C";
            else if (Telrevex.Util.StringUtilities.Compare(env.SchedulerSearchMode, "RECOMMENDED", true))
                search = "R";

            string notify = env.SchedulerNotifyOptions.ToUpper();
            string action = "LIST";
            // DOWNLOADANDINSTALL is tested first because it also starts with DOWNLOAD.
            if (notify.StartsWith("DOWNLOADANDINSTALL"))
                action = "INSTALL";
            else if (notify.StartsWith("DOWNLOAD"))
                action = "DOWNLOAD";

            string parameters = "/CM -search " + search + " -action " + action;
            // For example, "DownloadAndInstall-IncludeReboot" gives "/CM -search A -action INSTALL
            // -includerebootpackages 1,3,4 -scheduler".
            if (notify.EndsWith("-INCLUDEREBOOT"))
                parameters += " -includerebootpackages 1,3,4";
            // -scheduler is always appended, and CommandLineParameters maps it to
            // showSchedulerLic.
            return parameters + " -scheduler";
        }
    }
}
