using System;
using System.Collections;
using Tvsu.Engine.Process;

namespace Tvsu.Engine.Task
{
	/// <summary>
	/// Downloads the readme or the license files of the updates of the request
	/// </summary>
	public class DocsDownloadTask: Task
	{
		private readonly String NAME = "DocsDownloadTask";

		/// <param name="ignoreCRCSize">"YES" when the files are not checked against their CRC</param>
		public DocsDownloadTask(string ignoreCRCSize)
		{
			ProcessList = new ArrayList();
			// Only "YES" turns the check off; any other value keeps it.
			ProcessList.Add(new FileDownloaderProcess(null, !Telrevex.Util.StringUtilities.Compare(ignoreCRCSize, "YES", true)));
			// Readme is the default; setting Readme to false switches to license files.
			Readme = true;
		}

		/// <summary>
		/// Whether the readme files are downloaded (else the license files)
		/// </summary>
		public bool Readme
		{
			// Read from the session state, so any other state set on the session makes this false.
			get { return Session.SessionState == Engine.Session.State.VIEW_README; }
			set { Session.SessionState = value ? Engine.Session.State.VIEW_README : Engine.Session.State.VIEW_LICENSE; }
		}

		public override string Name
		{
			get
			{
				return NAME;
			}
		}

		public override void PreTask()
		{
		}

		public override void PostTask()
		{
		}
	}
}
