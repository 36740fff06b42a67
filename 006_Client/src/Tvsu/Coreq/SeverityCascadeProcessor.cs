using System;
using System.Collections.Generic;
using Tvsu.Util.Log;
using Tvsu.Util;
using Tvsu.Beans;

namespace Tvsu.Coreq
{
    /// <summary>
    /// Overrides the cascaded updates severity according to its parent update
    /// This updates previously following the policy of the CSS Team
    /// According to the rule currents, it's not necessary to implement again
    /// until that policy changes again
    /// </summary>
    public class SeverityCascadeProcessor : AbstractUpdateProcessor
    {
        static TvsuLogger tvsuLog = TvsuLogger.Instance;

        /// <summary>
        /// Implements the ProcessUpdatesImplementation contained in the AbstractUpdateProcessor
        /// Under the current policy the updates are returned without changes
        /// </summary>
        /// <param name="updates">List of updates to be proccessed</param>
        /// <returns>The same updates</returns>        
        protected override Update[] ProcessUpdatesImplementation(Update[] updates)
        {
            // The same array instance is returned, so the caller's input and output are one
            // object.
            return updates;
        }

        /// <summary>
        /// Overrides the updates severity, looking to the parent update
        /// updates that has higher to similar severity than its parent doesn't suffer any change
        /// </summary>
        /// <param name="update">Parent update</param>
        /// <param name="updates"></param>
        private void OverrideCoreqsSeverity(Update update, Update[] updates)
        {
            Update[] coreqUpdates = update.Detector.CoreqUpdates;
            Update coreqUpdate = null;

            if (coreqUpdates != null)
            {
                for (int i = 0; i < coreqUpdates.Length; i++)
                {
                    coreqUpdate = coreqUpdates[i];
                    if (coreqUpdate != null)
                    {
                        // Severity types are compared as integers. With parent 2 and coreq 4, the
                        // coreq takes the parent's severity and its own coreqs are checked against
                        // 2. With parent 3 and coreq 1, the parent takes 1 instead.
                        if (Convert.ToInt32(coreqUpdate.Package.Severity.Type) > Convert.ToInt32(update.Package.Severity.Type))
                        {
                            coreqUpdate.Package.Severity = update.Package.Severity;
                            OverrideCoreqsSeverity(coreqUpdate, updates);
                        }
                        else
                        {
                            // The parent's severity changes inside the loop, so later coreqs are
                            // compared against the new value rather than the original one.
                            update.Package.Severity = coreqUpdate.Package.Severity;
                        }
                    }
                }
            }
        }
    }
}
