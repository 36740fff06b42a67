/*
 * Drives a progress screen while the controller's Sdk runs a search, an install or a deferred
 * install. The constructor picks an entry method by ProgressType and wraps it in the "GUIProgress"
 * thread, which Start launches. That method starts a polling thread to animate the step list and
 * bars from Sdk task events, then makes the blocking Sdk call itself. When the call returns or
 * throws, it aborts the polling threads and picks the next screen from threadstatus and
 * nextscreen. Stop, called from another thread, records the next screen and moves threadstatus
 * through SetThreadStatus, so the worker can tell whether the cancel came during a critical phase.
 */
using System;
using System.Threading;
using Tvsu.Beans;
using Tvsu.Sdk;
using Tvsu.Sdk.Event;
using Tvsu.Sdk.Exceptions;
using Tvsu.Util.Log;
using Tvsukernel.CustomControls;
using Tvsukernel.Dialogs;
using Tvsukernel.FlowScreens;
using Telrevex.FileDownloader;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.Helpcenter.Quest;

namespace Tvsukernel.Logic {
	/// <summary>
	/// Handles one run: construct it, assign ProgressScreen, then call Start. The screen must be
	/// assigned before Start, because the worker and polling threads write to it with no null
	/// check.
	/// </summary>
	public class ProgressThread {

        /// <summary>
        /// Selects which Init method the worker thread runs and which polling threads
        /// TerminateCurrentThread aborts.
        /// </summary>
        public enum ProgressType {SEARCH, INSTALL, INSTALLDEFERRED};
        /// <summary>
        /// SafeClose means a Stop can cancel at once. CriticalProcessRunning means a Stop must wait
        /// and becomes CancelingCriticalProcess. CancelSuccessful means the task was already
        /// cancelled. ProcessFinishedAlready means the Sdk call returned before any cancel.
        /// </summary>
        public enum ThreadStatus { SafeClose, CriticalProcessRunning, CancelingCriticalProcess, CancelSuccessful, ProcessFinishedAlready };
		/// <summary>
		/// Percentage where the search bar stands when list progress begins. The hello phase is
		/// scaled by 0.15, so its top value 99 maps to ceil(14.85) = 15, which meets this start
		/// value.
		/// </summary>
		private const int hellomax = 15;
		/// <summary>
		/// Progress value the Sdk task reports on completion. The pacing loops stop when current
		/// reaches it, and SetStepsToDone puts the bar here.
		/// </summary>
		private const int taskmax = 99;

		private TvsuLogger logger = TvsuLogger.Instance;

		private Thread startThread;
		private Thread helloprogressthread;
		private Thread listprogressthread;
        private Thread installthread;
        /// <summary>
        /// Shared loop flag. Each polling loop clears it on entry and runs until it is set again.
        /// </summary>
        private bool processfinished = true;
        /// <summary>
        /// Assigned only by the constructor and SetThreadStatus. For INSTALL it keeps the enum
        /// default SafeClose until the installer group starts.
        /// </summary>
        private ProgressThread.ThreadStatus threadstatus;
        /// <summary>
        /// Used only as the lock object in SetThreadStatus.
        /// </summary>
        private string safeclose="";
        private GUIController controller;
        /// <summary>
        /// Set by Stop. The Init methods compare it with "EXIT" (shut down), "CANCEL" (back to main
        /// in install) and empty (no Stop received).
        /// </summary>
        private string nextscreen = string.Empty;
        private ProgressThread.ProgressType progresstype;
		private ProgressScreen progressscreen;
		private SystemProperties properties;
		/// <summary>
		/// Result of the blocking Sdk call. It feeds the pick list after a search and ParseResults
		/// after an install.
		/// </summary>
		private Update[] updatedetails;
		/// <summary>
		/// Set by Pause. While true, GotoStep does nothing and several bar and percentage writes
		/// are skipped.
		/// </summary>
		private bool pausing;
		/// <summary>
		/// Index of the highlighted step. Polling threads advance it on each new task group, the
		/// Init methods mark it FAILED, and Stop marks it CLOSING or CANCELING.
		/// </summary>
		private int currentstep;

        /// <summary>
        /// SEARCH and INSTALLDEFERRED start in CriticalProcessRunning, so an early Stop becomes
        /// CancelingCriticalProcess instead of an immediate cancel. The thread is only created
        /// here; Start launches it.
        /// </summary>
        public ProgressThread(GUIController c, ProgressThread.ProgressType progtype)
        {
			controller = c;
            progresstype = progtype;
            ThreadStart tStart = null;

			// There is no default case. An undefined ProgressType leaves tStart null, and the
			// Thread constructor then throws ArgumentNullException.
			switch (progresstype)
			{
				case ProgressThread.ProgressType.SEARCH:
					threadstatus = ThreadStatus.CriticalProcessRunning;
					tStart=new ThreadStart(this.InitSearch);
					break;
				case ProgressThread.ProgressType.INSTALL:
					tStart=new ThreadStart(this.InitInstall);
					break;
				case ProgressThread.ProgressType.INSTALLDEFERRED:
                    threadstatus = ThreadStatus.CriticalProcessRunning;
                    tStart=new ThreadStart(this.InitInstallDeferred);
					break;

			}
			startThread = new Thread(tStart);
			startThread.Name = "GUIProgress";
        }

        /// <summary>
        /// Write-only. Navigation actions are marshalled through this screen's InvokeMethod rather
        /// than called directly.
        /// </summary>
        public ProgressScreen ProgressScreen
		{
			set{ this.progressscreen=value;}
		}

        #region search
        /// <summary>
        /// Two phases run on the worker thread. First, the hello thread animates while
        /// GetSystemProperties blocks; the status then moves to SafeClose, so later Stops cancel at
        /// once. Second, if the run should continue, the list thread animates while
        /// GetApplicableUpdates blocks, and the result picks the next screen.
        /// </summary>
        private void InitSearch()
		{
            logger.Info("GUI -- Reporting progress for the Search");
            ThreadStart tStart=null;
            tStart = new ThreadStart(this.ReportHelloProgress);
            helloprogressthread = new Thread(tStart);
            helloprogressthread.Name = "GUIHelloThread";
            bool GoNext = false;

            try
            {
                helloprogressthread.Start();
                properties = controller.Sdk.GetSystemProperties();
                // The hello animation is aborted as soon as the properties call returns, before
                // the status check.
                TerminateCurrentThread();
                // SetThreadStatus ignores SafeClose while the status is CancelingCriticalProcess.
                // That lets the check below detect a Stop that arrived during GetSystemProperties.
                SetThreadStatus(ThreadStatus.SafeClose);
                if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess)) {
                    if (nextscreen.Equals("EXIT"))
                        controller.ShutdownApplication();
                    else
                        progressscreen.InvokeMethod(new Action(controller.BackToMain));
                } else {
                    controller.Model.SystemProperties = properties;
                    // When the model asks for user information, a rejected dialog returns to main
                    // and skips the search.
                    if (controller.Model.SessionDisplayUserInformation) {
                        if (controller.DisplayUserInformation())
                            GoNext = true;
                        else
                            progressscreen.InvokeMethod(new Action(controller.BackToMain));
                    }else
                        GoNext = true;
                }
            }catch(Exception ex){
                TerminateCurrentThread();
                // A RestartNeededException only shows its message. Any other exception marks the
                // current step FAILED and returns to main.
                if (!(ex is Tvsu.Engine.Process.RestartNeededException)) {
                    progressscreen.SetStepImage(currentstep, Step.StepImage.FAILED);
                    controller.ShowErrorMessage(ex);
                    progressscreen.InvokeMethod(new Action(controller.BackToMain));
                } else {
                    controller.ShowErrorMessage(ex);
                }               
            }
            // Reached only when properties were stored and the user-information step either was
            // not needed or succeeded.
            if (GoNext) {
                bool ErrorOccurred = false;
                tStart = new ThreadStart(this.ReportSearchProgress);
                listprogressthread = new Thread(tStart);
                listprogressthread.Name = "GUISearchThread";
                processfinished = false;
                
                // CancelSuccessful here means a Stop came after SafeClose, for example during the
                // user-information dialog, and already cancelled the Sdk task. In that case the
                // search is skipped without navigating.
                if (!threadstatus.Equals(ThreadStatus.CancelSuccessful)) {
                    try {
                        listprogressthread.Start();

                        // Blocks until the search ends. The two delegates are called back during
                        // the search to show the folder being searched and to report errors.
                        updatedetails = controller.Sdk.GetApplicableUpdates(new searchingFolderDelegate(OnSearchingRepFolder), new showErrMsgDelegate(ShowErrorMessage));

                        // Ignored if a cancel was recorded meanwhile, so the check below still
                        // sees the cancel.
                        SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
                        SetStepsToDone();
                    } catch (Exception ex) {
                        TerminateCurrentThread();
                        progressscreen.SetStepImage(currentstep, Step.StepImage.FAILED);
                        if(!threadstatus.Equals(ThreadStatus.CancelSuccessful))
                            controller.ShowErrorMessage(ex);
                        // NoResultsFoundException shows its message but is not treated as an
                        // error. updatedetails was not assigned by the failed call, so it is still
                        // null and the up-to-date screen follows.
                        if (!(ex is NoResultsFoundException))
                            ErrorOccurred = true;
                    }
                    if (!ErrorOccurred && !threadstatus.Equals(ThreadStatus.CancelSuccessful)) {
                        Action action=null;
                        // An empty or null array, or a false result from
                        // IsAllDeferOrHiddenUpdates, records null and shows the up-to-date screen.
                        // Otherwise the array is recorded, and the pick list opens only if the
                        // license notice is accepted; if not, the run returns to main.
                        if (updatedetails == null || updatedetails.Length == 0 || !controller.IsAllDeferOrHiddenUpdates(updatedetails)) {
                            Tvsu.Util.Tools.RecordCriticalUpdateForMetro(null);
                            action = new Action(controller.ShowUpToDate);
                        } else {
                            Tvsu.Util.Tools.RecordCriticalUpdateForMetro(updatedetails);
                            if (controller.DisplayLicenseNotice(LicenseNotice.LicenseType.PicklistLicense)) {
                                controller.Model.PickListUpdates = updatedetails;
                                action = new Action(controller.SetPickList);
                            } else {
                                action = new Action(controller.BackToMain);
                            }
                        }

                        progressscreen.InvokeMethod(action);
                    } else {
                        // After an error or a cancel, the run returns to main unless Stop asked
                        // for "EXIT".
                        if (!nextscreen.Equals("EXIT"))
                            progressscreen.InvokeMethod(new Action(controller.BackToMain));
                    }
                }
            }
 
        }

        /// <summary>
        /// Aborts the animation, then marks every step from currentstep through 4 done and sets the
        /// bar to 99. For example, currentstep 2 marks steps 2, 3 and 4.
        /// </summary>
        private void SetStepsToDone() {
            TerminateCurrentThread();
            for (int i = currentstep; i < 5; i++) {                
                progressscreen.SetBoldStep(i, false);
                progressscreen.SetStepImage(i, Step.StepImage.DONE);
            }
            this.progressscreen.OverallProgress = taskmax;    
        
        }

        /// <summary>
        /// Maps task progress 0..99 onto bar values 0..15.
        /// </summary>
        private void ReportHelloProgress()
		{
			ReportProgress(0, 0.15f);
		}

        /// <summary>
        /// Starts at 15 and adds ceil(p*0.85). For example, p = 98 gives 15 + 84 = 99, which
        /// ReportProgress caps at 97.
        /// </summary>
        private void ReportSearchProgress()
		{
			ReportProgress(hellomax, 0.85f);
		}

		/// <summary>
		/// Highlights the given step as PROCESSING and marks the one before it DONE. Step 3 marks
		/// step 1 instead of step 2, and step 1 marks nothing. For example, GotoStep(4) marks step
		/// 3 done and step 4 processing.
		/// </summary>
		private void GotoStep(int step)
		{
			if (!pausing)
			{
				if (step > 1)
				{
					if (step==3)
					{
						progressscreen.SetBoldStep(step - 2, false);
						progressscreen.SetStepImage(step - 2, Step.StepImage.DONE);
					}
					else
					{
						progressscreen.SetBoldStep(step - 1, false);
						progressscreen.SetStepImage(step - 1, Step.StepImage.DONE);
					}
				}
				progressscreen.SetBoldStep(step, true);
				progressscreen.SetStepImage(step, Step.StepImage.PROCESSING);
			}

		}

		/// <summary>
		/// Polls every 20 ms until the Sdk reports a running task. It then moves myprogress toward
		/// the task's reported progress in steps that shrink and sleeps that lengthen as the gap
		/// closes. It ends once current equals 99. Both search polling threads run this method and
		/// share currentstep and processfinished.
		/// </summary>
		private void ReportProgress(int initial, float factor)
		{
			int myprogress = 0;
			int current = 0;
			int max = taskmax;
			int diff = 0;

			processfinished = false;


            // Starts as "x" so the first task event always counts as a new group.
            string actualGroup = "x";
            TaskEvent te=null;

            progressscreen.OverallProgress = initial;
            while (!controller.Sdk.IsTaskRunning())
            {
                System.Threading.Thread.Sleep(20);
            }
			while (!processfinished)
			{
                if (controller.Sdk.IsTaskRunning())
                {
                    te = controller.Sdk.getCurrentTaskProgress();
                    if (!actualGroup.Equals(te.Event.GroupProcessName))
                    {
                        actualGroup = te.Event.GroupProcessName;
                        // Trace from currentstep 0: a first "HelloGroup" event makes it 1,
                        // GotoStep(1) runs, and the post-increment leaves it at 2. The next new
                        // group makes it 3 and calls GotoStep(3). A "RecognizerGroup" at any other
                        // step calls GotoStep(4).
                        currentstep++;
                        if (currentstep == 1 && actualGroup.Equals("HelloGroup"))
                            GotoStep(currentstep++);
                        if (currentstep == 3)
                            GotoStep(currentstep);
                        else if (actualGroup.Equals("RecognizerGroup"))
                            GotoStep(4);
                    }

                    current = te.Progress;
                }
                else 
                    current = max;                                

				logger.Fine("GUI reporting progress \n\t*****MyProgress="+myprogress+"\n\t*****Current="+current);


				// Pacing example: with myprogress 10 and current 40, diff 30 adds 5 after 10 ms;
				// diff 8 adds 2 after 200 ms. A negative diff waits 1500 ms per point and creeps
				// forward only when the gap is under 10. For example, diff -4 adds 1 and sleeps
				// 6000 ms.
				diff = current - myprogress;

				if (current == max)
				{
					processfinished = true;
				}
				else if (diff > 20)
				{
					myprogress +=5;
					System.Threading.Thread.Sleep(10);
				}
				else if (diff > 12)
				{
					myprogress +=3;
					System.Threading.Thread.Sleep(50);
				}
				else if (diff>6)
				{
					myprogress +=2;
					System.Threading.Thread.Sleep(200);
				}
                else if (diff >= 0)
                {
                    myprogress++;
                    System.Threading.Thread.Sleep(600);
                }
                else if (diff < 0)
                {
                    if (Math.Abs(diff) < 10)
                        myprogress++;
                    System.Threading.Thread.Sleep(1500 * Math.Abs(diff));
                }

                // Keeps the smoothed value at or below 98.
                if (myprogress > max) myprogress = max - 1;

                // With a download event, the bar value and byte counts go through SetPercentage
                // even while paused. Otherwise the overall bar is capped at 97, so only
                // SetStepsToDone shows 99.
                if (te != null && te.Event.DownloadEvent != null)
                {
                    progressscreen.SetPercentage(initial + (int)Math.Ceiling(myprogress * factor),
                                                 ResourceManager.GetByteSize(te.Event.DownloadEvent.BytesDownloaded),
                                                 ResourceManager.GetByteSize(te.Event.DownloadEvent.TotalBytesToDownload),
                                                 ResourceManager.GetByteSize(te.Event.DownloadEvent.BytesRemaining));

                }
                else{
					if (!pausing)
                    {
                        int progressval = initial + (int)Math.Ceiling(myprogress * factor);
                        this.progressscreen.OverallProgress = (progressval >= max - 1) ? max - 2 : progressval;
                    }
                }

			}
		}

        /// <summary>
        /// Called back by GetApplicableUpdates. It does nothing when there is no current task event
        /// or the screen is not a SearchProgress. When the trimmed folder name starts with the
        /// fixed label, that name and the label are passed on. Otherwise the event's searching text
        /// and the raw folder name are passed.
        /// </summary>
        private void OnSearchingRepFolder(string folderName) {
            TaskEvent te = controller.Sdk.getCurrentTaskProgress();
            if (te != null)
            {
                SearchProgress prg = progressscreen as SearchProgress;
                string searchingEvent = te.Event.SearchingEvent == null ? null : te.Event.SearchingEvent.DisplayText;
                if (prg != null) {
                    if (folderName != null && folderName.Trim().IndexOf("Evritra Help Center") == 0) {
                        prg.OnSearchingRepFolder(folderName.Trim(), "Evritra Help Center");
                    } else {
                    prg.OnSearchingRepFolder(searchingEvent, folderName);
                    }
                }
            }            
        }
        #endregion

        /// <summary>
        /// Passed to the search as its error callback. Null exceptions are ignored.
        /// </summary>
        public void ShowErrorMessage(Exception ex)
        {
            if (ex != null)
            {
                controller.ShowErrorMessage(ex);
            }
        }

        #region install
        /// <summary>
        /// Marks step 1 processing and sweeps Percentage through 0..98 and OverallProgress through
        /// 0..9 with no delay. The install thread then animates while InstallUpdates blocks.
        /// Afterwards, a Stop during the installer phase either shuts down or still shows results.
        /// A "CANCEL" returns to main, and no Stop shows results.
        /// </summary>
        private void InitInstall()
		{
			logger.Info("GUI -- Reporting progress for the Install");

            currentstep++;
            progressscreen.SetBoldStep(currentstep, true);
            progressscreen.SetStepImage(currentstep, Step.StepImage.PROCESSING);
            // val/10 is integer division, so the overall bar reaches at most 9 here, just below
            // the polling start value of 10.
            for (int val=0; val<100; val+=2){
                progressscreen.Percentage = val;
                progressscreen.OverallProgress=val/10;
            }                
            ThreadStart tStart = new ThreadStart(this.ReportInstallProgress);
			installthread = new Thread(tStart);
			installthread.Name = "GUIInstallThread";			

            try
            {
                installthread.Start();                
                // Downloads report back through OnDownload(long), which forwards -1 as the bar
                // value.
                updatedetails = controller.Sdk.InstallUpdates(
                        controller.Model.UpdatesToInstall,
                        controller.Model.UpdatesToDefer,
                        new downloadingDelegate(this.OnDownload));
                
                TerminateCurrentThread();
                SetThreadStatus(ThreadStatus.ProcessFinishedAlready);

                if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                {
                    if (nextscreen.Equals("EXIT"))
                        controller.ShutdownApplication();
                    else
                    {
                        controller.Model.InstallationSummary = Tvsu.Util.Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
                        this.ShowResults();
                    }
    
                }else if (nextscreen.Equals("CANCEL"))
                {
                    this.progressscreen.InvokeMethod(new Action(this.controller.BackToMain));
                }
                else if (nextscreen.Equals(string.Empty))
                {
                    controller.Model.InstallationSummary = Tvsu.Util.Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
                    this.ShowResults();
                }                
            }
            catch (Exception ex)
            {
                // When Stop asked for "EXIT", the failure is dropped with no message or
                // navigation.
                if (!nextscreen.Equals("EXIT"))
                {
                    TerminateCurrentThread();
                    progressscreen.SetStepImage(currentstep, Step.StepImage.FAILED);
                    controller.ShowErrorMessage(ex);
                    progressscreen.InvokeMethod(new Action(controller.BackToMain));
                }
            }
		}

        private void ReportInstallProgress()
		{
			this.ReportInstallationProgress(10, 0.9f);
		}

		/// <summary>
		/// Overall bar = initial + (currentstep-2)*stepprog + (int)(current/2 * factor), with
		/// stepprog = (int)(99*0.9/2) = 44. For example, step 3 with current 50 gives 10 + 44 +
		/// (int)(25*0.9) = 76. myprogress drives only the per-step percentage.
		/// </summary>
		private void ReportInstallationProgress(int initial, float factor)
		{
			int myprogress = initial;
			int overallValue = 0;
			int current = 0;
			int max = taskmax;
			int diff = 0;
			int stepprog=(int)(max*factor/2);
			
			processfinished = false;


			string actualGroup = "x";
			TaskEvent te=null;

			this.progressscreen.OverallProgress = initial;
			// Spins without sleeping until the install task starts.
			while (!controller.Sdk.IsTaskRunning())
			{
			}

			while (!processfinished)
			{
				if (controller.Sdk.IsTaskRunning())
				{
					te = controller.Sdk.getCurrentTaskProgress();
					// On each new group, the per-step percentage resets and the current step is
					// marked done. "DownloaderGroup" forces step 2 and "InstallerGroup" forces
					// step 3, marking the skipped earlier steps done.
					if (!actualGroup.Equals(te.Event.GroupProcessName))
					{
					    progressscreen.Percentage = 0;
						actualGroup = te.Event.GroupProcessName;
						progressscreen.SetBoldStep(currentstep,false);
						progressscreen.SetStepImage(currentstep,Step.StepImage.DONE);
						
						currentstep++;
						if (actualGroup.Equals("DownloaderGroup") && currentstep!=2)
						{
							progressscreen.SetBoldStep(1,false);
							progressscreen.SetStepImage(1,Step.StepImage.DONE);
							currentstep = 2;
						}
						else if (actualGroup.Equals("InstallerGroup") && currentstep!=3)
						{
							progressscreen.SetBoldStep(1,false);
							progressscreen.SetStepImage(1,Step.StepImage.DONE);
							progressscreen.SetBoldStep(2,false);
							progressscreen.SetStepImage(2,Step.StepImage.DONE);
							currentstep = 3;
						}
						switch (currentstep)
						{
							case 2: 
                                //if in Step 2 --> stop rotating image -- already processed
								progressscreen.ProgressImage=null;
								break;
							case 3: // from DownloadAndInstall --> Installer --> Step 3
                                // From here on, a Stop becomes CancelingCriticalProcess instead of
                                // an immediate cancel.
                                SetThreadStatus(ThreadStatus.CriticalProcessRunning);
								progressscreen.ProgressImage=null;
								break;					
						}
						// Reset so the per-step percentage counts from zero for each group.
						myprogress = 0;
						// starting step currentstep ...
						progressscreen.SetBoldStep(currentstep,true);
						progressscreen.SetStepImage(currentstep,Step.StepImage.PROCESSING);
					}
					// The group's own progress drives the bar, while the loop-exit test below uses
					// the task-level te.Progress. Negative values are treated as 0.
					current = te.Event.Progress;
					if (current < 0)
						current = 0;
				}
				else 
				{
					current = max;
					processfinished = true;
				}

				logger.Info("GUI reporting progress \n\t*****MyProgress="+myprogress+"\n\t*****Current="+current);

				diff = current - myprogress;

				// Ends when the task stops or its overall progress reaches 99, whatever the
				// group's progress is.
				if (processfinished || te.Progress == max)
				{
					processfinished = true;
				}
				else if (diff > 20)
				{
					myprogress +=3;
					System.Threading.Thread.Sleep(10);
				}
				else if (diff > 12)
				{
					myprogress +=2;
					System.Threading.Thread.Sleep(50);
				}
				else if (diff>= 0)
				{
					myprogress ++;
					System.Threading.Thread.Sleep(1000);
				}
				else if (diff < 0)
				{
					myprogress ++;
					System.Threading.Thread.Sleep(1000 * Math.Abs(diff));
				}
				if (myprogress > max) myprogress = max - 1;
				
				overallValue = initial+((currentstep-2)*stepprog)+(int)(current/2 * factor);

				// A download event updates the bar and byte counts, an install event updates the
				// update name and count, and anything else only sets the percentage.
				if (te != null && te.Event.DownloadEvent!=null)
				{
					OnDownload(initial+(int)Math.Ceiling(myprogress * factor),te.Event.DownloadEvent.BytesDownloaded);
				}
				else if (te != null && te.Event.InstallEvent!=null)
				{
					progressscreen.InstallingUpdate = te.Event.InstallEvent.CurrentDescriptionInstalling;
					progressscreen.SetInstallNumber(te.Event.InstallEvent.CurrentUpdateInstalled,te.Event.InstallEvent.TotalUpdatesToInstall,myprogress);
				}
				else
				{
					progressscreen.Percentage =myprogress;
				}
				if(!pausing)
					this.progressscreen.OverallProgress = overallValue;
			}
		}

		/// <summary>
		/// Updates only when the screen is an InstallProgress, the current event carries download
		/// data and no pause is active.
		/// </summary>
		private void OnDownload(int val,long size)
		{
			TaskEvent te = controller.Sdk.getCurrentTaskProgress();

			if (te!=null)
			{
				InstallProgress prg = progressscreen as InstallProgress;
				if (prg != null && te.Event.DownloadEvent!=null && !this.pausing)
				{
					progressscreen.SetPercentage(val,
						ResourceManager.GetByteSize(te.Event.DownloadEvent.BytesDownloaded),
						ResourceManager.GetByteSize(te.Event.DownloadEvent.TotalBytesToDownload),
						ResourceManager.GetByteSize(te.Event.DownloadEvent.BytesRemaining));
				}
			}
		}

		/// <summary>
		/// Overload matching downloadingDelegate. It forwards -1 as the bar value.
		/// </summary>
		private void OnDownload(long size)
		{
			this.OnDownload(-1,size);
		}
        #endregion

        /// <summary>
        /// Starts at step 2, so the first group change marks step 2 done and step 3 processing. The
        /// status stays CriticalProcessRunning from the constructor, so any Stop becomes
        /// CancelingCriticalProcess. Results are shown unless Stop asked for "EXIT".
        /// TerminateCurrentThread aborts nothing for this type, so the polling thread ends by
        /// itself when the task stops.
        /// </summary>
        private void InitInstallDeferred()
        {
            logger.Info("GUI -- Reporting progress for the Install Deferred");
            currentstep = 2;
            ThreadStart tStart = new ThreadStart(this.ReportDeferredInstallProgress);
            installthread = new Thread(tStart);
            installthread.Name = "GUIInstallDeferredThread";

            try
            {
                installthread.Start();
                updatedetails = controller.Sdk.InstallDeferredUpdates(controller.Model.UpdatesToInstall);
                TerminateCurrentThread();

                SetThreadStatus(ThreadStatus.ProcessFinishedAlready);

                if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                {
                    if (nextscreen.Equals("EXIT"))
                        controller.ShutdownApplication();
                    else
                    {
                        controller.Model.InstallationSummary = Tvsu.Util.Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
                        this.ShowResults();
                    }
                }
                else
                {
                    controller.Model.InstallationSummary = Tvsu.Util.Tools.ParseResults(updatedetails, controller.Model.HiddenUpdatesCount);
                    this.ShowResults();
                }
            }
            catch (Exception ex)
            {
                TerminateCurrentThread();

                progressscreen.SetStepImage(currentstep, Step.StepImage.FAILED);
                controller.ShowErrorMessage(ex);
                progressscreen.InvokeMethod(new Action(controller.BackToMain));
            }
        }



        /// <summary>
        /// Uses the same pacing table as the install loop but writes myprogress straight to the
        /// overall bar, even while paused. It exits once the task stops and current becomes 99.
        /// </summary>
        private void ReportDeferredInstallProgress()
        {
            int myprogress = 0;
            int current = 0;
            int max = taskmax;
            int diff = 0;

            processfinished = false;

            string actualGroup = "x";
            TaskEvent te = null;
            while (!controller.Sdk.IsTaskRunning())
            {
            }

            while (!processfinished)
            {
                if (controller.Sdk.IsTaskRunning())
                {
                    te = controller.Sdk.getCurrentTaskProgress();
                    if (!actualGroup.Equals(te.Event.GroupProcessName))
                    {
                        actualGroup = te.Event.GroupProcessName;
                        progressscreen.SetBoldStep(currentstep, false);
                        progressscreen.SetStepImage(currentstep, Step.StepImage.DONE);
                        currentstep++;
                        switch (currentstep)
                        {
                            case 3:
                                progressscreen.ProgressImage = null;
                                break;
                        }
                        progressscreen.SetBoldStep(currentstep, true);
                        progressscreen.SetStepImage(currentstep, Step.StepImage.PROCESSING);
                    }
                    current = te.Progress;
                }
                else
                    current = max;
 
                logger.Info("GUI reporting progress \n\t*****MyProgress=" + myprogress + "\n\t*****Current=" + current);


                diff = current - myprogress;

                if (current == max)
                {
                    processfinished = true;
                }
                else if (diff > 20)
                {
                    myprogress += 3;
                    System.Threading.Thread.Sleep(10);
                }
                else if (diff > 12)
                {
                    myprogress += 2;
                    System.Threading.Thread.Sleep(50);
                }
                else if (diff >= 0)
                {
                    myprogress++;
                    System.Threading.Thread.Sleep(1000);
                }
                else if (diff < 0)
                {
                    myprogress++;
                    System.Threading.Thread.Sleep(1000 * Math.Abs(diff));
                }
                if (myprogress > max) myprogress = max - 1;


                if (te != null && te.Event.InstallEvent != null)
                {
                    progressscreen.InstallingUpdate = te.Event.InstallEvent.CurrentDescriptionInstalling;
                    progressscreen.SetInstallNumber(te.Event.InstallEvent.CurrentUpdateInstalled, te.Event.InstallEvent.TotalUpdatesToInstall, myprogress);
                }
                else
                {
                    progressscreen.Percentage = myprogress;
                }

                 this.progressscreen.OverallProgress = myprogress;
            }
        }

		/// <summary>
		/// Aborts the live polling threads for the current type. INSTALLDEFERRED has none to abort.
		/// </summary>
		private void TerminateCurrentThread()
		{
			switch (progresstype)
			{
			    case ProgressThread.ProgressType.SEARCH:
				    if (helloprogressthread!=null && helloprogressthread.IsAlive)
				    {
					    try{helloprogressthread.Abort();}catch (ThreadAbortException){}
				    }
				    if (listprogressthread!=null && listprogressthread.IsAlive)
				    {
					    try{listprogressthread.Abort();}catch (ThreadAbortException){}
				    }
					break;
			case ProgressThread.ProgressType.INSTALL:
				if (installthread!=null && installthread.IsAlive)
				{			
					try{installthread.Abort();}catch (ThreadAbortException){}
				}                
                break;
            case ProgressThread.ProgressType.INSTALLDEFERRED:
                 break;
			}
		}
        
        

        /// <summary>
        /// Transition table, guarded by a lock so Stop and the worker cannot interleave.
        /// ProcessFinishedAlready applies unless a cancel is recorded. CancelSuccessful becomes a
        /// cancel from SafeClose, becomes CancelingCriticalProcess from CriticalProcessRunning, and
        /// otherwise changes nothing. SafeClose applies unless a critical cancel is pending.
        /// CriticalProcessRunning applies unless the run is already cancelled.
        /// </summary>
        private ThreadStatus SetThreadStatus(ThreadStatus status)
        {
            lock (this.safeclose)
            {
                if (status.Equals(ThreadStatus.ProcessFinishedAlready))
                {
                    if (!threadstatus.Equals(ThreadStatus.CancelSuccessful) && !threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                        this.threadstatus = ThreadStatus.ProcessFinishedAlready;   
                }
                else if (status.Equals(ThreadStatus.CancelSuccessful))
                {
                    if (threadstatus.Equals(ThreadStatus.SafeClose))
                        this.threadstatus = ThreadStatus.CancelSuccessful;
                    else if (threadstatus.Equals(ThreadStatus.CriticalProcessRunning))
                        this.threadstatus = ThreadStatus.CancelingCriticalProcess;
                }
                else if (status.Equals(ThreadStatus.SafeClose))
                {
                    if (!threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                        this.threadstatus = ThreadStatus.SafeClose;
                }
                else if (status.Equals(ThreadStatus.CriticalProcessRunning) && !threadstatus.Equals(ThreadStatus.CancelSuccessful))
                    this.threadstatus = ThreadStatus.CriticalProcessRunning;
            
            }
            return threadstatus;
        }
        
        /// <summary>
        /// controller.ShowResults runs through the screen's InvokeMethod, while ShowRebootMessage
        /// is called on the worker thread.
        /// </summary>
        private void ShowResults()
		{
			progressscreen.InvokeMethod(new Action((controller.ShowResults)));
            controller.ShowRebootMessage();
		}

		/// <summary>
		/// Must be called at most once, since starting a Thread twice throws ThreadStateException.
		/// </summary>
		public void Start()
		{
			this.startThread.Start();
		}

		/// <summary>
		/// The flag changes only if the Sdk accepts the pause; otherwise the value saved before the
		/// call is restored. Returns whether the Sdk accepted.
		/// </summary>
		public bool Pause(bool bPause)
		{
			bool retorno = false;
			bool pausingretorno = this.pausing;

			if (controller.Sdk.PauseCurrentTask(bPause))
			{
				lock (this)
				{
					this.pausing = bPause;
				}
				retorno = true;
                logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");

			}
			else
			{
				lock (this)
				{
					this.pausing = pausingretorno;
				}
			}
			return retorno;
		}


		/// <summary>
		/// Records the next screen and requests a cancel. An immediate cancel aborts the polling
		/// threads and cancels the Sdk task. A critical cancel puts the screen into cancel mode,
		/// cancels the Sdk task except during a search, and shows CLOSING or CANCELING on the
		/// current step. A finished run changes nothing. Exceptions are swallowed, and the current
		/// status is returned either way.
		/// </summary>
		public ThreadStatus Stop(string next)
        {
			try
			{
                logger.Info("Stopping screen progress...");
                nextscreen = next;
                this.SetThreadStatus(ThreadStatus.CancelSuccessful);

                if (threadstatus.Equals(ThreadStatus.CancelSuccessful))
                {
                    logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");
                    TerminateCurrentThread();
                    controller.Sdk.CancelCurrentTask();
                }
                else if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                {
                    logger.Info("Critical process is running... waiting until this process finishes...");
                    progressscreen.Cancel();
                    if (!progresstype.Equals(ProgressThread.ProgressType.SEARCH))
                    {
                        logger.Info("Canceling task (SDK)");
                        controller.Sdk.CancelCurrentTask();
                    }
                    if (next.Equals("EXIT"))
                        progressscreen.SetStepImage(currentstep, Step.StepImage.CLOSING);
                    else
                        progressscreen.SetStepImage(currentstep, Step.StepImage.CANCELING);
                }
                return threadstatus;
			}
            catch (Exception){}
            return threadstatus;
		}
    
	}
}
