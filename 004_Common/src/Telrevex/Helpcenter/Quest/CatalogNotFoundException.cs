using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// Thrown when the catalog of the help center, or its descriptor, can not be downloaded
	/// </summary>
	public class CatalogNotFoundException: Exception
	{
		public CatalogNotFoundException(){}

		public CatalogNotFoundException(string msg): base(msg){}

		/// <summary>
		/// Keeps the underlying failure as InnerException.
		/// </summary>
		public CatalogNotFoundException(string msg, Exception inner): base(msg, inner){}
	}
}
