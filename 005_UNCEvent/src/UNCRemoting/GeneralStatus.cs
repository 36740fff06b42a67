/*
 * Base result for remote requests: a success flag, false until set, and the path the request
 * concerned.
 */
namespace UNCRemoting
{
	using System;

	/// <summary>
	/// Summary description for GeneralStatus.
	/// </summary>
	[Serializable]
	public class GeneralStatus
	{
		bool isSuccess=false;
		string path=string.Empty;
		public GeneralStatus()
		{
		}
		public bool IsSuccess
		{
			set{isSuccess=value;}
			get{ return isSuccess;}
		}

		public string Path
		{
			set{path=value;}
			get{return path;}
		}

	}
}
