using System;
using Tvsu.Util;

namespace Tvsu.Coreq
{
    /// <summary>
    /// This class implements the Policy Template which defines the structure of the algorithm
    /// to process the updates in any way.
    /// It defines a hook that imposes the implementation of such algorithm in  derived classes.
    /// </summary>
    public abstract class AbstractUpdateProcessor
    {        
        /// <summary>
        /// This method is implemented in the derived classes to process the different updates 
        /// according to their rules
        /// </summary>
        /// <param name="updates">Updates that should be processed</param>
        /// <returns>Updates already processed</returns>
        protected abstract Tvsu.Beans.Update[] ProcessUpdatesImplementation(Tvsu.Beans.Update[] updates);
                
        /// <summary>
        /// Validates if the arguments for the algorithm are not null to avoid null reference exceptions
        /// </summary>
        /// <param name="updates">All the updates that should be processed by the algorithm</param>
        /// <exception cref="NullReferenceException"/>
        private void ValidateArguments(Tvsu.Beans.Update[] updates)
        {
            // A null array is rejected before any subclass runs, while an empty array is passed on
            // to the implementation unchanged.
            if (updates == null)
            {
                throw new NullReferenceException("Updates cannot be null");
            }
        }

        /// <summary>
        /// Processes all the updates according to different rules
        /// </summary>
        /// <param name="updates">Updates that should be processed</param>
        /// <returns>The processed updates</returns>
        public Tvsu.Beans.Update[] ProcessUpdates(Tvsu.Beans.Update[] updates)
        {
            // Validation runs before the hook, so subclasses can rely on this template method for
            // the null check instead of repeating it.
            ValidateArguments(updates);
            return ProcessUpdatesImplementation(updates);
        }        
    }
}
