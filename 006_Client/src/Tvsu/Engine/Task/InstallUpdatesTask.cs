/*
 * Sets up the installation step of a session as two processes: a file downloader followed by a
 * package installer. Before it runs, it copies the request and deferred lists into the session.
 * When InstallDeferred is set, it drops the downloader so only the installer runs.
 */
using System;
using System.Collections;
using Telrevex;
using Tvsu.Engine;
using Tvsu.Engine.Process;
using Tvsu.Beans;

namespace Tvsu.Engine.Task
{
	public class InstallUpdatesTask: Task
	{
		private readonly String NAME = "InstallUpdatesTask";
		private bool installDeferred;

		public InstallUpdatesTask(Telrevex.FileDownloader.downloadingDelegate downDelegate, bool checkCRC)
		{
			ProcessList = new ArrayList();
			// Marks the shared session as being in the INSTALLATION state as soon as the task is
			// built.
			Session.SessionState = Engine.Session.State.INSTALLATION;

			// The order matters: PreTask removes index 0, which must be the downloader.
			ProcessList.Add( new FileDownloaderProcess(downDelegate,checkCRC)  );
			ProcessList.Add( new PackageInstallerProcess() );
		}

		public bool InstallDeferred
		{
			get{ return installDeferred; }
			set{ installDeferred = value; }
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
			// Request and Deferred come from the base Task. Copying them here lets the processes
			// read them through the session.
			Session.UpdateRequest = Request;
            Session.DeferredUpdates = Deferred;

			// Deferred updates skip downloading, so only PackageInstallerProcess remains in the
			// list.
			if(InstallDeferred)
				ProcessList.RemoveAt(0);
		}

		public override void PostTask()
		{
			
		}

	}
}
