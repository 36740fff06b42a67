using System.Collections;
using Tvsu.Beans;
using Tvsu.Coreq;
using Tvsu.Sdk.Event;

namespace Tvsu.Engine.Process
{
    /// <summary>
    /// Recognizes, with the GUR, which of the candidate updates apply to this system and are not installed,
    /// in the order of their coreqs, and puts them in the pick list
    /// </summary>
    public class RecognizerProcess : AbstractProcess
    {
        const string PROCESS_NAME = "RecognizerProcess";
        const string GROUPPROCESSNAME = "RecognizerGroup";
        private CoreqProcessor coreqProcessor = new CoreqProcessor();

        /// <summary>
        /// Gets the current process Event
        /// </summary>
        public override IEvent progress
        {
            get
            {
                // The event comes from the coreq processor, so its progress is the processor's;
                // only the names are set on each read.
                CommonProcessEvent commonEvent = coreqProcessor.Progress;
                commonEvent.ProcessName = processName;
                commonEvent.GroupProcessName = GROUPPROCESSNAME;
                return commonEvent;
            }
        }

        public override void PreProcess()
        {
        }

        public override void PostProcess()
        {
        }

        /// <summary>
        /// Evaluates the updates of the request; the applicable ones are the response
        /// </summary>
        public override void Start()
        {
            // UpdateRequest is an untyped list; ToArray(typeof(Update)) gives a typed array and
            // throws InvalidCastException if any element is not an Update.
            Update[] candidates = (Update[])new ArrayList(session.UpdateRequest).ToArray(typeof(Update));
            Update[] applicable = coreqProcessor.ProcessUpdates(candidates);
            foreach (Update update in applicable)
            {
                // Task clears the response between processes, so only these updates reach the next
                // process or, when this is the last one, the task Response.
                session.UpdateResponse.Add(update);
            }
        }

        public override void Cancel()
        {
            coreqProcessor.Cancel();
        }

        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }

        public override string GroupProcessName
        {
            get
            {
                return GROUPPROCESSNAME;
            }
        }
    }
}
