using System;
namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// Summary description for UnknownException.
	/// Exception used when a unknown exception ocurr in the loding process of an XML file.
	/// </summary>    
	public class UnknownException:Exception
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public UnknownException():base()
		{	
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">the exception's message
		/// </param>
		public UnknownException(String message):base(message)
		{		
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">the exception's message</param>
		/// <param name="cause">the base exception</param>
		public UnknownException(String message,Exception cause):base(message,cause)
		{
		}
	}
}
