/*
 * Loads the interface language and its string tables once, through a singleton created on first
 * use, and builds paths to language-specific resources under the install directory. The
 * constructor asks LanguageLoader for the active language, either forced by the environment
 * override or worked out from the default language and the mapping file. It then records that
 * language in the environment and loads the untranslated repository, followed by the translated
 * repository for that language. License, welcome and help paths all go through the active
 * language's translated folder. Only Help falls back to the English folder when its file is
 * missing.
 */
using System;
using Telrevex.Nls;
using System.IO;
using System.Resources;
using System.Text;

namespace Tvsu.Nls
{
	public class NlsResources
	{
		private const String ENGLISH_CODE = "EN";
		/// <summary>
		/// Created on the first read of Instance and kept afterwards.
		/// </summary>
		private static NlsResources instance = null;
		private static readonly String 
			translatedFolder = "translated";		
		private static readonly String
			noTranslatedFolder = "noTranslated";
		/// <summary>
		/// Relative to a language folder, giving
		/// resources/translated/&lt;language&gt;/strings/TranslatedResources.rpo.
		/// </summary>
		private static readonly string
			tsFile				= "strings" + Path.DirectorySeparatorChar 
			+ "TranslatedResources.rpo";
		/// <summary>
		/// Resolved under the noTranslated folder, which has no language level.
		/// </summary>
		private static readonly string
			ntsFile			= "strings" + Path.DirectorySeparatorChar 
			+ "NoTranslatedResources.rpo";
		private static readonly string
			licenseFile = "strings" + Path.DirectorySeparatorChar 
			+ "LicenseNotice.txt";
		private static readonly string
			welcomeFile = "strings" + Path.DirectorySeparatorChar 
			+ "welcome.rtf";
		private static readonly string
			welcomeNSFile = "strings" + Path.DirectorySeparatorChar 
			+ "welcomens.rtf";
		private static readonly string
			resourcesDir = Tvsu.Environment.EnvironmentManager.InstallDirectory + 
			Path.DirectorySeparatorChar + "resources";												
		private static readonly string 
			mpFile = Tvsu.Environment.EnvironmentManager.InstallDirectory + 				
			Path.DirectorySeparatorChar + "MappingInterface.xml";
		
		private Telrevex.Nls.LanguageLoader langLoader;		
		private Telrevex.Nls.StringRepository noTranslatedStrings;
		private Telrevex.Nls.StringRepository translatedStrings;	
		private Tvsu.Environment.EnvironmentManager env 
			= Tvsu.Environment.EnvironmentManager.Instance;
		private Tvsu.Util.Log.TvsuLogger tvsuLogger 
			= Tvsu.Util.Log.TvsuLogger.Instance;
		private String activeLanguage;
		/// <summary>
		/// Language code the loader picks for readmes and licenses, exposed as
		/// LanguageForReadmeAndLicense.
		/// </summary>
		private string lps = "";
		
		
		private NlsResources() {
			tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Info, "Starting the instance of NLS@Runtime");
			try 
			{
				
				// A non-empty override is passed to the loader; when it is empty, the shorter
				// constructor without an override is used.
				if (env.LanguageOverride.Length != 0) 
				{					
					langLoader = new Telrevex.Nls.LanguageLoader(
						resourcesDir + Path.DirectorySeparatorChar + 
						translatedFolder,
						mpFile,
						env.DefaultLanguage,
						env.LanguageOverride);
				} 
				else 
				{									
					langLoader = new Telrevex.Nls.LanguageLoader(									
						resourcesDir + Path.DirectorySeparatorChar +
						translatedFolder,
						mpFile,
						env.DefaultLanguage.ToString());
				}

				activeLanguage = langLoader.ActiveLanguage;
				env.ActiveLanguage = langLoader.ActiveLanguage;
				lps =   langLoader.LanguageForReadmeAndLicense;
				
				// Must follow the assignment of activeLanguage, because the translated repository
				// path includes it.
				loadResources();			
			} 			
			catch (Exception e)
			{
				tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Error loading NLS at runtime", e);
				// Language and resource load errors are rethrown as they are. Any other error is
				// wrapped in LanguageNotFoundException, so a load failure leaves the constructor
				// as one of these two types.
				if (e is LanguageNotFoundException || 
					e is ResourceNotLoadedException) {
					throw e;
				} else {
					throw new LanguageNotFoundException (
						"An error occured loading NLS", e);
				}
			}			

			tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Info, 
				"\nThe active language is: " + langLoader.ActiveLanguage + 
				"\nThe default language is: " + langLoader.DefaultLanguage +
				"\nThe OS language is: " + langLoader.OSLanguage +
				"\nThe language loaded type is: " + langLoader.LanguageLoadedType);		
		}

		/// <summary>
		/// Returns an instance of NlsResources
		/// </summary>
		public static NlsResources Instance {
			get {
				// If the constructor throws, instance stays null and the next read tries again.
				if (instance == null) {
					instance = new NlsResources();
				}
				return instance;
			}
		}

		/// <summary>
		/// Get the StringRepository that contains the NLS strings
		/// </summary>
		public StringRepository TranslatedStrings {
			get 
			{
				return translatedStrings;
			}
		}

		/// <summary>
		/// Get the StringRepository that contains the No NLS strings
		/// </summary>
		public StringRepository NoTranslatedStrings {
			get 
			{
				return noTranslatedStrings;
			}
		}
	
		/// <summary>
		/// Get the license text
		/// </summary>
		public String License {
			get 
			{						
				// The file is read again on every get, and the result is null if loading fails.
				return loadLicense(
					resourcesDir + Path.DirectorySeparatorChar + 
					translatedFolder + Path.DirectorySeparatorChar + 
					activeLanguage + Path.DirectorySeparatorChar + 
					licenseFile);
			}
		}

		/// <summary>
		/// Gets the location of the welcome file for preferred language
		/// </summary>
		public String WelcomeText {
			get 
			{
				return resourcesDir + Path.DirectorySeparatorChar + 
					translatedFolder + Path.DirectorySeparatorChar + 
					activeLanguage + Path.DirectorySeparatorChar + 
					welcomeFile;
			}
		}

		/// <summary>
		/// Gets the location of the welcome file for preferred language
		/// </summary>
		public String WelcomeTextNoScheduler {
			get 
			{
				return resourcesDir + Path.DirectorySeparatorChar + 
					translatedFolder + Path.DirectorySeparatorChar + 
					activeLanguage + Path.DirectorySeparatorChar + 
					welcomeNSFile;
			}
		}

		/// <summary>
		/// Gets the help file location for preferred language
		/// </summary>
		public String Help {
			get 
			{			
				// Tries the active language first. If that file is missing, it returns the English
				// path without checking that it exists.
				String helpPath = resourcesDir + Path.DirectorySeparatorChar + 
					translatedFolder + Path.DirectorySeparatorChar + 
					activeLanguage + Path.DirectorySeparatorChar	+ "help" +						 
					Path.DirectorySeparatorChar + env.HelpFileName;
				if (System.IO.File.Exists(helpPath))
					return helpPath;
				else
					return resourcesDir + Path.DirectorySeparatorChar + 
						translatedFolder + Path.DirectorySeparatorChar + 
						ENGLISH_CODE + Path.DirectorySeparatorChar	+ "help" +						 
						Path.DirectorySeparatorChar + env.HelpFileName;
				
			}
		}
		
		/// <summary>
		/// String containing the active language code
		/// </summary>
		public String ActiveLanguage {			
			get {				
				return activeLanguage;
			}
		}

		/// <summary>
		/// String containing the OS language code
		/// </summary>
		public String OsLanguage {
			get {				
				return langLoader.OSLanguage;
			}
		}

		/// <summary>
		/// String containing the readme and license language code
		/// </summary>
		public String LanguageForReadmeAndLicense {			
			get {				
				return lps;
			}
		}

        /// <summary>
        /// this method search for the license replace variable and return the 
        /// value if the license
        /// </summary>
        /// <param name="file"></param>
		/// <returns></returns>
		private String loadLicense (String file) {			
			// Joins the lines with no separator and drops everything from # onward. An empty line
			// becomes two newlines to give a paragraph break, while a line holding only a comment
			// adds nothing.
			StringBuilder licenseBuf = null;
			String licenseString = null;
			try {
				licenseBuf = new StringBuilder ();
				StreamReader reader = new StreamReader (file, Encoding.Default);
				String line = "";		
				int comment;
				while ((line = reader.ReadLine()) != null) {					
					comment = line.IndexOf("#");
					if (line.Equals(""))
						line = System.Environment.NewLine + System.Environment.NewLine;
					if (comment >= 0) {                        
						line = line.Substring (0, comment);											
					}					
					licenseBuf.Append (line);
				}
				reader.Close();
				//Getting the value of the variable in the license.
				String key = null;
				String variable = null;
				// Matches placeholders written as {name} with no whitespace inside. The key is the
				// text between the braces, looked up in the untranslated strings, so {year} gives
				// the key year. The replacement uses the variable and key of the last match.
				System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(licenseBuf.ToString(), "{\\S*}");
				foreach (System.Text.RegularExpressions.Match m in matches) {
					variable = m.Value;
					// A bare {} is too short to yield a key and leaves key unchanged.
					if (variable.Length - 2 > 0) {
						key = variable.Substring(1, variable.Length - 2);
					}
				}
				licenseString = licenseBuf.ToString().Replace(variable, NoTranslatedStrings[key]);
			} catch (Exception e) {
				tvsuLogger.Severe ("Error loading license file", e);
			}
			return licenseString;
		}

		/// <summary>
		/// The translated repository is given the untranslated one, so the untranslated one must be
		/// loaded first.
		/// </summary>
		private void loadResources() {							
			noTranslatedStrings = new StringRepository(
				resourcesDir + Path.DirectorySeparatorChar + 
				noTranslatedFolder + Path.DirectorySeparatorChar + ntsFile);									
			translatedStrings = new StringRepository(
				resourcesDir + Path.DirectorySeparatorChar + 
				translatedFolder + Path.DirectorySeparatorChar + 
				activeLanguage + Path.DirectorySeparatorChar + tsFile, 								
				NoTranslatedStrings);			
		}

		/// <summary>
		/// Stand-alone check that builds the singleton, prints the active language and shows the
		/// license text in a message box.
		/// </summary>
		public static void Main () {
			NlsResources n1 = NlsResources.Instance;
			Console.WriteLine(n1.env.ActiveLanguage);
			System.Windows.Forms.MessageBox.Show(n1.License);			
		}
	}
}
