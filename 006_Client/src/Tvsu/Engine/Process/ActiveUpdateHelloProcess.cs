using System;
using Tvsu.Sdk.Event;
using Tvsu.Util.Log;
using Telrevex.Util.Log;
using Egather = Tvsu.Egather;
using Environment = Tvsu.Environment;
using Mapping = Telrevex.Mapping;
using Registry = Telrevex.Util.RegistryUtilities;
using Runtime = System.Runtime;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using Telrevex.Mapping;
using Telrevex.XmlPackageProcessor;


namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Class that performs the hello interaction with Quest.
	/// </summary>
	public class ActiveUpdateHelloProcess : AbstractProcess
	{
		#region Constants
        //The name of the process
		private const string PROCESS_NAME = "ActiveUpdateHelloProcess";
		private const string GROUP_PROCESS_NAME = "ActiveUpdateHelloGroup";
        //Registry key for language and locale info
        private const string INTERNATIONAL_KEY = @"Control Panel\International";
        //Registry value for language
        private const string SLANGUAGE_VALUE = "sLanguage";
        //Total number of milestones in this process
        private const int TOTAL_MILESTONES = 13;
        //Text considered to show error in hello
        private const string INVALID_MTM_TEXT = "INVALID";


		#endregion
		#region Attributes

        // Flag used to indicate if the user cancelled the process
		private bool cancel = false;

		private int milestones = 0;
		private TvsuLogger logger = TvsuLogger.Instance;
		private static Environment.EnvironmentManager em = Environment.EnvironmentManager.Instance;
		
		private static readonly string PROPERTIES_FILE = Environment.EnvironmentManager.InstallDirectory + @"test.properties";
        private static readonly char[] PROPERTIES_PAIR_DELIMITER = { '=' };
        /// <summary>
        /// If InstallDirectory already ends with a backslash, the join yields a doubled separator,
        /// and Replace collapses it back to one.
        /// </summary>
        private static readonly string MAPPING_INTERFACE_FILE = (Environment.EnvironmentManager.InstallDirectory + @"\MappingInterface.xml").Replace(@"\\", @"\");
		#endregion
        #region Strings for Native LCID
        [DllImportAttribute("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetSystemDefaultUILanguage();

        /// <summary>
        /// Unicode is required so the StringBuilder is marshalled as UTF-16 for this wide-character
        /// API.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetSystemPreferredUILanguages(
                                        uint dwFlags,
                                        ref ulong pulNumLanguages,
                                         StringBuilder pwszLanguagesBuffer,
                                        ref ulong pcchLanguagesBuffer);
        #endregion
        #region Constructors

        /// <remarks>
        /// Default constructor for the class.
        /// </remarks>
		public ActiveUpdateHelloProcess()
		{
               
		}
		#endregion
		#region Implementation of IProcess
		/// <summary>
		/// Gets a IEvent that sends the current progress
		/// </summary>
		public override Tvsu.Sdk.Event.IEvent progress
		{
			
			get
			{
				CommonProcessEvent progressEvent = new CommonProcessEvent();
				progressEvent.ProcessName = this.processName;
				progressEvent.GroupProcessName = this.GroupProcessName;

				if(milestones == TOTAL_MILESTONES)
				{
					progressEvent.Progress = 100;
					return progressEvent;
				}

				// Truncates toward zero, so 4 of 13 milestones gives (int)(4/13*100) = 30. The
				// check above makes completion report exactly 100.
				progressEvent.Progress = (int)((((double)milestones)/TOTAL_MILESTONES)*100);
				return progressEvent;
			
			}
		}
		/// <summary>
		/// Does all the preprocess.
		/// </summary>
		public override void PreProcess()
		{

		}
		
		/// <summary>
		/// Does the post process for the AbstractProcess...
		/// </summary>
		public override void PostProcess()
		{
            
		}
		
		/// <summary>
		/// Starts the process. Does all the process.
		/// </summary>
        
		/// <exception cref="EgatherException">Thrown when there is a problem either while executing or parsing the eGatherMinimal</exception>
		/// <exception cref="MappingInterfaceException">Thrown an error while using the Mapping Interface</exception>
		/// <exception cref="HelloProcessException">Thrown when there was an error for the hello proccess while using the Mapping Interface</exception>
		public override void Start()
		{
			// Checked before any work, so a cancel issued before Start throws here immediately.
			this.IsProcessCancelled();
            logger.Logger.Log(Level.Info, "ActiveUpdateHelloProcess Started");
			Egather.EgatherParser eg = null;

			
			try
			{
				milestones++;
                    eg = Tvsu.Egather.EgatherManager.EgatherMinimal;

				this.IsProcessCancelled();
			} 
			catch (Exception e) 
			{
				// Cancellation is rethrown unwrapped so callers can tell it apart from a failure.
				// Every other error is wrapped as EgatherException.
				if(e is UserCancelException)
				{
					throw e;
				}
				logger.Logger.Log(Level.Severe, "Error getting the Egather parser", e);
				throw new EgatherException("Error getting the Egather parser", e);
			}

			string QESupOS = null;
			string QESupLang = null;	
			string IFMOS = null;
			string IFMLangPartner = null;
			string IFMLangNative = null;
			string MTM = null;
		

			try
			{
				this.IsProcessCancelled();
				MappingParser mp = null;
				OSeGatherer osEg;

				try 
				{
					mp = new MappingParser(MAPPING_INTERFACE_FILE);
					milestones++;

					osEg = new OSeGatherer();
				} 
				catch (Exception hexc)
				{
					logger.Logger.Log(Level.Severe, "A MappingInterface exception was generated", hexc);
					throw new MappingInterfaceException("Error in the ActiveUpdateHelloProcess while using the MappingInteface", hexc);
				} 

                // Set up our internal variables needed for data
				try
				{
					milestones++;

					// osEg gets its OS here and is then the key into mp.OSs below, so this step
					// must come before the lookups.
					osEg.OSTvtia = eg.OS;
					MTM = eg.MTM;
					logger.Logger.Log(Level.Info, "MTM received from eGather: " + ((MTM==null)?"NULL":MTM));
					// Null, blank or "INVALID" (in any case, with surrounding spaces) all become
					// an empty string. Anything else is trimmed and upper-cased with the invariant
					// culture, so the result doesn't depend on the user's locale.
					if(MTM == null || MTM.Trim()== String.Empty || MTM.ToUpper(CultureInfo.InvariantCulture).Trim()==INVALID_MTM_TEXT) 
					{
						MTM = String.Empty;
					}
					else
					{
						MTM = MTM.ToUpper(CultureInfo.InvariantCulture).Trim();	
					}
				}
				catch (Exception e )
				{
					logger.Logger.Log(Level.Severe, "An error occurred while accessing the egather minimal parser", e);
                    throw new EgatherException("An error occurred while accessing the eGather minimal parser properties", e);
				}

				try
				{
					// The OS lookups are keyed by osEg, and the language lookups by the HKCU
					// sLanguage value read on each access. Any exception here becomes
					// MappingInterfaceException.
					milestones++;

                    //Quest OS
					QESupOS = mp.OSs[osEg].OSQuest;
                    //IFM PCD OS
                    IFMOS = mp.OSs[osEg].OSPCDPackSpec;
                    //Quest language
					QESupLang = mp.Languages[InternationalValue].Quest;
                    // IFM language
                    IFMLangPartner = mp.Languages[InternationalValue].LPS;

                    // Queried fresh on every access. If the system query fails, this is the
                    // NativeLanguage name for ID 0.
                    IFMLangNative = NativeValue;
				}
				catch (Exception e)
				{
					logger.Logger.Log(Level.Severe, "An error occurred while using the MappingParser", e);
					throw new MappingInterfaceException("Error getting MappingParser properties", e);
                }
			} 
			catch (Exception exc)
			{
				// The inner EgatherException and MappingInterfaceException are wrapped again here.
				// Callers therefore get HelloProcessException with the specific exception as its
				// inner one, while cancellation still passes through unwrapped.
				if(exc is UserCancelException)
				{
					throw exc;
				}
				logger.Logger.Log(Level.Severe, "A value could not be mapped when using the MappingParser or eGather execution failed", exc);
                throw new HelloProcessException("A fatal error occurred while in the ActiveUpdateHelloProcess", exc);
			}

			// At this point, we should have all the values
			// set it to 11, since all the rest are done and need
			// to be set in the EnvironmentManager and make our last milestones
			// which is 13 when this process completes.

			milestones = 11;
			this.IsProcessCancelled();

            logger.Logger.Log(Level.Info, "Data to be set in the Environment Manager to use with Quest: " +
                System.Environment.NewLine + "QOS (Quest OS): " + QESupOS +
                System.Environment.NewLine + "QOSLang (Quest language): " + QESupLang + System.Environment.NewLine +
                "MTM: " + MTM);
			try
			{
				// The six values are assigned one by one. If one assignment throws, the ones
				// before it stay set.
				milestones++;
                //Use quest values
				em.QOS = QESupOS;
				em.QOSLang = QESupLang;
				em.MTM = MTM;
                //Use IFM values
                em.NLSOS = IFMOS;
                em.NLSOSLang = IFMLangPartner;
                em.NLSOSNLang = IFMLangNative;
                this.IsProcessCancelled();
			}
			catch(Exception e)
			{
				if(e is UserCancelException)
				{
					throw e;
				}
				logger.Logger.Log(Level.Severe, "Can't set Quest values in the Environment Manager", e);
				throw new HelloProcessException("An error occurred while setting the Quest values in the Environment Manager", e);
			}
			
			// Set to the total so progress reports 100 only after every value has reached the
			// EnvironmentManager.
			milestones = TOTAL_MILESTONES;
			this.IsProcessCancelled();

		}


		/// <summary>
		/// Cancels the Hello process
		/// </summary>
		public override void Cancel()
		{
			// Only sets the flag. Start notices it at its next IsProcessCancelled checkpoint, so
			// the work already between checkpoints still runs.
			this.cancel = true;
		}

		/// <summary>
		/// Checks to see if the user cancelled this process.
		/// If true, then it throws a user cancel exception.
		/// </summary>
		/// <exception cref="UserCancelException">Thrown when the user cancels this process, based on the flag: cancel.</exception>
		private void IsProcessCancelled()
		{
			if(this.cancel)
			{
                // The milestone count is logged to show how far the process got before the cancel.
                logger.Logger.Log(Level.Fine, "The user cancelled the Hello Process. " + milestones);
				throw new UserCancelException();
			}
		}

		/// <summary>
		/// Gets the name of this process
		/// </summary>
		public override string processName
		{
			get{return ActiveUpdateHelloProcess.PROCESS_NAME;}
		}

		/// <summary>
		/// Gets the group process name.
		/// </summary>
		public override string GroupProcessName
		{
			get{return GROUP_PROCESS_NAME;}
        }

        /// <summary>
        /// Gets the International value from the registry
        /// </summary>
        private static string InternationalValue
        {
            get 
            {
                // Read from the current user's hive on every access. The result is used as the key
                // into the mapping's language table.
                return Telrevex.Util.RegistryUtilities.ReadSZ(
                    Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_CURRENT_USER,
                    INTERNATIONAL_KEY,
                    SLANGUAGE_VALUE);
            }
        }
        #endregion
        #region Strings for Native LCID
        /// <summary>
        /// Gets the Native Lang ID from the registry
        /// </summary>
        private static string GetNativeLCID()
        {
            #region definition for API 'GetSystemPreferredUILanguages'
            int iLCID = 0;
            const uint MUI_LANGUAGE_ID = 0x4;     // Use traditional language ID convention
            const uint MUI_SYSTEM_LANGUAGES = 0x400;    // query the system LCID, default is user UI LCID
            StringBuilder pwszLanguagesBuffer = new StringBuilder(1024);
            ulong pulNumLanguages = 0;
            // The size is given in characters and must match the StringBuilder capacity of 1024.
            // The API updates both refs with what it actually wrote.
            ulong pcchLanguagesBuffer = 1024;
            string nativeLCID = string.Empty;
            #endregion
            //When OS below VISTA,call API 'GetSystemDefaultUILanguage' to get Native Language ID;
            if (System.Environment.OSVersion.Version.Major < 6)
            {
                // Keeps only the low 16 bits of the result, e.g. 0x12340409 & 0xFFFF = 0x0409 =
                // 1033. It is formatted in decimal and parsed straight back.
                nativeLCID = (GetSystemDefaultUILanguage() & 0x0000ffff).ToString();
                iLCID = int.Parse(nativeLCID);
                Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Level.Fine, "Get Native Language ID successfully, the LCID is:" + nativeLCID);
            }
            else //When OS is above VISTA, call API 'GetSystemPreferredUILanguages' to get Native Language ID
            {
                try
                {
                    // MUI_LANGUAGE_ID asks for hexadecimal IDs rather than names, which is why the
                    // buffer is parsed with base 16 below. Only the first entry of the returned
                    // list reaches the StringBuilder.
                    if (GetSystemPreferredUILanguages(MUI_LANGUAGE_ID | MUI_SYSTEM_LANGUAGES, ref pulNumLanguages,
                        pwszLanguagesBuffer, ref pcchLanguagesBuffer))
                    {
                        nativeLCID = pwszLanguagesBuffer.ToString();
                        iLCID = Convert.ToInt32(nativeLCID, 16);
                        Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Level.Fine, "Get Native Language ID successfully, the LCID is:" + pwszLanguagesBuffer.ToString());
                    }
                    else
                    {
                        // iLCID stays 0 on this path.
                        Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Level.Warning, "Get Native Language ID failed, the error code is:" + Marshal.GetLastWin32Error().ToString());
                    }
                }
                catch (Exception exp)
                {
                    // A parse failure also lands here and leaves the ID at 0.
                    Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Level.Severe, "An exception is occurred when get native language ID, the exception message is: " + exp.Message, exp);
                    iLCID = 0;
                }
            }

            // An ID not defined in NativeLanguage is not rejected; ToString then returns its
            // decimal digits instead of a name.
            NativeLanguage nativeName = (NativeLanguage)iLCID;

            return nativeName.ToString();
        }

        private static string NativeValue
        {
            get
            {
                return GetNativeLCID();
            }
        }
#endregion

		private static void Main() 
		{
			Console.WriteLine(InternationalValue);
			Console.WriteLine(NativeValue);
			ActiveUpdateHelloProcess h = new ActiveUpdateHelloProcess();
			h.PreProcess();
			h.Start();
			h.PostProcess();
		}
	}
}
