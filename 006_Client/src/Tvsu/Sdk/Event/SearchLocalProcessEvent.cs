using System;

namespace Tvsu.Sdk.Event
{
    /// <summary>
    /// Progress of the search of a local repository
    /// </summary>
    public class SearchLocalProcessEvent : IEvent
    {
        public int Progress { get; set; }
        public string ProcessName { get; set; }
        public string GroupProcessName { get; set; }
        /// <summary>
        /// indexRep and totalReps give the position among local repositories; nothing here ties
        /// them to Progress.
        /// </summary>
        public int indexRep { get; set; }
        public int totalReps { get; set; }
        public string CurrentLocalRepository { get; set; }
        public string CurrentSearchingFolder { get; set; }

        /// <summary>
        /// The name of the repository being searched, as the search screen shows it
        /// </summary>
        public string DisplayText
        {
            // Shows only the repository, not CurrentSearchingFolder.
            get { return CurrentLocalRepository; }
        }
    }
}
