using System;
using System.Collections;
using System.Collections.Generic;
using Tvsu.Engine.Process;
using Tvsu.Util.Log;

namespace Tvsu.Engine.Task
{
	/// <summary>
    /// Executes a list of processes and reports the progress of the current one
	/// </summary>
	public abstract class Task
	{
        //Defines a method that provides search directory when thereis no IndexCatalog.XML for jar files
        public Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate spDelegate = null;
        /// <summary>
        /// With no delegate, a continued process error is only logged.
        /// </summary>
        public Tvsu.Sdk.showErrMsgDelegate seDelegate = null;

        private IProcess currentProcess;
        private IList request;        
        private IList response;
        private bool running;
        private IList processList;        
        private Session session;
        /// <summary>
        /// The 1-based number of the process being run, and 0 before the first one.
        /// </summary>
        private int processRunning;
        private IList deferred;
        /// <summary>
        /// Set false only in the constructor, so a cancelled instance skips all processes on later
        /// runs.
        /// </summary>
        private bool cancel = false;

        /// <summary>
        /// Default constructor
        /// </summary>
        public Task()
        {
            cancel = false;
            // Each task owns its own session, and every process of the task shares it.
            this.Session = new Session();
        }

        /// <summary>
        /// Gets the event raised by the current process
        /// The current process is the process which is being executed by the task not the process which raised this event
        /// </summary>
        public Tvsu.Sdk.Event.TaskEvent Progress
        {
            get
            {
                //if the all the process are executed the progress = ((total process running - 1) * 100 / total process running) + (100/ total process running)
                //if only one process is running progre = (total process running * 100 / total process running) + 0, 
                //in this case total process runnning is greater than 1
                //------------------------------
                //if the one process is executed the progress = ((total process running - 1) * 100 / total process running) + process progress 
                Tvsu.Sdk.Event.TaskEvent taskEvent = new Tvsu.Sdk.Event.TaskEvent();
                // Example: with 4 processes and the second at 50%, (2-1)*100/4 = 25 plus 50/4 = 12
                // gives 37. Integer division drops the fractions. An empty ProcessList divides by
                // zero.
                taskEvent.Progress = ((processRunning - 1) * 100 / ProcessList.Count);

                // CurrentProcess is null until the first process starts, so this getter is only
                // valid while a process is running.
                Tvsu.Sdk.Event.IEvent currentEvent = CurrentProcess.progress;
                taskEvent.Event = new Tvsu.Sdk.Event.ProcessEvent();

                if (currentEvent is Tvsu.Sdk.Event.DownloadProcessEvent)
                {

                    taskEvent.Event.DownloadEvent = (Tvsu.Sdk.Event.DownloadProcessEvent)currentEvent;
                    taskEvent.Event.GroupProcessName = taskEvent.Event.DownloadEvent.GroupProcessName;
                    taskEvent.Event.ProcessName = taskEvent.Event.DownloadEvent.ProcessName;
                    taskEvent.Event.Progress = taskEvent.Event.DownloadEvent.Progress;
                    taskEvent.Progress += taskEvent.Event.DownloadEvent.Progress / ProcessList.Count;

                    taskEvent.Event.CommonEvent = null;
                    taskEvent.Event.InstallEvent = null;
                }
                else if (currentEvent is Tvsu.Sdk.Event.InstallProcessEvent)
                {
                    taskEvent.Event.InstallEvent = (Tvsu.Sdk.Event.InstallProcessEvent)currentEvent;
                    taskEvent.Event.GroupProcessName = taskEvent.Event.InstallEvent.GroupProcessName;
                    taskEvent.Event.ProcessName = taskEvent.Event.InstallEvent.ProcessName;
                    taskEvent.Event.Progress = taskEvent.Event.InstallEvent.Progress;
                    taskEvent.Progress += taskEvent.Event.InstallEvent.Progress / ProcessList.Count;

                    taskEvent.Event.CommonEvent = null;
                    taskEvent.Event.DownloadEvent = null;
                }
                else if (currentEvent is Tvsu.Sdk.Event.CommonProcessEvent)
                {
                    taskEvent.Event.CommonEvent = (Tvsu.Sdk.Event.CommonProcessEvent)currentEvent;
                    taskEvent.Event.GroupProcessName = taskEvent.Event.CommonEvent.GroupProcessName;
                    taskEvent.Event.ProcessName = taskEvent.Event.CommonEvent.ProcessName;
                    taskEvent.Event.Progress = taskEvent.Event.CommonEvent.Progress;
                    taskEvent.Progress += taskEvent.Event.CommonEvent.Progress / ProcessList.Count;

                    taskEvent.Event.DownloadEvent = null;
                    taskEvent.Event.InstallEvent = null;
                }
                else if (currentEvent is Tvsu.Sdk.Event.SearchLocalProcessEvent)
                {
                    // The is check above guarantees that the as cast succeeds.
                    taskEvent.Event.SearchingEvent = currentEvent as Tvsu.Sdk.Event.SearchLocalProcessEvent;
                    taskEvent.Event.GroupProcessName = taskEvent.Event.SearchingEvent.GroupProcessName;
                    taskEvent.Event.ProcessName = taskEvent.Event.SearchingEvent.ProcessName;
                    taskEvent.Event.Progress = taskEvent.Event.SearchingEvent.Progress;
                    taskEvent.Progress += taskEvent.Event.SearchingEvent.Progress / ProcessList.Count;

                    taskEvent.Event.CommonEvent = null;
                    taskEvent.Event.DownloadEvent = null;
                    taskEvent.Event.InstallEvent = null;
                }
                // For any other event type only the task-level percentage is filled in.
                return taskEvent;
            }
        }

        /// <summary>
        /// Gets or sets the current process
        /// </summary>
        public IProcess CurrentProcess
        {
            get { return currentProcess; }
            set { currentProcess = value; }
        }

        /// <summary>
        /// Gets or sets a list that stores the request which is going to be executed by the task (Request)
        /// This request isn't reset by the task
        /// </summary>
        public IList Request
        {
            get { return request; }
            set { request = value; }
        }

        /// <summary>
        /// Get or sets a list that stores the response (Response) that comes from the process which is executed by the task
        /// After executing the task this response is copied to Request
        /// </summary>
        public IList Response
        {
            get { return response; }
            set { response = value; }
        }

        /// <summary>
        /// Gets or sets ProcessList
        /// A ProcessList is collection of process that has to be executed by a task
        /// </summary>
        public IList ProcessList
        {
            get { return processList; }
            set { processList = value; }
        }

        /// <summary>
        /// Gets or sets the value that determins if the task is being executed
        /// Running is TRUE if the task is being executed
        /// </summary>
        public bool Running
        {
            get { return running; }
            set { running = value; }
        }

        /// <summary>
        /// Gets or sets current Session
        /// </summary>
        public Session Session
        {
            get { return session; }
            set { session = value; }
        }

        /// <summary>
        /// Gets or sets a collection that stores the id of the updates that have not been installed
        /// </summary>
        public IList Deferred
        {
            get { return deferred; }
            set { deferred = value; }
        }

        /// <summary>
        /// Cancels the task that is being executed
        /// </summary>
        public void Cancel()
        {
            // The flag is checked only before each process starts. The process already running
            // stops only through its own Cancel.
            cancel = true;
            if (CurrentProcess != null)
            {
                CurrentProcess.Cancel();
            }
        }

        /// <summary>
        /// Pauses the task that is being executed
        /// </summary>
        /// <param name="bPause"></param>
        /// <returns></returns>
        public bool Pause(bool bPause)
        {
            bool ret = false;
            if (CurrentProcess != null)
            {
                ret = CurrentProcess.Pause(bPause);
            }
            return ret;
        }

        /// <summary>
        /// Implements the template method that executes the task. Firstly executes the PreTask method followed by
        /// Start. Starts the execution of the task followed by the PostTask method that is executed before the task 
        /// is executed. Executes the PostTask method after the task has been executed.
        /// </summary>
        public void StartExecution()
        {
            try
            {
                // This sets NoCacheNoStore for every HttpWebRequest in the app domain. Any failure
                // is ignored so the task still runs with the existing policy.
                System.Net.HttpWebRequest.DefaultCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            }
            catch (Exception) { }

            try
            {
                tvsuLogger.Info("PreTask");
                PreTask();

                tvsuLogger.Info("Start");
                Start();
                // If a process throws, this line is skipped and running stays true.
                running = false;

                tvsuLogger.Info("PostTask");
                PostTask();
            }
            catch (Exception ex)
            {
                if (ex is Telrevex.Helpcenter.Quest.CatalogNotFoundException || ex is Telrevex.Helpcenter.Quest.CatalogErrorException)
                {
                    // Only these exception types record a failure code: 3 for catalog errors, 2
                    // for proxy and connection settings, 1 for unknown and UNC failures. Other
                    // exceptions record none.
                    Tvsu.Util.Tools.UpdateXMLFailure(3);
                }
                else if(ex is Telrevex.ConnectionSettings.ProxyAuthenticationCanceledException ||
                    ex is Telrevex.ConnectionSettings.ProxyAuthenticationException ||
                    ex is Telrevex.ConnectionSettings.ProxyConnectionException ||
                    ex is Telrevex.ConnectionSettings.SocksConnectionException ||
                    ex is Telrevex.ConnectionSettings.AutoScriptEvaluationException)
                {
                    Tvsu.Util.Tools.UpdateXMLFailure(2);
                }
                else if(ex is Telrevex.Helpcenter.Quest.UnknownException ||
                    ex is Telrevex.UNC_Authenticator.ConnectionFailureException)
                {
                    Tvsu.Util.Tools.UpdateXMLFailure(1);
                }

                if ((CurrentProcess == null))
                {

                    tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "An error occurred while the task: " + Name + " was executed the message from exception is" + ex.Message, ex);
                }
                else
                {
                    tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "An error occurred while the task: " + Name + " executed the process: " + CurrentProcess.processName + "the message from exception is" + ex.Message, ex);
                }
                // The exception is rethrown after logging, so the caller still sees the failure.
                throw ex;
            }

        }

        /// <summary>
        /// Implements the methods to be run before the start of process. Currently implemented from the Task
        /// and should be implemented in all the classs which extend from Task
        /// </summary>
        public abstract void PreTask();

        /// <summary>
        /// Implements the methods to be run after the end of process. Currently implemented from the Task
        /// and should be implemented in all the classs which extend from Task
        /// </summary>
        public abstract void PostTask();

        /// <summary>
        /// Gets the name of the task, currently implemented by the Task and should be implemented in 
        /// all the classs which extend from Task
        /// </summary>
        public abstract string Name
        {
            get;
        }

        TvsuLogger tvsuLogger = TvsuLogger.Instance;

        /// <summary>
        /// Gets whether the task should continue execution even if the process fails
        /// </summary>
        /// <param name="iprocess">current process</param>
        /// <returns>returns true if a cascaded task can be continued</returns>
        protected virtual bool IsContinued(IProcess iprocess)
        {
            return false;
        }

        /// <summary>
        /// Starts the task execution, mantains a processRunning counter (index of process running)
        /// and stores its session into the request
        /// </summary>
        private void Start()
        {
			tvsuLogger.Info("Starting the task");
            // The counter is reset so that Progress starts again on every run.
            processRunning = 0;
            //the main session always is the same in aspects log , language , lastrun and thisrun  
            //cannot remove this code because even if a process modify the session, it the goes to the first process in 
            //the next task so that it's necessary to set it again                     
            Session mainSession = this.Session;
            // Processes work on the session, not on Request, so Request itself is never changed by
            // them.
            this.Session.UpdateRequest = Request;
            this.Session.DeferredUpdates = Deferred;
            
            if (this.Session.UpdateRequest == null)
            {
                // A null request becomes an empty list so processes can enumerate it.
                this.Session.UpdateRequest = new ArrayList();
            }
            this.Session.UpdateResponse = new ArrayList();

            foreach (IProcess iprocess in ProcessList)
            {
                try
                {
                    // A break still reaches the copy into Response below. That copy is empty when
                    // the last finished process was not the final one.
                    if(cancel)
                    {
                        break;
                    }

                    CurrentProcess = iprocess;

                    tvsuLogger.Info("The current process is:" + CurrentProcess.processName);
                    processRunning++;

                    //Before executing a proccess this session is assigned to set the values into the process to be executed 
                    CurrentProcess.session = mainSession;
                    tvsuLogger.Info("Executing the PreProcess " + CurrentProcess.processName);

                    running = true;
                    //this pre-process method can be overritten in the child class                    
                    CurrentProcess.PreProcess();

                    tvsuLogger.Info("Executing the StartProcess " + CurrentProcess.processName);
                    CurrentProcess.Start();

                    //this post-process method can be overritten in the child class                    
                    tvsuLogger.Info("Executing the PostProcess " + CurrentProcess.processName);
                    CurrentProcess.PostProcess();

                    //after finalizing the proccess the UPdateResponse is copied to UpdateRequest again
                    //these is useful if more than one task is being executed                     
                    this.Session.UpdateRequest = new ArrayList(CurrentProcess.session.UpdateResponse);
                    // The final process keeps its response, which becomes the task Response.
                    if (processRunning < ProcessList.Count)
                    {
                        tvsuLogger.Info("The size for the UpdateResponse is " + this.Session.UpdateResponse.Count);
                        this.Session.UpdateResponse.Clear();
                    }

                    tvsuLogger.Info("The process " + CurrentProcess.processName + "has been finished.");
                }
                catch (Exception new_ex)
                {
                    // This only logs the failure; IsContinued decides whether the task goes on.
                    if (CurrentProcess is HelpCenterQuestProcess || CurrentProcess is HelloProcess)
                    {
                        if (new_ex is Telrevex.ConnectionSettings.ProxyAuthenticationException)
                        {
                            tvsuLogger.Severe("Failed to download update from support center: proxy authentication failed, incorrect username or password!", new_ex);
                        }
                        if (new_ex is Telrevex.ConnectionSettings.ProxyAuthenticationCanceledException)
                        {
                            tvsuLogger.Severe("Failed to download update from support center: proxy authentication failed, user cancel authentication process!", new_ex);
                        }
                        if (new_ex is Telrevex.ConnectionSettings.ProxyConnectionException)
                        {
                            tvsuLogger.Severe("Failed to download update from support center: failed to connect to proxy!", new_ex);
                        }
                    }
                    if (CurrentProcess is HelpCenterIndexRepositoryProcess)
                    {
                        tvsuLogger.Severe("Failed to download update from local repository", new_ex);
                    }
                    // When a failure is continued, the copy and clear above are skipped. The next
                    // process then gets the same request and any response the failed one added.
                    if (IsContinued(iprocess))
                    {
                        if (seDelegate != null)
                        {
                            // Waits 1.5 seconds before the error is shown, blocking the task
                            // thread meanwhile.
                            System.Threading.Thread.Sleep(1500);
                            seDelegate.Invoke(new_ex);
                        }
                    }
                    else
                    {
                        // Rethrown to StartExecution, which logs it and records the failure code.
                        throw new_ex;
                    }

                }
                
            }

            //copy result of the task to the response            
            Response = new ArrayList(this.Session.UpdateResponse);
            
        }
      
    }
}
