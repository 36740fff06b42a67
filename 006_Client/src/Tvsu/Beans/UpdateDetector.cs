/*
 * Works out, for one update, whether it is already installed, whether its co-requisite updates are
 * satisfied, and what severity it ends up with. LoadCoreqDependency is the main entry point. It
 * creates a GUR2 evaluator in the package's local folder, evaluates installation and then
 * dependencies, records the co-requisites and applies any severity override. The
 * LoadSeverityOverride overloads only apply the override, and LoadCoreqs only fetches the
 * co-requisites. ChildUpdates searches the opposite way, through GUR2.CandidateUpdates, for
 * updates that list this one as a co-requisite.
 */
using System;
using System.Collections;
using Telrevex.XmlPackageProcessor;
using Tvsu.Gur;
using Tvsu.Environment;
using Tvsu.Util.Log;
using Telrevex.Util.Log;
using System.IO;
using Telrevex.Util;

namespace Tvsu.Beans
{
	/// <summary>
	/// Update detector: package level detections and criteria evaluations for individual update
	/// </summary>
	public class UpdateDetector
	{
        private Update update;
        /// <summary>
        /// Set by LoadSeverityOverride or LoadCoreqDependency. CalculateUpdateSeverityOverride
        /// reads it, so each of those methods creates it before calling that method.
        /// </summary>
        private GUR2 gur;
        private Update[] coreqUpdates; 
        private bool detectInstalled;
        private bool detectDependence;
        private TvsuLogger tvsuLog;






		public UpdateDetector(Update aUpdate)
		{
            update = aUpdate;
            tvsuLog = TvsuLogger.Instance;
            // Until LoadCoreqDependency runs, the update counts as installed and its dependencies
            // as unmet.
            detectInstalled = true;
            detectDependence = false;
		}

        public Update[] ChildUpdates
        {
            get
            {
                // Works on a copy of the candidate list and walks it backwards, so removing an
                // entry never shifts an index not yet visited. An update B survives only if B is
                // not this update and B's co-requisites include an entry with this package's name
                // and version. For example, if B's CoreqUpdates hold A 1.0 and this detector
                // belongs to A 1.0, B is a child.
                ArrayList childUpdates = new ArrayList(GUR2.CandidateUpdates);
                for (int i = childUpdates.Count - 1; i >= 0; i--)
                {

                    Update u = (Update)childUpdates[i];

                    // The object casts force a reference comparison, so only this exact instance
                    // is excluded.
                    if ((object)u != (object)update && u.Detector.CoreqUpdates != null )
                    {
                        bool found = false;
                        foreach (Update currentChildUpdate in u.Detector.CoreqUpdates)
                        {
                          found = found || currentChildUpdate.Package.Name == update.Package.Name && currentChildUpdate.Package.Version ==  update.Package.Version; 	
                        }
                        if(!found)
                        {
                        childUpdates.Remove(u);
                        }
                    }
                    else
                    {
                        childUpdates.Remove(u);
                    }
                }
                
                return childUpdates.ToArray(typeof(Update)) as Update[];
            }
        }

        public Update[] CoreqUpdates
        {
            get
            {
                return coreqUpdates;
            }
        }

        public bool DetectDependence
        {
            get
            {
                if (CoreqUpdates!=null && CoreqUpdates.Length > 0)
                {
                    for (int i=0; i<CoreqUpdates.Length; i++)
                    {
                       // ANDs together every co-requisite's state: each must be installed or have
                       // its own dependencies satisfied, which is checked recursively. The loop
                       // stops at the first failure. The result is written back into the field, so
                       // once it becomes false it stays false.
                       detectDependence = detectDependence && (CoreqUpdates[i].Detector.DetectInstalled || CoreqUpdates[i].Detector.DetectDependence);
                       if (!detectDependence)
                       {
                           break;
                       }

                    }
                }
                return detectDependence;
            }
        }
        

        public bool DetectInstalled
        {
            get
            {
                return detectInstalled;
            }
        }

        private SeverityType CalculateUpdateSeverityOverride()
        {
            // Starts from the package's own severity and keeps it when the override rule does not
            // match or when evaluation throws, in which case the exception is logged at Severe.
            SeverityType severity = update.Package.Severity.Type;
            SeverityType newSeverity = severity;

            bool severityOverride = false;
            try
            {
                FileInfo fileInfo = new FileInfo(update.LocalPath);
                
                if (gur.EvaluateSeverityOverride())
                {
                    severityOverride = true;
                    newSeverity = update.Package.SeverityOverride.Type;

                }
            }
            catch (Exception ex)
            {
                tvsuLog.Logger.Log(Level.Severe, "Problem processing update. " + update.Id, ex);
            }

            if (severityOverride)
            {
                tvsuLog.Logger.Log(Level.Fine, "Severity override changed severity. Update: "
                        + update.Package.Name + " id: " + update.Id + " original severity: "
                        + severity + " new severity: " + newSeverity);
            }

            return newSeverity;
        }

        public void LoadSeverityOverride()
        {
            // Creates the evaluator with CreateGur's single-argument form before computing the
            // severity.
            gur = GUR2.CreateGur(update);
            update.Package.Severity.Type = CalculateUpdateSeverityOverride();
        }

        public void LoadSeverityOverride(bool bFullegather)
        {
            // When bFullegather is false, passes false to CreateGur; otherwise it behaves like the
            // parameterless overload.
            if ( !bFullegather )
                gur = GUR2.CreateGur(update, false);
            else
                gur = GUR2.CreateGur(update);

            update.Package.Severity.Type = CalculateUpdateSeverityOverride();
        }

		public void LoadCoreqDependency()
		{

            // Clears the co-requisite list first, so a list from an earlier run never survives an
            // update that now counts as installed.
            coreqUpdates = null;
			String savedWorkingDirectory = System.Environment.CurrentDirectory;

			try
			{
				// GUR evaluation runs with the package folder as the working directory. The
				// finally block puts the old directory back even if evaluation throws.
				System.Environment.CurrentDirectory = update.LocalPath;
				gur = GUR2.CreateGur(update);
				
				detectInstalled = gur.EvaluateDetectInstall();

				// Dependencies and severity are evaluated only for updates that are not installed;
				// installed ones keep a null coreqUpdates.
				if(!detectInstalled)
				{
					detectDependence = gur.EvaluateDependencies(true);
					
					if(detectDependence)
					{
						coreqUpdates = gur.CoreqUpdates; 
						update.Package.Severity.Type = CalculateUpdateSeverityOverride();
                    }                       
					else if(update.Status == UpdateStatus.INSTALL_AFTER_REBOOT )
					{
						// An update waiting for a reboot whose dependencies no longer hold is
						// marked INSTALL_FAILED. Its dependence flag is forced true.
						detectDependence = true;
						update.Status = UpdateStatus.INSTALL_FAILED;
					}
				}
			}
			finally
			{
				System.Environment.CurrentDirectory = savedWorkingDirectory;
			}
		}

        public void LoadCoreqs()
        {
            // Replaces the co-requisite list directly, without evaluating the installed or
            // dependency state.
            coreqUpdates = GUR2.GetUpdateCoreqs(update);   
        }

        public void RemovedInstalledCoreqs()
        {
            if (coreqUpdates != null)
            {
                ArrayList al = new ArrayList(coreqUpdates);
                for (int i = al.Count - 1; i >= 0; i--)
                {
                    // Drops co-requisites whose detector reports them installed and keeps those
                    // with no detector. The backward loop keeps removal indexes valid.
                    if ((((Update)al[i]).Detector != null && ((Update)al[i]).Detector.DetectInstalled) == true)
                    {
                        al.RemoveAt(i);
                    }
                }

                coreqUpdates = al.ToArray(typeof(Update)) as Update[];
            }
        }
	}
}
