/*
 * Works on one package descriptor held as a PackageElement: it loads and saves it with XmlEngine
 * at the path in File, validates it against the schema in Schema, and writes each listed file's
 * CRC and size from files found in the descriptor's folder. Setting File records that folder, so
 * File must be set before FillFileInfo or HasRequireFiles is used. The Package property passes
 * values through Misc.Clone on both get and set.
 */
using System.ComponentModel;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;
using Telrevex.XmlPackageProcessor.Util;
using Telrevex.Util.Log;

namespace Telrevex.XmlPackageProcessor
{
	public class PackageProcessor : System.ComponentModel.Component
	{
		private System.ComponentModel.Container components = null;
		private PackageElement package;
		private string file;
		private string path;
		private string schema;
		/// <summary>
		/// Starts as a NullLogger so that logging calls work before Logger is assigned.
		/// </summary>
		private ILogger logger = new Telrevex.Util.Log.NullLogger();

		public PackageProcessor(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		public PackageProcessor()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();

		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		#endregion

		public ILogger Logger
		{
			get { return this.logger; }
			set 
			{ 
				// Assigning also sets the static loggers of XmlEngine, XmlPackageReader and
				// XmlPackageWriter, so the change reaches every other user of those classes in the
				// process.
				if (value == null)
				{
					throw new NullReferenceException("The logger can not be null");
				}
				this.logger = value; 
				XmlEngine.Logger = logger;
				XmlPackageReader.Logger = logger;
				XmlPackageWriter.Logger = logger;
			}
		}

		public PackageElement Package
		{
			get { return (PackageElement) Misc.Clone(this.package); }
			set 
			{
				if (value == null)
				{
					throw new NullReferenceException("The package value is null");
				}
				this.package = (PackageElement) Misc.Clone(value); 
			}
		}

		public string File
		{
			get { return this.file; }
			set
			{
				if (value == null)
				{
					throw new NullReferenceException("The file name is null");
				}
				this.file = value;
				extractPathFromFile();
			}
		}

		public string Schema
		{
			get { return this.schema; }
			set
			{
				if (value == null)
				{
					throw new NullReferenceException("The schema path file is null");
				}
				this.schema = value;
			}
		}

		/// <summary>
		/// Validates again on every read; throws when Schema is unset and gives false when no
		/// package is loaded.
		/// </summary>
		public bool Valid
		{
			get { return validate(); }
		}

		/// <summary>
		/// Reading it changes the package: the CRC and size of every listed file that is found get
		/// written into it.
		/// </summary>
		public bool HasRequireFiles
		{
			get { return fillFilesInfo(); }
		}

		private bool validate()
		{
			if (package == null)
			{
				new NullReferenceException("The package is null");
			}
			if (schema == null)
			{
				throw new NullReferenceException("The schema path file is null");
			}
			logger.Log(Level.Info, "Validating the XML Descriptor " + file + " against the schema " + schema);
			bool validate = false;
			if (package != null)
			{
				validate = XmlEngine.Validate(package.ToString(), schema);
			}
			return validate;
		}

		private void extractPathFromFile()
		{
			if (file != null)
			{
				FileInfo info = new FileInfo(file);
				path = info.Directory.FullName;
			}
		}

		/// <summary>
		/// Checks installers, readmes, licenses and externals in that order; because of &amp;&amp;,
		/// once one list reports a missing file the later lists are not filled. A package without a
		/// Files section counts as complete.
		/// </summary>
		private bool fillFilesInfo()
		{
			bool hasAllFiles = true;

			if (package == null)
			{
				return false;
			}
			if (package.Files != null)
			{
				hasAllFiles = hasAllFiles && fillFileInfoFromList(package.Files.Installers);
				hasAllFiles = hasAllFiles && fillFileInfoFromList(package.Files.Readmes);
				hasAllFiles = hasAllFiles && fillFileInfoFromList(package.Files.Licenses);
				hasAllFiles = hasAllFiles && fillFileInfoFromList(package.Files.Externals);
			}
			
			return hasAllFiles;
		}

		private bool fillFileInfoFromList(FileList list)
		{
			bool result = true;

			if (list != null)
			{
				foreach (FileElement file in list)
				{
					// Short-circuits: after the first missing file the rest of this list is left
					// unfilled.
					result = result && FillFileInfo(file);
				}
			}
			return result;
		}

		/// <summary>
		/// Load the package from the "file" field
		/// </summary>
		public void LoadFromFile()
		{
			if (file == null)
			{
				new NullReferenceException("The file name is null");
			}
			logger.Log(Level.Info, "Loading XML Descriptor from " + file);
			// On any load error the package becomes null and the error is only logged, so Valid
			// and HasRequireFiles then give false.
			try
			{
				package = XmlEngine.LoadPackage(file);
				logger.Log(Level.Info, "XML Descriptor loaded");
			}
			catch (Exception e)
			{
				package = null;
				logger.Log(Level.Severe, "Error loading the XML Descriptor", e);
				
			}
		}

		/// <summary>
		/// Save the package to the "file" field
		/// </summary>
		public void SaveToFile()
		{
			if (file == null)
			{
				new NullReferenceException("The file name is null");
			}
			logger.Log(Level.Info, "Saving XML Descriptor to " + file);
			XmlEngine.SavePackage(package, file);
			logger.Log(Level.Info, "XML Descriptor saved");
		}

		public bool FillFileInfo(FileElement fileElement)
		{
			if (fileElement != null && fileElement.Name != null)
			{
				// Names are joined to the descriptor's folder with a backslash, e.g. folder C:\pkg
				// and name setup.exe give C:\pkg\setup.exe; the stored CRC is the file's SHA-1.
				string filename = this.path + @"\" + fileElement.Name;
				if (FileManager.FileExists(filename))
				{
					fileElement.CRC = FileManager.GetSHA1(filename);
					fileElement.Size = FileManager.GetSize(filename);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks if the descriptor is valid against a validation file.
		/// </summary>
		/// <param name="descriptorPath">The URL to the XML Descriptor file.</param>
		/// <param name="schemaPath">The URL to the validation file.</param>
		/// <returns>true if the descriptor is valid, otherwise false.</returns>
		public static bool ValidateDescriptor(string descriptorPath, string schemaPath)
		{
			XmlTextReader descriptorReader = new XmlTextReader(descriptorPath);
			// A null resolver keeps the reader from fetching external resources, such as a DTD,
			// while the descriptor is validated.
			descriptorReader.XmlResolver = null;
			return XmlEngine.Validate(descriptorReader, schemaPath);
		}
	}
}
