/*
 * Contract for a runnable process: progress event, names used for lookup, session, and lifecycle
 * calls.
 */
using Tvsu.Sdk.Event;

namespace Tvsu.Engine.Process
{
    public interface IProcess
    {
        Tvsu.Sdk.Event.IEvent progress { get;}

        string  processName { get;} // for event and pipe lookup
        Session session { get; set; }
        string GroupProcessName { get;}

        void PreProcess();
        void PostProcess();
        void Start();
        void Cancel();
        bool Pause(bool bPause);

    }
}
