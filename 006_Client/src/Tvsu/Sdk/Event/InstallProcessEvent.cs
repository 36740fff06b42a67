/*
 * Carries install progress for event listeners: the description of the update being installed and
 * its count against the total, besides the percentage and process names.
 */
using System;

namespace Tvsu.Sdk.Event
{
    /// <summary>
    /// Progress of a process that installs updates
    /// </summary>
    public class InstallProcessEvent : IEvent
    {
        public int Progress { get; set; }
        public string ProcessName { get; set; }
        public string GroupProcessName { get; set; }
        public string CurrentDescriptionInstalling { get; set; }
        public int CurrentUpdateInstalled { get; set; }
        public int TotalUpdatesToInstall { get; set; }
    }
}
