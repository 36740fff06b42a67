using System;
using System.IO;
using System.Security.Cryptography;

namespace Telrevex.Util
{
	/// <summary>
	/// Checksums of files, as hexadecimal strings.
	/// </summary>
	public class CrcGenerator
	{
		private CrcGenerator()
		{
		}

		/// <summary>
		/// The CRC of the files of the packages: their SHA-1.
		/// </summary>
		public static string GetCrc(string path)
		{
			// Compared values must be computed with SHA-1 too; a checksum from another algorithm
			// never matches.
			return GetHash(SHA1.Create(), path);
		}

		/// <summary>
		/// The SHA-256 of a file (XML descriptors and catalogs).
		/// </summary>
		public static string GetSHA256Hash(string path)
		{
			return GetHash(SHA256.Create(), path);
		}

		private static string GetHash(HashAlgorithm algorithm, string path)
		{
			// FileMode.Open throws when the file is missing; FileShare.Read lets other readers in
			// but refuses writers while hashing.
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// Upper-case hex without separators: bytes 0A FF give "0AFF". SHA-1 gives 40
				// characters, SHA-256 gives 64.
				return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "");
			}
		}
	}
}
