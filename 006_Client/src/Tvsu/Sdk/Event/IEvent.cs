/*
 * Progress data an event carries: a progress number with process and group names.
 */
using System;


namespace Tvsu.Sdk.Event
{
    public interface IEvent
    {
        int Progress { get; set;}
        string ProcessName { get; set;}
        string GroupProcessName { get; set; }
        }
}
