/*
 * Holds the settings for one manual install step: an install command, its install type, whether it
 * runs in the user's context, an extract command and a return code. Each member is a plain get/set
 * property over a private field, with no validation and no rule tying the fields together.
 */
using System;
using Telrevex.XmlPackageProcessor;
using Tvsu.Util.Log;

namespace Tvsu.Beans
{
    public class ManualInstallCommands
    {
		private string manualInstallCommand;
		private ManualInstallType type;
		private bool userContext = false;
		private string extractCommand;
		/// <summary>
		/// Starts at -1 and keeps that value until a caller assigns RC, just as userContext stays
		/// false until set.
		/// </summary>
		private int rc = -1;

        public ManualInstallCommands()
        {
        }

        public string ManualInstallCommand
        {
            get
            {
                return manualInstallCommand;
            }
            set
            {
                manualInstallCommand = value;
            }
		}

        public ManualInstallType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
		public int RC
		{
			get{return this.rc;}
			set{this.rc = value;}

		}
		public bool UserContext
		{
			get{return this.userContext;}
			set{this.userContext = value;}
		}

		public string ExtractCommand
		{
			get{ return this.extractCommand ;}
			set{ this.extractCommand = value;}
		}
    }
}
