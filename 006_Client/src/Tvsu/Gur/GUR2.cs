using System;
using System.Collections;
using System.IO;

using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;


using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Egather;
using Tvsu.Util;


using Level=Telrevex.Util.Log.Level;

namespace Tvsu.Gur
{
	public partial class GUR2
	{
        /// <summary>
        /// Logger used in the GUR
        /// </summary>
        private static Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
        /// <summary>
        /// The object responsible in doing the Egather call.
        /// </summary>
        private EgatherParser egatherParser;
        /// <summary>
        /// The package (with all of the update detection methods) that must be evaluated by the GUR.
        /// </summary>
        private PackageElement package;

        /// <summary>
        /// The GurDebugger that wil start a popup with a package viewer showing the package XML and will generate the debug files. 
        /// </summary>
        private GurDebugger gurDebugger;
        /// <summary>
        /// Environment Manager
        /// </summary>
        private EnvironmentManager em ;
        /// <summary>
        /// Set by EvaluateDependencies; null before that call or when the package has no
        /// Dependencies rule.
        /// </summary>
        private Update[] coreqUpdates;
        /// <summary>
        /// Shared by all instances. GetUpdateCoreqs searches only these, so they must be set
        /// beforehand.
        /// </summary>
        private static Update[] candidateUpdates;

        public GUR2()
        {           
            em = EnvironmentManager.Instance;

            //For debugging purposes
            if( em.DebugEnable.Equals("YES") ) 
            {
                gurDebugger = new GurDebugger(EGatherParser);
            }
        }

        /// <summary>
        /// Sets the package and starts the debugger when debugging is enabled.
        /// </summary>
        /// <param name="ud">
        /// An Update 
        /// </param>

        public void SetXmlDescriptor( Update ud )
        {
            package = ud.Package;

            //For debugging purposes
            if( em.DebugEnable.Equals("YES") )
            {
                gurDebugger.Start( ud.FileName );
            }
        }
        

        /// <summary>
        /// Gets the coreqs of the given update from the candidate updates.
        /// </summary>
        /// <returns>
        /// The array of candidate updates named as coreqs of the update, or null if there is none.
        /// </returns>

        public static Update[] GetUpdateCoreqs( Update update )
        {
            // Returns null when no candidates are set. The descriptor path is LocalPath + FileName
            // joined without a separator, so LocalPath must end with one.
            if (candidateUpdates != null)
            {
                ArrayList lstUpdates = new ArrayList();
                CoreqLoader loader = new CoreqLoader(update.LocalPath + update.FileName);
                string[] names = loader.CoreqNames;

                foreach(string name in names)
                {
                    foreach (Update candidate_update in candidateUpdates)
                    {
                         //not the same update
                        if (candidate_update != update)
                        {
                            // Package names compare case-insensitively.
                            if(name.ToLower() == candidate_update.Package.Name.ToLower())
                            {
                                // The break follows only an add, so a candidate already listed
                                // lets the search go on to later candidates of that name.
                                if(lstUpdates.IndexOf(candidate_update) < 0)
                                {
                                    lstUpdates.Add(candidate_update);
                                    break;
                                }
            				}
                        }
                    }
                }
                // No coreqs found gives null, not an empty array.
                if(lstUpdates.Count > 0)
                {
                    return (lstUpdates.ToArray(typeof(Update))) as Update[];
                }
            }
            return null;
		}


        /// <summary>
        /// Always uses the full eGather. Any failure is logged and rethrown as GurException
        /// carrying only the stack trace text.
        /// </summary>
        public static GUR2 CreateGur( Update update )
        {
            GUR2 gur = new GUR2();
            try
            {
                gur.package = update.Package;
                gur.EGatherParser = EgatherManager.Egather;
                // For debugging purposes

                if( gur.em.DebugEnable.Equals("YES") )
                {
                    gur.gurDebugger.Start(Path.Combine( update.LocalPath,update.FileName ));
                }
            }
            catch( Exception e )
            {
                logger.Logger.Log( Level.Severe, "There was a problem creating the GUR2 object");
                throw new GurException(e.StackTrace);
            }

            return gur;
        }

        /// <summary>
        /// bFullEgather picks EgatherManager.Egather, otherwise EgatherManager.EgatherMedium.
        /// </summary>
        public static GUR2 CreateGur( Update update, bool bFullEgather )
        {
            GUR2 gur = new GUR2();
            try
            {
                gur.package = update.Package;
                if (bFullEgather)
                {
                    gur.EGatherParser = EgatherManager.Egather;
                }
                else
                {
                    gur.EGatherParser = EgatherManager.EgatherMedium;
                }
                // For debugging purposes

                if( gur.em.DebugEnable.Equals("YES") )
                {
                    gur.gurDebugger.Start(Path.Combine( update.LocalPath,update.FileName ));
                }
            }
            catch( Exception e )
            {
                logger.Logger.Log( Level.Severe, "There was a problem creating the GUR2 object");
                throw new GurException(e.StackTrace);
            }

            return gur;
        }

        public static Update[] CandidateUpdates
        {
            get { return candidateUpdates; }
            set { candidateUpdates = value; }
        }

        /// <summary>
        /// Gets the list of coreqs if one needed.
        /// </summary>
        public Update[] CoreqUpdates
        {
            get
            {
                return coreqUpdates;
            }
        }
        
        public EgatherParser EGatherParser
        {
            get
            {
                return egatherParser;
            }
            set
            {
                // The evaluators read the parser, so null is refused.
                if (value == null)
                {
                    throw new NullReferenceException("Parser cannot be null");
                }
                this.egatherParser = value;
            }
        }

        /// <summary>
        /// Manual test run of the three evaluations against a local descriptor.
        /// </summary>
        public static void Main(string[] args)
        {
            Update u = new Update(@"D:\Test\9d1z06us\9d1z06usa_2_.xml");
            u.LocalPath = @"D:\Test\9d1z06us\9d1z06usa_2_.xml";
            GUR2 gur2 = GUR2.CreateGur(u);

            Console.WriteLine("Detect Install: " + gur2.EvaluateDetectInstall());

            Console.WriteLine("Dependencies: " + gur2.EvaluateDependencies(false));
            Console.WriteLine("Severity Override: " + gur2.EvaluateSeverityOverride());
        }
	}
}
