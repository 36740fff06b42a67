using System;
using System.Globalization;
using System.IO;
using Telrevex.Mapping;

namespace Telrevex.Nls
{
	/// <summary>
	/// Chooses the language of the application among those whose resources are installed
	/// (the folders of the translated resources directory, named by their NLS code): the override
	/// if one is given, else the language of the system (its TLA mapped to an NLS code by the
	/// mapping interface file), else the default language.
	/// </summary>
	public class LanguageLoader
	{
		private const string OVERRIDE = "Override";
		private const string OS = "OS";
		private const string DEFAULT = "Default";

		private string activeLanguage;
		private string languageForReadmeAndLicense;
		private string defaultLanguage;
		private string osLanguage;
		private string languageLoadedType;

		public LanguageLoader(string directory, string mappingFile, string defaultLanguage) : this(directory, mappingFile, defaultLanguage, "")
		{
		}

		public LanguageLoader(string directory, string mappingFile, string defaultLanguage, string languageOverride)
		{
			this.defaultLanguage = defaultLanguage;
			// The Windows three-letter name, e.g. "ENU", used as the TLA key into the mapping
			// file.
			osLanguage = CultureInfo.InstalledUICulture.ThreeLetterWindowsLanguageName;
			// Stays the default struct, with NLS null, when the mapping has no entry for this
			// language or the path is null. Installed then skips the OS step. Other parse errors,
			// such as a missing file, propagate.
			Telrevex.Mapping.Language osMapping = new Telrevex.Mapping.Language();
			try
			{
				osMapping = new MappingParser(mappingFile).Languages[osLanguage];
			}
			catch (NullReferenceException)
			{
			}

			if (Installed(directory, languageOverride))
			{
				// An override names the resource folder directly and also serves as the readme and
				// license code.
				Load(languageOverride, languageOverride, OVERRIDE);
			}
			else if (Installed(directory, osMapping.NLS))
			{
				Load(osMapping.NLS, osMapping.LPS, OS);
			}
			else if (Installed(directory, defaultLanguage))
			{
				Load(defaultLanguage, defaultLanguage, DEFAULT);
			}
			else
			{
				throw new LanguageNotFoundException("No resources in " + directory + " for the languages " + languageOverride + ", " + osMapping.NLS + ", " + defaultLanguage);
			}
		}

		/// <summary>
		/// Null or empty never counts as installed, so the empty override from the short
		/// constructor falls through to the next choice.
		/// </summary>
		private static bool Installed(string directory, string language)
		{
			return language != null && language.Length > 0 && Directory.Exists(Path.Combine(directory, language));
		}

		private void Load(string language, string readmeAndLicenseLanguage, string loadedType)
		{
			activeLanguage = language;
			languageForReadmeAndLicense = readmeAndLicenseLanguage;
			languageLoadedType = loadedType;
		}

		/// <summary>
		/// The NLS code of the language chosen.
		/// </summary>
		public string ActiveLanguage
		{
			get { return activeLanguage; }
		}

		/// <summary>
		/// The code of the readmes and licenses of the packages (LPS) for the language chosen.
		/// </summary>
		public string LanguageForReadmeAndLicense
		{
			get { return languageForReadmeAndLicense; }
		}

		public string DefaultLanguage
		{
			get { return defaultLanguage; }
		}

		/// <summary>
		/// The system UI language, as its three letter abbreviation (TLA).
		/// </summary>
		public string OSLanguage
		{
			get { return osLanguage; }
		}

		/// <summary>
		/// How the language was chosen: Override, OS or Default.
		/// </summary>
		public string LanguageLoadedType
		{
			get { return languageLoadedType; }
		}
	}
}
