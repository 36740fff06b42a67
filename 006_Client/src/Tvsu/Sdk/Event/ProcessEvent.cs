using System;

namespace Tvsu.Sdk.Event
{
    /// <summary>
    /// The event of the current process of a task, with the typed event it came from
    /// </summary>
    public class ProcessEvent : IEvent
    {
        public int Progress { get; set; }
        public string ProcessName { get; set; }
        public string GroupProcessName { get; set; }
        /// <summary>
        /// The typed event properties are set independently, and any of them may be null.
        /// </summary>
        public DownloadProcessEvent DownloadEvent { get; set; }
        public InstallProcessEvent InstallEvent { get; set; }
        public CommonProcessEvent CommonEvent { get; set; }
        public SearchLocalProcessEvent SearchingEvent { get; set; }
    }
}
