/*
 * Keeps one shared EgatherExecutor and caches the parsers it returns, so an eGatherer profile runs
 * only when no suitable cached result exists. Every read and invalidation goes through a single
 * lock, so a concurrent caller waits for a running collection instead of starting another one. The
 * complete and medium profiles share one cache slot, and bFullExecuted records whether that slot
 * holds a complete result. InvalidateEgather clears all caches so the next request runs eGatherer
 * again.
 */
using System;
using Tvsu.Util.Log;

namespace Tvsu.Egather
{
    public class EgatherManager
    {
        const String EGATHER_COMPLETE = "COMPLETE";
        const String EGATHER_MEDIUM = "MEDIUM";
        const String EGATHER_MINIMAL = "MINIMAL";

        static EgatherExecutor eExecutor = null;
        /// <summary>
        /// Holds the parser from either the complete or the medium run, whichever filled it last.
        /// </summary>
        static EgatherParser eParser = null;
        static EgatherParser eParserMinimal = null;
        static TvsuLogger logger = TvsuLogger.Instance;
        static object completeLock = new object();
        /// <summary>
        /// True only while eParser holds a complete result; InvalidateEgather resets it.
        /// </summary>
        static bool bFullExecuted = false;

        static EgatherManager()
        {
            eExecutor = new EgatherExecutor();
            eParser = null;
            eParserMinimal = null;
        }
      
        /// <summary>
        /// Gets the Egather object
        /// </summary>
        public static EgatherParser Egather
        {
            get
            {
                return GetEgatherParser(EGATHER_COMPLETE);
            }
        }

        public static EgatherParser EgatherMedium
        {
            get
            {
                return GetEgatherParser(EGATHER_MEDIUM);
            }
        }
        public static EgatherParser EgatherMinimal
        {
            get
            {
                return GetEgatherParser(EGATHER_MINIMAL);
            }
        }

        /// <summary>
        /// Gets the Egather Parser object
        /// </summary>
        private static EgatherParser GetEgatherParser(string type)
        {
            EgatherParser parser = null;
            lock (completeLock)
            {
                if (eExecutor == null)
                {
                    eExecutor = new EgatherExecutor();
                }
                try
                {
                    // A type other than the three constants matches no case, and the method then
                    // returns null.
                    switch (type)
                    {
                        case EGATHER_MINIMAL:
                            if (eParserMinimal == null)
                            {
                                logger.Logger.Log(Telrevex.Util.Log.Level.Info, "Running egather minimal.....");
                                parser = eParserMinimal = eExecutor.ExecuteEgatherMinimal();                            
                            }
                            else
                            {
                                parser = eParserMinimal;
                            }
                            break;
                        case EGATHER_COMPLETE:
                            // A cached medium result does not satisfy a complete request: if
                            // medium ran first, bFullExecuted is still false, so the complete
                            // profile runs and replaces eParser.
                            if (eParser == null || !bFullExecuted)
                            {
                                logger.Logger.Log(Telrevex.Util.Log.Level.Info, "Running egather complete.....");
                                parser = eParser = eExecutor.ExecuteEgatherComplete();
                                bFullExecuted = true;
                            }
                            else
                            {
                                parser = eParser;
                            }
                            break;
                        case EGATHER_MEDIUM:
                            // A medium request accepts whatever is cached, so after a complete run
                            // it receives the complete parser without running eGatherer.
                            if (eParser == null)
                            {
                                logger.Logger.Log(Telrevex.Util.Log.Level.Info, "Running egather medium.....");
                                parser = eParser = eExecutor.ExecuteEgatherMedium();
                            }
                            else
                            {
                                parser = eParser;
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Executor failures, such as an EgatherIOException for exit code 1, are logged
                    // and passed on to the caller; the assignment never happened, so the cache is
                    // unchanged and the next request tries again.
                    logger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Unable to execute egather");
                    throw e;
                }
            }
            return parser;
        }

        /// <summary>
        /// Invalidates the Egather object
        /// This is done if you want to run egather again
        /// </summary>
        public static void InvalidateEgather()
        {
            // Clearing under the same lock means an invalidation cannot interleave with a run in
            // GetEgatherParser.
            lock (completeLock)
            {
                if (eParser != null)
                {
                    eParser = null;
                }
                bFullExecuted = false;
                if (eParserMinimal != null)
                {
                    eParserMinimal = null;
                }
            }
        }
    }
}
