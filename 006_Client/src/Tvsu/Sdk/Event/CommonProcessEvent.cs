using System;

namespace Tvsu.Sdk.Event
{
    /// <summary>
    /// Progress of a process that only reports a percentage
    /// </summary>
    public class CommonProcessEvent : IEvent
    {
        /// <summary>
        /// Progress is a percentage; the two names identify the reporting process.
        /// </summary>
        public int Progress { get; set; }
        public string ProcessName { get; set; }
        public string GroupProcessName { get; set; }
    }
}
