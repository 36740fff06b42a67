/*
 * Holds the settings needed to install one update, such as its local save path, install and
 * extract command lines, INF file, device descriptors, manufacturer, return-code strings,
 * user-context flag and install type. Each property only reads or writes its own backing field,
 * with no checks.
 */
using System;

using Tvsu.Engine;
using Telrevex.XmlPackageProcessor;
using Telrevex.FileDownloader;

namespace Tvsu.Beans
{
	public class InstallCommands
	{
		public InstallCommands() 
		{}

		/// <summary>
		/// Represents the local path where the files associated with the update
		/// will be saved.
		/// </summary>
		public string LocalPath 
		{
			get 
			{
				return localPath;
			}
			set 
			{
				localPath = value;
			}
		}

		public ReturnCodeType ReturnType 
		{
			get 
			{
				return returntype;
			}
			set 
			{
				
				returntype = value;
			}
		}

		/// <summary>
		/// The getter returns the stored array itself, so changes made through the returned array
		/// are seen by this object.
		/// </summary>
		public string[] DeviceDescriptors 
		{
			get 
			{
				return deviceDesc;
			}
			set 
			{
				deviceDesc = value;
			}
		}

		public string Manufacturer 
		{
			get { return mfg; }
			set { mfg = value; }
		}

		public string InfFile 
		{
			get { return infFile; }
			set { infFile = value; }
		}

		public string InstallCommand 
		{
			get { return installCommand; }
			set { installCommand = value; }
		}

		public string RC 
		{
			get { return rc; }
			set { rc = value; }
		}

		public string RCfailure 
		{
			get { return rcfailure; }
			set { rcfailure = value; }
		}

		public bool UserContext 
		{
			get { return userContext; }
			set { userContext = value; }
		}

		public InstallType Type 
		{
			get { return type; }
			set { type = value; }
		}

        public string ExtractCommand
        {
            get { return extractCommand; }
            set { extractCommand = value; }
        }
		private ReturnCodeType returntype;
		private string extractCommand;
		private string localPath;
		private string installCommand;
		private bool userContext;
		private string infFile;
		private string mfg;
		private string[] deviceDesc;
		/// <summary>
		/// Defaults to unattended until a caller sets Type.
		/// </summary>
		private InstallType type = InstallType.unattended;
		/// <summary>
		/// The two return-code strings start empty, while every other reference field starts null.
		/// </summary>
		private string rc = "";
		private string rcfailure = "";

	}
}
