/*
 * Subclass of CoreqProcessor whose override delegates to the base, so updates are ordered,
 * cancelled and reported exactly as CoreqProcessor does.
 */
using Tvsu.Sdk.Event;
using Telrevex.Util.Log;
using Tvsu.Beans;
using Tvsu.Util.Log;
using Tvsu.Engine;

namespace Tvsu.Coreq
{
    public class OrderOfInstallProcessor : CoreqProcessor
    {

 #region Fields
        static private TvsuLogger tvsuLog = TvsuLogger.Instance;
 #endregion

 #region Implementation of methods
        protected override Update [] ProcessUpdatesImplementation(Update [] updates) 
        {

            return base.ProcessUpdatesImplementation(updates);
        }
 #endregion
    }
}
