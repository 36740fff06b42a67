using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Telrevex.Util.Log;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Loads, saves and validates package descriptors (and other XML files against their schema).
	/// </summary>
	public class XmlEngine
	{
		private static ILogger logger = new NullLogger();

		private XmlEngine()
		{
		}

		public static ILogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}

		public static PackageElement LoadPackage(string file)
		{
			return XmlPackageReader.Read(file);
		}

		public static void SavePackage(PackageElement package, string file)
		{
			XmlPackageWriter.Write(package, file);
		}

		/// <summary>
		/// Validates an XML text against a schema file.
		/// </summary>
		public static bool Validate(string xml, string schemaFile)
		{
			XmlTextReader reader = new XmlTextReader(new StringReader(xml));
			// With no resolver, no DTD or external entity is fetched before validation.
			reader.XmlResolver = null;
			return Validate(reader, schemaFile);
		}

		/// <summary>
		/// Validates the XML of a reader against a schema file, and closes the reader.
		/// </summary>
		/// <returns>true if the XML is well formed and valid</returns>
		public static bool Validate(XmlTextReader xml, string schemaFile)
		{
			bool valid = true;
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.ValidationType = ValidationType.Schema;
				// The target namespace is taken from the schema itself. A missing or bad schema
				// file throws, and the catch below turns that into false.
				settings.Schemas.Add(null, schemaFile);
				// With a handler attached, schema errors do not throw. Reading goes on, so every
				// error is logged.
				settings.ValidationEventHandler += delegate(object sender, ValidationEventArgs e)
				{
					logger.Log(Level.Severe, "The XML is not valid against " + schemaFile + ": " + e.Message);
					valid = false;
				};
				XmlReader reader = XmlReader.Create(xml, settings);
				// Validation errors surface only as nodes are read, so the loop reads to the end.
				while (reader.Read())
				{
				}
			}
			catch (Exception e)
			{
				logger.Log(Level.Severe, "The XML could not be validated against " + schemaFile, e);
				valid = false;
			}
			finally
			{
				// The reader is closed even on failure, so a caller cannot reuse it.
				xml.Close();
			}
			return valid;
		}
	}
}
