using System.IO;
using Telrevex.Util;

namespace Telrevex.XmlPackageProcessor.Util
{
	/// <summary>
	/// What the package processor needs to know of the files of a package.
	/// </summary>
	public class FileManager
	{
		private FileManager()
		{
		}

		public static bool FileExists(string file)
		{
			return File.Exists(file);
		}

		public static string GetSHA1(string file)
		{
			// Returns whatever CrcGenerator.GetCrc gives for the file. The descriptor stores it as
			// crc.
			return CrcGenerator.GetCrc(file);
		}

		public static long GetSize(string file)
		{
			return new FileInfo(file).Length;
		}
	}
}
