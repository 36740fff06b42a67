/*
 * Carries the state of a download for event listeners, adding byte counts to the percentage and
 * process names.
 */
using System;

namespace Tvsu.Sdk.Event
{
    /// <summary>
    /// Progress of a process that downloads files
    /// </summary>
    public class DownloadProcessEvent : IEvent
    {
        public int Progress { get; set; }
        public string ProcessName { get; set; }
        public string GroupProcessName { get; set; }
        public long BytesDownloaded { get; set; }
        public long TotalBytesToDownload { get; set; }

        /// <summary>
        /// Computed on each read, not stored: 1000 total bytes with 300 downloaded gives 700.
        /// </summary>
        public long BytesRemaining
        {
            get { return TotalBytesToDownload - BytesDownloaded; }
        }
    }
}
