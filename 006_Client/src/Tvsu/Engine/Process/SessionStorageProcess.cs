using System.Collections.Generic;
using System.Collections;
using Telrevex.Helpcenter;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsu.Sdk;

namespace Tvsu.Engine.Process
{
    /// <summary>
    /// This process is used to when hosting TVSU updates (task for CSS send updates to clients)
    /// it merges the update from different CSS
    /// </summary>
    public class SessionStorageProcess : AbstractProcess
    {
        const string PROCESS_NAME = "SessionStorageProcess";
        ArrayList aryUpdateResponse;
        /// <summary>
        /// Counts the calls to PreProcess. The same instance runs once per repository, so this is
        /// the number of the repository just handled (1..nSession).
        /// </summary>
        int nIndex;
        /// <summary>
        /// The number of repositories. The merge happens only when nIndex reaches it; with no
        /// repositories this process is never added.
        /// </summary>
        int nSession = -1;
        string GROUPPROCESSNAME = "HelpCenterGroup";

        /// <summary>
        /// Session process constructor
        /// </summary>
        /// <param name="nSes">the session index</param>
        public SessionStorageProcess(int nSes)
        {
            nSession = nSes;

            aryUpdateResponse = new ArrayList();
        }

        /// <summary>
        /// Gets the current process Event
        /// </summary>
        public override Tvsu.Sdk.Event.IEvent progress
        {
            get
            {
                Sdk.Event.CommonProcessEvent commonEvent = new Tvsu.Sdk.Event.CommonProcessEvent();
                commonEvent.ProcessName = processName;
                commonEvent.GroupProcessName = GROUPPROCESSNAME;
                return commonEvent;
            }
        }

        /// <summary>
        /// Pre process
        /// </summary>
        public override void PreProcess()
        {
            nIndex++;

        }

        /// <summary>
        /// Post process
        /// </summary>
        public override void PostProcess()
        {
        }

        /// <summary>
        /// Start process
        /// </summary>
        public override void Start()
        {
            // UpdateRequest here is the previous help center's response, which Task copied into
            // the request, so the candidates of every repository pile up in this list.
            aryUpdateResponse.AddRange(session.UpdateRequest);
            if (nIndex != nSession)
            {
                // Before the last repository nothing goes into the response, so the next help
                // center starts from an empty request.
                session.SessionState = Session.State.CANDIDATE;
            }
            else
            {
                MergeSessions();
            }

        }

        /// <summary>
        /// Cancel process
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Get the process name
        /// </summary>
        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }

        /// <summary>
        /// Gets the process group name
        /// </summary>
        public override string GroupProcessName
        {
            get
            {
                return GROUPPROCESSNAME;
            }
        }

        /// <summary>
        /// merge sessions to the UpdateResponse
        /// </summary>
        public bool MergeSessions()
        {
            // After the last repository the response is set to the accumulated list itself, not a
            // copy, so the candidates of all repositories go on to the download process.
            session.UpdateResponse = aryUpdateResponse;
            return true;
        }

    }
}
