using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Telrevex.Nls
{
	/// <summary>
	/// The strings of a resource file (.rpo): UTF-8 lines KEY=value, # for comments.
	/// A key that the file lacks is looked up in the fallback repository, when there is one.
	/// </summary>
	public class StringRepository
	{
		private Hashtable strings = new Hashtable();
		private StringRepository fallback;

		public StringRepository(string file) : this(file, null)
		{
		}

		public StringRepository(string file, StringRepository fallback)
		{
			this.fallback = fallback;
			try
			{
				foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
				{
					// Each line is split at the first '=', so values may contain '='. Lines
					// starting with '#' or '=' (an empty key) are skipped. Keys are trimmed,
					// values are kept as written, and a later duplicate replaces an earlier one.
					int separator = line.IndexOf('=');
					if (!line.TrimStart().StartsWith("#") && separator > 0)
					{
						strings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
					}
				}
			}
			catch (Exception e)
			{
				throw new ResourceNotLoadedException("The resources " + file + " could not be loaded", e);
			}
		}

		public string this[string key]
		{
			get { return GetString(key); }
		}

		/// <returns>the string, or null when neither this repository nor its fallback has the key</returns>
		public string GetString(string key)
		{
			// Hashtable yields null for a missing key, which sends the lookup down the fallback
			// chain.
			string value = (string)strings[key];
			if (value == null && fallback != null)
			{
				value = fallback.GetString(key);
			}
			return value;
		}
	}
}
