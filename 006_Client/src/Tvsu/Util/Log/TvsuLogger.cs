using System;
using System.IO;
using System.Web;
using Telrevex.Util.Log;
using Microsoft.Win32;
using System.Windows.Forms;
using Telrevex.Util;
using System.Text;
using Tvsu.Util.Log;
namespace Tvsu.Util.Log
{
	/// <summary>
	/// Wrapper for the logger class in telrevex. It read the values from default locations. 
	/// Location of log file. File name in the above list. Log level. Encoding only for servlet
	/// class. We do not need it here. So this implements a simple version. 
	/// </summary>
	/// <example>
	/// <code>
	/// TvsuLogger.Instance.Finer("This is a test message");
	/// </code>
	/// </example>
	/// <example>
	/// <code>
	/// TvsuLogger.Instance.Fine("Message that should be printed",new TvsuException("This is the exception message."));
	/// </code>
	/// </example>
	public class TvsuLogger
	{
        /// <summary>
        /// Log files whose creation time is this many days old or more are deleted when the logger
        /// is built.
        /// </summary>
        private readonly int logLifeDays = 3;
		private const string KEY_INSTALL_NAME = @"InstallationDir";
        private const string KEY_INSTALL_PATH = @"Software\Evritra\System Update";
        private const string DEFAULT_KEY_LOG_NAME = @"\Preferences\UCSettings\Log";
		
		private const string LOGS_FOLDER =@"logs\";
		private const string KEY_LOG_NAME ="FileName";
		private const string KEY_LOG_LEVEL="Level";

        private static TvsuLogger instance = null;

		private const string DEF_LOG_NAME="tvsu_log.txt";
		private const string DEF_LOG_LEVEL="Info";
		private readonly string BUILDDATE = "BuildDate";
		private readonly string BUILDVERSION = "Version";
        private readonly string TVSU_BUILD = "Evritra System Update build: ";

		private Telrevex.Util.Log.ILogger logger;
		private string logDir;
		private static string logName;
		private static string logLevel;
		/// <summary>
		/// This is a constructor. It is private because we need to have only one object of this type.
		/// You can get a reference of this from another object...
		/// </summary>
		private TvsuLogger(){
            // The install folder from the registry is joined as plain text, so it must end with a
            // separator. If the value is missing, this becomes a relative logs\ folder.
            logDir = this.GetRegValue(KEY_INSTALL_PATH, KEY_INSTALL_NAME) + LOGS_FOLDER;

			if( !Directory.Exists(logDir) )
			{
				Directory.CreateDirectory(logDir);
			}
			
			// The name must be set before the logger is created, because the file path is built
			// from LogName.
			logName = this.GetCurrentLogName();

            logLevel = this.GetRegValue(KEY_INSTALL_PATH + DEFAULT_KEY_LOG_NAME, KEY_LOG_LEVEL);

			logger = new Telrevex.Util.Log.TelrevexLogger(logDir + LogName);
			
			string buildDate=this.GetRegValue(KEY_INSTALL_PATH, BUILDDATE);
			string buildVersion=this.GetRegValue(KEY_INSTALL_PATH, BUILDVERSION);

		    // LogLevel is already normalised to a Level name, falling back to Info.
		    try
			{
                logger.LogHead(TVSU_BUILD+buildDate+" "+buildVersion);
			    ((TelrevexLogger)logger).CurrentLevel = (Level) Enum.Parse(typeof(Level), LogLevel, false);
			}
			catch(InvalidCastException)
			{
				((TelrevexLogger)logger).CurrentLevel = Level.Info;
			}

			// This runs last because a file that cannot be deleted is reported through the logger
			// built above. Every file in the folder is checked, whatever its name.
			this.RemoveLogFiles();			
		}
	

		/// <summary>
		/// Gets the instance of this logger. Will get the log level from the registry
		/// or from the default value .
		/// This is the recommended method to get a logger.
		/// </summary>
		/// <returns>A reference to a ILogger instance</returns>
        public static TvsuLogger Instance
        {
			// The first access builds the logger. That creates the log folder, opens a new
			// timestamped file and deletes expired files.
			get
			{
                if (instance == null)
                {
                    instance = new TvsuLogger();
                }
				return instance;
			}
		}


		/// <summary>
		/// Gets the name of the log
		/// </summary>
		/// <value>the name of the log file</value>
		public static string LogName{
			get{
				// A null or empty name falls back to tvsu_log.txt.
				if( logName == null || logName == ""){
					return DEF_LOG_NAME;
				}

				return logName;
			}
			set{
				logName = value;
			}
		}

		/// <summary>
		/// Get the log level. 
		/// </summary>
		public static string LogLevel{
			get{
				// A null or empty level becomes Info. Names are matched ignoring case, so "fine"
				// returns "Fine", and an unknown name also gives Info.
				if( logLevel == null || logLevel == "" ){
					logLevel = DEF_LOG_LEVEL;
				}
				try{
					return Enum.Parse( typeof(Level), logLevel, true ).ToString();
				}catch(Exception){
					return Enum.Parse( typeof(Level), DEF_LOG_LEVEL, false ).ToString();
				}
			}
			set{
				logLevel = value;
			}
		}

		/// <summary>
		/// Gets the logger. Recommended to use the Instance method to get this logger
		/// since we can have control of this object. ;-)
		/// </summary>
		public Telrevex.Util.Log.ILogger Logger{
			get{
				return logger;
			}
		}

		/// <summary>
		/// Determines if the log file is expired based on it's creation time
		/// the actiual time and the date LOG_LIFE_DAYS ago
		/// </summary>
		/// <param name="creationTime">File creation time</param>
		/// <returns>true if the file creation time is older than the lifeTime, false if not.</returns>
		private bool isExpired(DateTime creationTime) 
		{
			// A file created exactly three days ago counts as expired, because the comparison
			// includes equality.
			DateTime relativeTime = DateTime.Now.AddDays(logLifeDays * -1);
			return creationTime.CompareTo(relativeTime) <= 0;
		}

		/// <summary>
		/// Removes a log file
		/// </summary>
		/// <param name="logFile">The log file to remove</param>
		private void removeFile(string logFile) 
		{	
			try 
			{
				File.Delete(logFile);
			}
			catch(Exception exc) 
			{
				// Deletion failures are logged, not thrown, so building the logger continues.
				logger.Log(Level.Fine, logFile + " could not be removed", exc);
			}
		}

		/// <summary>
		/// Gets the log file name for the actual log execution
		/// </summary>
		/// <returns>log file name for the actual Tvsu execution</returns>
		private string GetCurrentLogName()
		{
			string logName = this.GetRegValue(KEY_INSTALL_PATH + DEFAULT_KEY_LOG_NAME, KEY_LOG_NAME);

			if( logName == null ){
				logName = DEF_LOG_NAME;
			}

			// A timestamp goes before the first dot so each run writes its own file.
			// "tvsu_log.txt" becomes "tvsu_log_yyMMddHHmmss.txt", and "a.b.txt" becomes
			// "a_<stamp>.b.txt". A name with no dot, or one starting with a dot, gets
			// "_<stamp>.txt" appended, and an empty name gives "_<stamp>.txt".
			int firstDot = logName.IndexOf(".");

            string now = DateTime.Now.ToString("yyMMddHHmmss");

			if( firstDot > 0 )
				logName = logName.Substring(0, firstDot) + "_" + now + logName.Substring(firstDot, logName.Length - firstDot);
			else
				logName = logName + "_" + now + ".txt";
			
			return logName;
		}

		/// <summary>
		/// Removes all the expired log files
		/// </summary>
		private void RemoveLogFiles()
		{
			DirectoryInfo logDirectory = new DirectoryInfo(logDir);
			FileInfo[] files = logDirectory.GetFiles();

			for(int i = 0; i < files.Length; i++)
			{
				if (isExpired(files[i].CreationTime) )
					removeFile(files[i].FullName);
			}
		}

		/// <summary>
		/// Gets the reg value.
		/// </summary>
		/// <param name="keyPath">The registry key path.</param>
		/// <param name="keyName">The registry key name.</param>
		private string GetRegValue(string keyPath,string keyName)
		{
			// This returns null when the key or the value is absent, since either makes a call on
			// null throw here.
			string keyValue=null;
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath);
				keyValue = key.GetValue(keyName).ToString();
			}
			catch(NullReferenceException)
			{
				return null;
			}
			
			return keyValue;
		}


		/// <summary>
		/// Closes the log: use this method when you no longer need the log, e.g. program termination.
		/// </summary>
		public void Close()
		{
			((TelrevexLogger)this.Logger).Dispose();
		}

		/// <summary>
		/// All these methods are just wrappers of the similar methods of the logger in the Telrevex. 
		/// So these are just provided for convinence. Please refer to the documentation of the relevent logger object for usage info. 
		/// You can also use the referece method as tslog.Logger.LogMethod(); this will offer the same level of performance...
		/// In addition to the basic logger methods, we are overlaoding diffrent methods to handle specific scenarios.
		/// </summary>
		public void Info(string message)
		{
			((TelrevexLogger)this.Logger).Log(Level.Info, message,1);
		}

		
		public void Info(string message, Exception inner){
			((TelrevexLogger)this.Logger).Log(Level.Info, message, inner, 1);
		}

		public void Fine(string message)
		{
			((TelrevexLogger)this.Logger).Log(Level.Fine, message,1);
		}

		public void Fine(string message, Exception inner){
			((TelrevexLogger)this.Logger).Log(Level.Fine, message, inner, 1);
		}

		public void Finer(string message)
		{
			((TelrevexLogger)this.Logger).Log(Level.Finer, message,1);
		}

		public void Finer(string message, Exception inner){
			((TelrevexLogger)this.Logger).Log(Level.Finer, message, inner, 1);
		}

		public void Finest(string message)
		{
			((TelrevexLogger)this.Logger).Log(Level.Finest, message,1);
		}

		public void Finest(string message, Exception inner){
			((TelrevexLogger)this.Logger).Log(Level.Finest, message, inner, 1);
		}

		public void Warning(string message)
		{
			((TelrevexLogger)this.Logger).Log(Level.Warning, message,1);
		}

		public void Warning(string message, Exception inner){
			((TelrevexLogger)this.Logger).Log(Level.Warning, message, inner, 1);
		}

		public void Severe(string message)
		{
			((TelrevexLogger)this.Logger).Log(Level.Severe, message,1);
		}

		public void Severe(string message, Exception inner){
			((TelrevexLogger)this.Logger).Log(Level.Severe, message, inner, 1);
		}
	}
}
