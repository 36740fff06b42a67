/*
 * Takes one scheduler task's settings as strings, range-checks them, and stores each as a named
 * value for that task. SetValues is the entry point: it copies every argument into fields, runs
 * Validate, which throws FormatException at the first bad value before anything is written, then
 * calls RegistryWrite once per value and finally ImportRegFile. RegistryWrite chooses its target
 * on each call. When the process is neither administrator nor on Vista, it appends lines to a .reg
 * file under the install directory. Otherwise it writes straight to the task's subkey under
 * HKEY_LOCAL_MACHINE. ImportRegFile, under that same condition, merges the buffered .reg file
 * through a launcher running regedit and then deletes it.
 */
using System;
using System.Text;

using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;

using Microsoft.Win32;

using Telrevex.Util.Log;
using Telrevex.Util;

namespace Telrevex.Commonscheduler
{
	/// <summary>
	/// Summary description for schedulerParser.
    /// Controls the process for creating a Scheduler Task, including ValidateCheckers, 
    /// </summary>
	public class SchedulerParser
	{
        [DllImport(@"tvsutil.dll", SetLastError=true,CharSet=CharSet.Unicode)]
        public static extern bool GetSystemInfoData(StringBuilder pOut);

        // String used as part of the registry sub key
        // for stores the entries of the scheduler's tasks
        private const string REGISTRY_SUBKEY = @"SOFTWARE\Evritra\Scheduler\Tasks\";

        /// <summary>
        /// Each MIN/MAX pair below is an inclusive bound handed to ValidateRange, so the MIN and
        /// MAX values themselves both pass.
        /// </summary>
        private const int MIN_HOUR_VALUE					= 0;             // The minimum permissible hour value
        private const int MAX_HOUR_VALUE					= 23;            // The maximum permissible hour value
        private const int MIN_MINUTE_VALUE					= 0;             // The minimum permissible minute value
        private const int MAX_MINUTE_VALUE					= 59;            // The maximum permissible minute value
        private const int MIN_DAY_VALUE						= 1;             // The minimum permissible day value
        private const int MAX_DAY_VALUE						= 28;            // The maximum permissible day value
        private const int MIN_DAY_OF_WEEK_VALUE				= 0;             // For weekly tasks, 0=Sunday, 1=Monday,etc.
        private const int MAX_DAY_OF_WEEK_VALUE				= (int)daysOfTheWeek.SATURDAY;             // SATURDAY=6
        private const int MIN_CPU_PRIORITY_VALUE			= 1;             // Minimum (Lowest available priority)
        private const int MAX_CPU_PRIORITY_VALUE			= 5;             // Maximum (Highest available priority)
        private const int MIN_TASK_SHOW_VALUE				= 0;             // Minimum (Unchecked)
        private const int MAX_TASK_SHOW_VALUE				= 1;             // Maximum (Checked) 
        private const int MIN_POST_SHOW_VALUE				= 0;             // Minimum (Unchecked)
        private const int MAX_POST_SHOW_VALUE				= 1;             // Maximum (Checked) 
        private const int MIN_PRE_SHOW_VALUE				= 0;             // Minimum (Unchecked)
        private const int MAX_PRE_SHOW_VALUE				= 1;             // Maximum (Checked) 
        private const int MIN_WAKE_FROM_SUSPEND_HIBERNATE_VALUE = 0;         // Minimum (Disable Wake from Suspend/Hibernate)
        private const int MAX_WAKE_FROM_SUSPEND_HIBERNATE_VALUE = 2;         // Maximum (Wake from Suspend/Hibernate but don't warn user)
        private const int MIN_NUM_MINUTES_VALUE				= 1;             // Minimum Number of Minutes interval for Recurring Task
        private const int MAX_NUM_MINUTES_VALUE				= 59;            // Maximum Number of Minutes interval for Recurring Task
       
		/// <summary>
        /// Validates if schedule mode is a correct value
        /// </summary>
        /// <returns>true if is OK</returns>
        private bool ValidateScheduleMode()
        {
            int val = 0;
            // Make sure was able to convert to an integer
            try 
            {
                // Null, empty, non-numeric or out-of-Int32 text throws here, and the bare catch
                // below reports false instead of letting the exception escape.
                val = Int32.Parse(this.scheduleMode);
            }
            catch
            { 
                return false; 
            }

            // Make sure the number is zero or divides 1024
            if( (val == 0) || (1024 % val == 0) )
            {
                // Reached when the value is 0 or divides 1024 evenly. The short-circuit on 0 skips
                // 1024 % 0, which would throw. For example, 8 passes because 1024 % 8 == 0, while
                // 12 goes to the else branch because 1024 % 12 == 4.
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Validates if a value is in a specific range
        /// </summary>
        /// <param name="val">string value</param>
        /// <param name="min">minimum value</param>
        /// <param name="max">maximum value</param>
        /// <returns>true if is OK</returns>
        private bool ValidateRange(string val, int min, int max)
        {
            // Both bounds are inclusive: with min 0 and max 59, "59" passes and "60" fails. A
            // parse failure and an out-of-range value both come back as the same false, so callers
            // cannot tell them apart.
            int intVal = 0;

            // Make sure was able to convert to an integer
            try
            {
                intVal = Int32.Parse(val);

                // Make sure its within range
                if( ( intVal < min) || (intVal > max) )
                {
                    return false;
                }

            }
            catch(Exception)
            { 
                return false; 
            }

            return true;
        }

        /// <summary>
        /// Makes the validation per value
        /// </summary>
        private void Validate()
        {
            // Validate Schedule mode.
            if(!ValidateScheduleMode())
            {
                // The checks run in a fixed order, and the first failure logs and throws
                // FormatException, so later values are never examined. Mode is checked first
                // because the day-of-month check below parses scheduleMode again without a try.
                logger.Log(Level.Severe, "Scheduler Invalid Value! - scheduleMode");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.scheduleMode 
                    + " is not a power of 2 valid value");
            }

            // Validate Time
            if( !ValidateRange(this.scheduleMinute.ToString(), MIN_MINUTE_VALUE, MAX_MINUTE_VALUE) )
            {
                logger.Log(Level.Severe, "Scheduler Invalid Value! - scheduleMinute");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.scheduleMinute 
                    + " is not in the range of " + MIN_MINUTE_VALUE + " and " + MAX_MINUTE_VALUE );
            }

            // Seconds are held to the minute bounds, 0 to 59.
            if( !ValidateRange(this.scheduleSecond, MIN_MINUTE_VALUE, MAX_MINUTE_VALUE) )
            {
                logger.Log(Level.Severe, "Scheduler Invalid Value! - scheduleSecond");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.scheduleSecond 
                    + " is not in the range of " + MIN_MINUTE_VALUE + " and " + MAX_MINUTE_VALUE );
            }

            // Validate the day of the month (0 when the task is not monthly) and the day of the week
            int minDay = (Int32.Parse(this.scheduleMode) == (int)modeValues.MONTHLY) ? MIN_DAY_VALUE : 0;
            // minDay above parses scheduleMode with no try, which works only because
            // ValidateScheduleMode already accepted it. Example: mode "8" equals MONTHLY, so
            // dayOfTheMonth must be 1 to 28 and "0" throws. Mode "4" allows 0 to 28.
            if( !ValidateRange(this.dayOfTheMonth, minDay, MAX_DAY_VALUE) )
            {
                logger.Log(Level.Severe, "Scheduler Invalid Value! - dayOfTheMonth");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.dayOfTheMonth 
                    + " is not in the range of " + minDay + " and " + MAX_DAY_VALUE );
            }

            // Checked for every mode, so even a task that is not weekly must carry a day-of-week
            // string in the range 0 to 6.
            if( !ValidateRange(this.dayOfTheWeek, MIN_DAY_OF_WEEK_VALUE, MAX_DAY_OF_WEEK_VALUE) )
            {
                logger.Log(Level.Severe, "Scheduler Invalid Value! - dayOfTheWeek");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.dayOfTheWeek 
                    + " is not in the range of " + MIN_DAY_OF_WEEK_VALUE + " and " + MAX_DAY_OF_WEEK_VALUE );
            }

            // Validate CPU Priority
            if( !ValidateRange(this.cPUPriority, MIN_CPU_PRIORITY_VALUE, MAX_CPU_PRIORITY_VALUE) )
            {
                logger.Log(Level.Severe, "Scheduler Invalid Value! - cPUPriority");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.cPUPriority 
                    + " is not in the range of " + MIN_CPU_PRIORITY_VALUE + " and " + MAX_CPU_PRIORITY_VALUE );
            }

            // validate Task show
            if( !ValidateRange(this.taskShow, MIN_TASK_SHOW_VALUE, MAX_TASK_SHOW_VALUE) )
            {
                // The log text for this check and the ones after it does not name the field. Only
                // the exception message carries the rejected value.
                logger.Log(Level.Severe, "Scheduler Invalid Value!");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.taskShow 
                    + " is not in the range of " + MIN_TASK_SHOW_VALUE + " and " + MAX_TASK_SHOW_VALUE );
            }

            // validate Pre Show
            if( !ValidateRange(this.preShow, MIN_PRE_SHOW_VALUE, MAX_PRE_SHOW_VALUE) )
            {
                logger.Log(Level.Severe, "Scheduler Invalid Value!");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.preShow 
                    + " is not in the range of " + MIN_PRE_SHOW_VALUE + " and " + MAX_PRE_SHOW_VALUE );
            }

            // validate Post Show
            if( !ValidateRange(this.postShow, MIN_POST_SHOW_VALUE, MAX_POST_SHOW_VALUE) )
            {
                logger.Log(Level.Severe, "Scheduler Invalid Value!");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.postShow 
                    + " is not in the range of " + MIN_POST_SHOW_VALUE + " and " + MAX_POST_SHOW_VALUE );
            }

            // validate Wake From Suspend Hibernate
            if( !ValidateRange(this.wakeFromSuspendHibernate, MIN_WAKE_FROM_SUSPEND_HIBERNATE_VALUE, MAX_WAKE_FROM_SUSPEND_HIBERNATE_VALUE) )
            {
                logger.Log(Level.Severe, "Scheduler Invalid Value!");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.wakeFromSuspendHibernate 
                    + " is not in the range of " + MIN_WAKE_FROM_SUSPEND_HIBERNATE_VALUE + " and " + MAX_WAKE_FROM_SUSPEND_HIBERNATE_VALUE );
            }

            // Validate Num Minutes
            if( !ValidateRange(this.numMinutes, MIN_NUM_MINUTES_VALUE, MAX_NUM_MINUTES_VALUE) )
            {
                // Reached when numMinutes is outside 1 to 59. The check applies for every mode, so
                // a task that does not recur must still pass a value in that range.
                logger.Log(Level.Severe, "Scheduler Invalid Value!");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.numMinutes 
                    + " is not in the range of " + MIN_NUM_MINUTES_VALUE + " and " + MAX_NUM_MINUTES_VALUE );
            }

            // Calling ToString on a string field returns the same text. A null field, however,
            // throws NullReferenceException here before ValidateRange can catch anything, and the
            // same holds for the minute check above.
            if( !ValidateRange(this.scheduleHour.ToString(), MIN_HOUR_VALUE, MAX_HOUR_VALUE) )
            {
                logger.Log(Level.Severe, "Scheduler Invalid Value!");
                throw new FormatException( "Scheduler Invalid Value! - " 
                    + this.scheduleHour 
                    + " is not in the range of " + MIN_HOUR_VALUE + " and " + MAX_HOUR_VALUE );
            }
            
        }
		
        /// <summary>
        /// Writes a value in the registry for the scheduler
        /// </summary>
        /// <param name="KeyName">String containing the key name to write</param>
        /// <param name="Value">Object containing the value being written</param> 

        public void RegistryWrite( string KeyName, object Value)
        {
            // The outer catch turns any registry failure into a logged generic Exception. The file
            // branch below has its own catch and never reaches this one.
            try
            {
                // Non-administrators on systems other than Vista get their values buffered in a
                // .reg file that ImportRegFile merges later. Every other process writes to
                // HKEY_LOCAL_MACHINE directly.
                if (!EnvironmentUtilities.IsAdministrator && !EnvironmentUtilities.IsWindowsVista)
                {
                    //try to write to the file!!
                    //begining...
                    try
                    {
                        // OpenOrCreate creates an empty file on the first call. ReadLine then
                        // returns null, so the header branch runs.
                        FileStream IDFile=new FileStream(RegFile,FileMode.OpenOrCreate,FileAccess.ReadWrite);
                        StreamReader IDFileReader=new StreamReader(IDFile,Encoding.Unicode);
                        string fstLine=IDFileReader.ReadLine();
                        if(fstLine==null)//this is an empty file
                        {
                            // The reader and stream are closed first because the append-mode
                            // writer reopens the same path while it is still open here.
                            IDFileReader.Close();
                            IDFile.Close();
                            StreamWriter IDFileWriter0=new StreamWriter(RegFile,true,Encoding.Unicode);
                            IDFileWriter0.WriteLine("Windows Registry Editor Version 5.00");
                            IDFileWriter0.Close();
                        }
                        else//this if a file that contained data!!
                        {
                            // When the first line is something else, the header is appended after
                            // the existing content rather than placed at the start.
                            if("Windows Registry Editor Version 5.00"!=fstLine.Trim())//no the standard heading for  a reg file
                            {
                                IDFileReader.Close();
                                StreamWriter IDFileWriter1=new StreamWriter(RegFile,true,Encoding.Unicode);
                                IDFileWriter1.WriteLine("Windows Registry Editor Version 5.00");
                                IDFileWriter1.Close();
                            }
                            else
                            {
                                IDFileReader.Close();//yes the standard heading for  a reg file
                            }

                        }
                        // Every call appends a key header plus one value line, so the file gains a
                        // repeated section header for each value. For example, Hour 9 for
                        // application "X" appends the header ending in Tasks\X] followed by
                        // "Hour"=dword:9.
                        StreamWriter IDFileWriter=new StreamWriter(RegFile,true,Encoding.Unicode);
                        IDFileWriter.WriteLine("[HKEY_LOCAL_MACHINE\\SOFTWARE\\Evritra\\Scheduler\\Tasks\\"+this.application+"]");
                        // Only an exact string type takes the quoted form. Any other value must
                        // print as an integer; otherwise int.Parse throws and the catch below
                        // returns silently.
                        if(Value.GetType()==(new String('a',1)).GetType())//Value is a String
                        {
                            // Backslashes are doubled before quotes are escaped, so the backslash
                            // added for a quote is not doubled again. For example, C:\a"b becomes
                            // "C:\\a\"b".
                            IDFileWriter.WriteLine( "\"" + KeyName + "\"=\"" + Value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"")+"\"");
                            IDFileWriter.Close();
                            IDFile.Close();
                        }
                        else
                        {
                            // Integers are written as lowercase hex with no padding: 30 becomes
                            // dword:1e and 0 becomes dword:0.
                            IDFileWriter.WriteLine( "\"" + KeyName + "\"=dword:" +Convert.ToString(int.Parse(Value.ToString()), 16));
                            IDFileWriter.Close();
                            IDFile.Close();
                        }
                        return;
                    }
                    catch (Exception)
                    {
                        // Any failure in the file path is swallowed, so in this mode the caller
                        // gets no exception and the value may be missing from the file.
                        return;
                    }
                }
                RegistryKey     localMachineReg = null;
                RegistryKey     keyReg = null;

                localMachineReg = Registry.LocalMachine;

                // CreateSubKey opens the key if it already exists and creates it otherwise, so
                // repeated writes for one application land in the same key.
                keyReg = localMachineReg.CreateSubKey(REGISTRY_SUBKEY + application);

                // SetValue takes the registry type from the object: an int is stored as a DWORD
                // and a string as a string value.
                keyReg.SetValue(KeyName, Value);
            }
            catch(Exception)
            {
                logger.Log(Level.Severe, "Error Writting to the Registry!");
                throw new Exception( "Error Writting to the Registry!" );
            }			
 
        }

        public static void ImportRegFile()
        {
            // Runs only under the same condition that made RegistryWrite buffer into the file, and
            // only when that file exists.
            if (File.Exists(RegFile) && !EnvironmentUtilities.IsAdministrator && !EnvironmentUtilities.IsWindowsVista)
            {
                string windir = Environment.GetEnvironmentVariable("windir");
                Process p = new Process();
                ProcessStartInfo pstart = new ProcessStartInfo();
                string exec = "/execute regedit /arguments ";
                string arguments = "/s \"\"\"" + RegFile + "\"\"\"";
                string direc = " /directory " + windir;
                string type = " /type COMMAND";
                // The command line tells the launcher to run regedit with /s, which imports the
                // .reg file without prompting, using the Windows directory as the working
                // directory.
                string args = exec + arguments + direc + type;
                // The launcher path joins TvsuInstDir and the file name without adding a
                // separator, unlike RegFile, which adds one.
                pstart.FileName = TvsuInstDir + "TvsuCommandLauncher.exe";
                pstart.Arguments = args;
                pstart.CreateNoWindow = true;

                p.StartInfo = pstart;
                p.Start();

                // Blocks until the launched process exits, so the file is not deleted while the
                // import may still be reading it.
                while (!p.HasExited)
                    p.WaitForExit();
                p.Close();
                if (File.Exists(RegFile))
                {
                    // Deleting the file means the next SetValues starts a fresh file and writes
                    // the header again.
                    File.Delete(RegFile);
                }
            }
        }


        private static string RegFile
        {
            get
            {
                // When the install directory key is missing, TvsuInstDir yields an empty string,
                // which gives the path \session\su.reg at the root of the current drive.
                return TvsuInstDir + @"\session\su.reg";
            }
        }

        private static String TvsuInstDir
        {
            get
            {
                // Read from HKEY_LOCAL_MACHINE on every access; nothing is cached between calls.
                RegistryKey tvsuTree = Registry.LocalMachine.OpenSubKey(TVSU_PRODUCT_KEY);

                if (tvsuTree == null)
                {
                    return "";
                }

                // Returns null when the value is absent or is not a string. String concatenation
                // in RegFile treats that null as empty.
                return tvsuTree.GetValue(TVSU_DIR_KEY) as string;
            }
        }


		/// <summary>
		/// Shared by every instance and by the static ImportRegFile. It defaults to a NullLogger,
		/// so logging calls work before Logger is set.
		/// </summary>
		private static ILogger logger = new NullLogger();

        const string reloadScheduler = "reloadsched.exe";

		public static ILogger Logger
		{
			get { return logger; }
			// Replaces the logger for all instances at once. Assigning null makes later logging
			// calls throw.
			set { logger = value; }
		}

		#region enumerations

		private const string TVSU_PRODUCT_KEY = @"SOFTWARE\Evritra\System Update";
		private const string TVSU_DIR_KEY = "InstallationDir";

		/// <summary>
		/// Only MONTHLY is read, in Validate, to decide whether day-of-month 0 is allowed.
		/// </summary>
		private enum modeValues
		{
			WEEKLY = 4,
			MONTHLY = 8
		}
		/// <summary>
		/// Only SATURDAY is read, as the upper bound of the day-of-week range.
		/// </summary>
		private enum daysOfTheWeek
		{
			SUNDAY = 0,
			MONDAY = 1,
			TUESDAY = 2,
			WEDNESDAY = 3,
			THURSDAY = 4,
			FRIDAY = 5,
			SATURDAY = 6
		}
		#endregion
        /// <summary>
        /// Local variables for values that are going to be setted
        /// </summary>
        private string     application                 = "";
		/// <summary>
		/// Each setting is kept as the caller's text and converted only when it is checked or
		/// written. All fields start empty, and an empty mode fails validation.
		/// </summary>
		private string     scheduleMode                = "";
		private string     dayOfTheMonth               = "";
		private string     dayOfTheWeek				= "";
		private string     scheduleHour                = "";
		private string     scheduleMinute              = "";
        private string     scheduleSecond              = "";
		private string     numMinutes                  = "";
        private string     wakeFromSuspendHibernate    = "";
		private string     pre                         = "";
		private string     preParameters               = "";
		private string     preShow                     = "";
		private string     post                        = "";
		private string     postParameters              = "";
		private string     postShow                    = "";
		private string     task                        = "";
		private string     taskParameter               = "";
		private string     taskShow                    = "";
		private string     cPUPriority                 = "";
		private string     schedulerPath               = "";
		private string     schedulerAbility            = "";
		private string     minDaysBetweenExecution     = "";
		private string     lastRunTimeHigh             = "";
		private string     lastRunTimeLow              = "";
		private string     nextRunTimeHigh             = "";
		private string     nextRunTimeLow              = "";
		private string     preRunAsUser                = "";
		private string     runAsUser                   = "";
		private string     postRunAsUser               = "";

        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="application_name">the name of the scheduler's task</param>
        public SchedulerParser(string application_name)
        {
            // The name becomes the last component of the registry subkey and of the .reg section
            // header for every value this instance writes.
            this.application = application_name;
        }

		/// <summary>
		/// Set the values in the different previous declared variables.
		/// </summary>
		public void SetValues( string v_ScheduleMode,
			string v_ScheduleDayOfTheMonth,
			string v_ScheduleDayOfTheWeek,
			string v_ScheduleHour,
			string v_ScheduleMinute,
            string scheduleSecond,
			string v_NumMinutes,
            string v_wakeFromSuspendHibernate,
			string v_Pre,
			string v_PreParameters,
			string v_PreShow,
			string v_Post,
			string v_PostParameters,
			string v_PostShow,
			string v_Task,
			string v_TaskParameter,
			string v_TaskShow,
			string v_CPUPriority ,
			string v_minDaysBetweenExecution ,
			string v_lastRunTimeHigh ,
			string v_lastRunTimeLow ,
			string v_nextRunTimeHigh ,
			string v_nextRunTimeLow , 
			string v_preRunAsUser ,
			string v_runAsUser ,
			string v_postRunAsUser ,
			string v_schedulerAbility ,
			string v_schedulerPath 
			)
		{
            // The copy, Validate and the writes run in this order, so a validation failure throws
            // before any value is stored.
            logger.Log(Level.Info, "Scheduler Parser - Receiving Values from the SchedulerManager");

            this.scheduleMode                = v_ScheduleMode;
            this.dayOfTheMonth               = v_ScheduleDayOfTheMonth;
            this.dayOfTheWeek                = v_ScheduleDayOfTheWeek;
            this.scheduleHour                = v_ScheduleHour;
            this.scheduleMinute              = v_ScheduleMinute;
            this.scheduleSecond              = scheduleSecond;
            this.numMinutes                  = v_NumMinutes;
            this.wakeFromSuspendHibernate    = v_wakeFromSuspendHibernate;
            this.pre                         = v_Pre;
            this.preParameters               = v_PreParameters;
            this.preShow                     = v_PreShow;
            this.post                        = v_Post;
            this.postParameters              = v_PostParameters;
            this.postShow                    = v_PostShow;
            this.task                        = v_Task;
            this.taskParameter               = v_TaskParameter;
            this.taskShow                    = v_TaskShow;
            this.cPUPriority                 = v_CPUPriority;
			this.minDaysBetweenExecution     = v_minDaysBetweenExecution ;
			this.lastRunTimeHigh             = v_lastRunTimeHigh ;
			this.lastRunTimeLow              = v_lastRunTimeLow ;
			this.nextRunTimeHigh             = v_nextRunTimeHigh ;
			this.nextRunTimeLow              = v_nextRunTimeLow ;
			this.preRunAsUser                = v_preRunAsUser ;
			this.runAsUser                   = v_runAsUser ;
			this.postRunAsUser               = v_postRunAsUser ;
			this.schedulerAbility            = v_schedulerAbility ;
			this.schedulerPath               = v_schedulerPath ;


            logger.Log(Level.Info, "Scheduler Parser - Starting Validation Process!");
            // Validate before writing to registry, because if we write 
            // a bad value( string insted of int ) scheduler will crash!
            Validate();
            logger.Log(Level.Info, "Scheduler Parser - All validations have been processed!");

            logger.Log(Level.Info, "Scheduler Parser - Writting to the registry...");
            // Lets write to the registy the different values!
            // schedulerAbility and schedulerPath are not modified for a task.
			RegistryWrite("Hour"                        ,int.Parse(this.scheduleHour ));
			RegistryWrite("Minute"                      ,int.Parse(this.scheduleMinute));
            RegistryWrite("Second"                      ,int.Parse(this.scheduleSecond));
            RegistryWrite("DayOfMonth"                  ,int.Parse(this.dayOfTheMonth));
            RegistryWrite("DayOfWeek"                   ,int.Parse(this.dayOfTheWeek));
            RegistryWrite("WakeFromSuspendHibernate"    ,int.Parse(this.wakeFromSuspendHibernate));
            // The Pre, Post and Task paths and parameters are passed as strings, so in .reg mode
            // they are escaped and quoted.
            RegistryWrite("Pre"                         ,this.pre);
            RegistryWrite("PreParameters"               ,this.preParameters);
            RegistryWrite("PreShow"                     ,int.Parse(this.preShow));
            RegistryWrite("Post"                        ,this.post);
            RegistryWrite("PostParameters"              ,this.postParameters);
			RegistryWrite("PostShow"                    ,int.Parse(this.postShow));
            RegistryWrite("Task"                        ,this.task);
            RegistryWrite("TaskParameters"              ,this.taskParameter);
            RegistryWrite("TaskShow"                    ,int.Parse(this.taskShow));
            RegistryWrite("CPUPriority"                 ,int.Parse(this.cPUPriority));
            RegistryWrite("Mode"                        ,int.Parse(this.scheduleMode));
            RegistryWrite("NumMinutes"                  ,int.Parse(this.numMinutes));
            RegistryWrite("MinDaysBetweenExecution"     ,int.Parse(this.minDaysBetweenExecution));
			RegistryWrite("NextRunTimeHigh"             ,int.Parse(this.nextRunTimeHigh));
			RegistryWrite("NextRunTimeLow"              ,int.Parse(this.nextRunTimeLow));
			RegistryWrite("PreRunAsUser"                ,int.Parse(this.preRunAsUser));
            RegistryWrite("RunAsUser"                   ,int.Parse(this.runAsUser));
			RegistryWrite("PostRunAsUser"               ,int.Parse(this.postRunAsUser));

            // Must come after the writes, because it merges the whole buffered file and then
            // deletes it. In direct registry mode its condition is false and it does nothing.
            ImportRegFile();

            logger.Log(Level.Info, "Scheduler Parser - All values were saved on the Registry!");

            logger.Log(Level.Info, "Scheduler Parser - Reloading Scheduler");
            logger.Log(Level.Info, "Scheduler Parser - The Scheduler was reloaded");
			
		}
	}
}
