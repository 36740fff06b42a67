using System;

namespace Tvsu.Sdk.Event
{
    /// <summary>
    /// Progress of a whole task and the event of its current process
    /// </summary>
    public class TaskEvent
    {
        /// <summary>
        /// Progress of the whole task; Event.Progress is that of its current process.
        /// </summary>
        public int Progress { get; set; }
        public ProcessEvent Event { get; set; }
    }
}
