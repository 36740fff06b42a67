using System;
using System.IO;
using Tvsu.Egather;
using Tvsu.Util.Log;

using Level = Telrevex.Util.Log.Level;

namespace Tvsu.Gur
{
    /// <summary>
    /// When the debugging of the GUR is enabled (DebugEnable), writes to the log each descriptor that is
    /// evaluated and the values of the system it is evaluated against
    /// </summary>
    public class GurDebugger
    {
        private static TvsuLogger logger = TvsuLogger.Instance;
        private EgatherParser parser;

        public GurDebugger(EgatherParser parser)
        {
            this.parser = parser;
        }

        /// <summary>
        /// Logs the full text of the descriptor file, then the MTM, OS and BIOS the parser reports;
        /// a null parser skips the system line.
        /// </summary>
        public void Start(string xmlPath)
        {
            // Failures such as a missing or unreadable file are only logged as a warning and never
            // reach the caller.
            try
            {
                logger.Logger.Log(Level.Info, "GUR debug of " + xmlPath + System.Environment.NewLine + File.ReadAllText(xmlPath));
                if (parser != null)
                {
                    logger.Logger.Log(Level.Info, "GUR debug, system: MTM " + parser.MTM + ", OS " + parser.OS + ", BIOS " + parser.Bios);
                }
            }
            catch (Exception e)
            {
                logger.Logger.Log(Level.Warning, "GUR debug of " + xmlPath + " failed", e);
            }
        }
    }
}
