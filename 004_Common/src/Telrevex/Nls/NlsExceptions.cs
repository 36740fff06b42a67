using System;

namespace Telrevex.Nls
{
	/// <summary>
	/// None of the languages asked for has its resources installed.
	/// </summary>
	public class LanguageNotFoundException : Exception
	{
		public LanguageNotFoundException(string message) : base(message)
		{
		}

		public LanguageNotFoundException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// A resource file could not be read.
	/// </summary>
	public class ResourceNotLoadedException : Exception
	{
		/// <summary>
		/// The only constructor takes the underlying read failure and keeps it as the inner
		/// exception.
		/// </summary>
		public ResourceNotLoadedException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
