using System;
using System.Collections;
using System.IO;

namespace Telrevex.WindowsInstaller
{
	/// <summary>
	/// Reads the hardware ids of a driver's INF file: the [Manufacturer] section names, for each
	/// manufacturer, its models sections (the name, then the platforms that decorate it: Models.NTamd64),
	/// whose lines are "device description = install section, hardware id[, compatible ids]".
	/// %name% tokens are taken from the [Strings] section.
	/// </summary>
	public class INFParser
	{
		private string hardwareID = string.Empty;

		/// <param name="infFile">The INF file</param>
		/// <param name="manufacturer">The manufacturer whose devices are read; null or empty for all of them</param>
		/// <param name="deviceDescriptors">The descriptions of the devices whose ids are read; null or empty for all of them</param>
		public INFParser(string infFile, string manufacturer, string[] deviceDescriptors)
		{
			Hashtable sections = ReadSections(infFile);
			Hashtable strings = new Hashtable();
			foreach (string[] entry in Lines(sections, "strings"))
			{
				// Keys are lower-cased because Resolve looks names up in lower case. A repeated
				// key overwrites the earlier one.
				strings[entry[0].ToLower()] = entry[1];
			}

			ArrayList ids = new ArrayList();
			foreach (string[] mfg in Lines(sections, "manufacturer"))
			{
				if (manufacturer != null && manufacturer.Length > 0 &&
					string.Compare(Resolve(mfg[0], strings), manufacturer, true) != 0)
				{
					continue;
				}
				// A value of "Models, NTamd64, NTx86" yields the sections Models, Models.NTamd64
				// and Models.NTx86.
				string[] models = Resolve(mfg[1], strings).Split(',');
				ArrayList modelSections = new ArrayList();
				modelSections.Add(models[0].Trim());
				for (int i = 1; i < models.Length; i++)
				{
					modelSections.Add(models[0].Trim() + "." + models[i].Trim());
				}
				foreach (string section in modelSections)
				{
					// Section names are stored lower-cased, and a missing section gives an empty
					// list.
					foreach (string[] device in Lines(sections, section.ToLower()))
					{
						// values[0] is the install section and values[1] the hardware id;
						// compatible ids are ignored. Lines without a comma are skipped.
						string[] values = device[1].Split(',');
						if (values.Length < 2 || !IsListed(Resolve(device[0], strings), deviceDescriptors))
						{
							continue;
						}
						string id = Resolve(values[1], strings);
						// Empty ids and case-sensitive duplicates across sections are dropped, and
						// first-seen order is kept.
						if (id.Length > 0 && !ids.Contains(id))
						{
							ids.Add(id);
						}
					}
				}
			}
			hardwareID = string.Join(",", (string[])ids.ToArray(typeof(string)));
		}

		/// <summary>
		/// The hardware ids found, separated by commas
		/// </summary>
		public string HardwareID
		{
			get { return hardwareID; }
		}

		private static bool IsListed(string description, string[] deviceDescriptors)
		{
			if (deviceDescriptors == null || deviceDescriptors.Length == 0)
			{
				return true;
			}
			foreach (string listed in deviceDescriptors)
			{
				// Matching is case-insensitive, and each listed description is trimmed.
				if (string.Compare(description, listed.Trim(), true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unquotes a value and replaces its %name% tokens
		/// </summary>
		private static string Resolve(string value, Hashtable strings)
		{
			value = value.Trim().Trim('"');
			// Only a value that is a whole token is replaced; "%%" stays literal. An unknown name
			// is returned as the token itself.
			if (value.Length > 2 && value.StartsWith("%") && value.EndsWith("%"))
			{
				string text = strings[value.Substring(1, value.Length - 2).ToLower()] as string;
				if (text != null)
				{
					return text.Trim().Trim('"');
				}
			}
			return value;
		}

		private static IList Lines(Hashtable sections, string name)
		{
			IList lines = sections[name] as IList;
			return lines == null ? new ArrayList() : lines;
		}

		/// <summary>
		/// Reads the "key = value" lines of each section, by the section's lower-cased name
		/// </summary>
		private static Hashtable ReadSections(string infFile)
		{
			Hashtable sections = new Hashtable();
			ArrayList current = null;
			foreach (string raw in File.ReadAllLines(infFile))
			{
				// Everything from the first ';' is cut, even inside quotes.
				int comment = raw.IndexOf(';');
				string line = (comment >= 0 ? raw.Substring(0, comment) : raw).Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					current = new ArrayList();
					sections[line.Substring(1, line.Length - 2).Trim().ToLower()] = current;
				}
				else if (current != null && line.IndexOf('=') > 0)
				{
					int equal = line.IndexOf('=');
					current.Add(new string[] { line.Substring(0, equal).Trim(), line.Substring(equal + 1).Trim() });
				}
			}
			return sections;
		}
	}
}
