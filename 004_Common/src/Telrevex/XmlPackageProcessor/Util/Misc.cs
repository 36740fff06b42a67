using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Telrevex.XmlPackageProcessor.Util
{
	public class Misc
	{
		private Misc()
		{
		}

		/// <summary>
		/// A deep copy of a serializable object, or null for null.
		/// </summary>
		public static object Clone(object source)
		{
			if (source == null)
			{
				return null;
			}
			// Every object reachable from source must be [Serializable], or Serialize throws.
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			formatter.Serialize(stream, source);
			stream.Position = 0;
			return formatter.Deserialize(stream);
		}

		/// <summary>
		/// Whether two arrays hold equal items, in the same order or, when the order does not matter, in any order.
		/// </summary>
		public static bool CompareArrays(object[] first, object[] second, bool sameOrder)
		{
			// A null array throws here.
			if (first.Length != second.Length)
			{
				return false;
			}
			ArrayList remaining = new ArrayList(second);
			for (int i = 0; i < first.Length; i++)
			{
				// In order, item i matches only second[i]. Otherwise each match is removed from
				// remaining, so duplicates count: [a,a,b] against [a,b,b] fails at the second a.
				int index = sameOrder ? (Equals(first[i], second[i]) ? i : -1) : remaining.IndexOf(first[i]);
				if (index < 0)
				{
					return false;
				}
				if (!sameOrder)
				{
					remaining.RemoveAt(index);
				}
			}
			return true;
		}
	}
}
