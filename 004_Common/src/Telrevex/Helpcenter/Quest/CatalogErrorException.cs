using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// Thrown when the catalog of the help center, or its descriptor, is not valid
	/// </summary>
	public class CatalogErrorException: Exception
	{
		public CatalogErrorException(){}

		public CatalogErrorException(string msg): base(msg){}

		/// <summary>
		/// Keeps the underlying failure as InnerException.
		/// </summary>
		public CatalogErrorException(string msg, Exception inner): base(msg, inner){}
	}
}
