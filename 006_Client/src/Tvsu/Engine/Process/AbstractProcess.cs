using Tvsu.Sdk.Event;
using Tvsu.Util.Log;
using Tvsu.Util;
using Tvsu.Egather;


namespace Tvsu.Engine.Process
{
    /// <summary>
    /// This abstract class implements the IProcess
    /// </summary>
    public abstract class AbstractProcess : IProcess
    {
        /// <summary>
        /// Never set here; null until a caller assigns it through session. DescriptorLoaderProcess
        /// reads it in PreProcess and PostProcess, so it must be set before those run.
        /// </summary>
        private Session processSession;
        /// <summary>
        /// Null until assigned through Logger. The subclasses shown log through their own
        /// TvsuLogger fields, not this one.
        /// </summary>
        private TvsuLogger tvsuLogger;

        /// <summary>
        /// Default constructor
        /// </summary>
        public AbstractProcess()
        {
        }

        /// <summary>
        /// Gets the event of the current process
        /// </summary>
        public abstract IEvent progress
        {
            get;
        }    
            
        /// <summary>
        /// Gets the name of the process
        /// </summary>
        public abstract string processName
        {
            get;
        }

        /// <summary>
        /// Gets the group of the process
        /// </summary>
        public abstract string GroupProcessName
        {
            get;
        }

        /// <summary>
        /// Gets the logger instance
        /// </summary>
        public TvsuLogger Logger
        {
            get
            {
                return tvsuLogger;
            }
            set
            {
                tvsuLogger = value;
            }
        }

        
        /// <summary>
        /// What to do before starting the execution
        /// Is user's job to assign the session instance
        /// to a new session with the parameters needed by the process
        /// </summary>
        public abstract void PreProcess();
        
        /// <summary>
        /// Set the state session execution
        /// </summary>
        public Session session
        {
            get
            {
                return processSession;
            }
            set
            {
                // Any value is accepted, including null.
                processSession = value;
            }
        }
        
        /// <summary>
        /// What to do after starting the execution
        /// </summary>
        public abstract void PostProcess();
        
        /// <summary>
        /// The process...
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Cancel process
        /// </summary>
        public abstract void Cancel();

        /// <summary>
        /// Pause process
        /// </summary>
        /// <param name="bPause"></param>
        /// <returns></returns>
        public virtual bool Pause(bool bPause)
        {
            // Does nothing and returns false. A process that doesn't override this ignores pause
            // requests.
            return false;
        }
    }
}
