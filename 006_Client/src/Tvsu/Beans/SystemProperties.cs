/*
 * Carries three strings about the machine: Os, OsLanguage and Mtm, each a plain get/set property
 * with no validation.
 */
namespace Tvsu.Beans
{
	/// <summary>
	/// Returns the system properties.
	/// </summary>
	public class SystemProperties
	{
		public SystemProperties()
		{
		}

		public string Os
		{
			get { return os; }
			set { os = value; } 
		}

		public string OsLanguage
		{
			get { return osLanguage; }
			set { osLanguage = value; } 
		}

		public string Mtm
		{
			get { return mtm; }
			set { mtm = value; } 
		}


		private string os;
		private string osLanguage;
		private string mtm;

	}
}
