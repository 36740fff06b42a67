using System;

namespace Tvsu.Beans
{
    /// <summary>
    /// Represents the relation between and update and its coreq (is coreq for) to provide support to the multilevel
    /// coreq functionalty
    /// </summary>
    [Serializable]
    public class CoreqID
    {

        /// <summary>
        /// Default constructor
        /// </summary>
        public CoreqID()
        {

        }
    }
}
