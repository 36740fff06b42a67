/*
 * Turns a set of candidate updates into an install order that respects corequisites and child
 * updates. ProcessUpdatesImplementation first runs LoadCoreqsProcessor, loads each update's
 * detector and prunes installed coreqs. It then walks every update with AddUpdateList, which
 * places an update's coreqs ahead of it and its children after it, marking each one PICK_LIST in
 * the database. The ordered array goes through SeverityCascadeProcessor before it is returned. The
 * cancel flag and currentStep are shared with Cancel and Progress: cancelling is honoured only at
 * the checks between stages, and Progress reports the stage out of five.
 */
using System;
using System.Collections;
using System.IO;

using Tvsu.Sdk.Event;
using Telrevex.Util.Log;
using Tvsu.Beans;
using Tvsu.Util.Log;
using Tvsu.Engine;
using Tvsu.Gur;

namespace Tvsu.Coreq 
{
    public class CoreqProcessor : AbstractUpdateProcessor
    {
        /// <summary>
        /// Denominator for Progress: currentStep 3 reports 3/5*100 = 60.
        /// </summary>
        const int numberOfSteps = 5;
        
        /// <summary>
        /// Set by Cancel; checked only between stages of ProcessUpdatesImplementation, which then
        /// returns null instead of a result.
        /// </summary>
        private bool cancel;
        /// <summary>
        /// Stage reached by ProcessUpdatesImplementation; it starts at 0 and is set to 2, 3 and 5,
        /// so Progress reads 0, 40, 60 or 100.
        /// </summary>
        private int currentStep;
        static private TvsuLogger tvsuLog = TvsuLogger.Instance;

        /// <summary>
        /// Promotes each CANDIDATE update in the list to PICK_LIST, in memory and in the database;
        /// other statuses are left as they are.
        /// </summary>
        private void UpdateDatabaseStatus(ArrayList updatesInPickList)
        {
			foreach(Update aUpdate in (Update[])updatesInPickList.ToArray(typeof(Update))) 
			{
				if( aUpdate.Status == UpdateStatus.CANDIDATE ) 
				{
					try 
					{
						// The in-memory status is changed before the database call, so if
						// ChangeStatus throws, the object keeps PICK_LIST and the failure is only
						// logged.
						aUpdate.Status = UpdateStatus.PICK_LIST;
						DataBase.Instance.ChangeStatus(aUpdate, UpdateStatus.PICK_LIST);
					}
					catch(Exception exc) 
					{
						// A failed update is logged and the loop moves on to the next one.
						tvsuLog.Logger.Log(Level.Severe, "Error changing update status: " + aUpdate.Id, exc);
					}
				}
			}
        }

        /// <summary>
        /// Single-update form used by AddUpdateList: only a CANDIDATE becomes PICK_LIST, and a
        /// database error is logged, not thrown.
        /// </summary>
        private void UpdateDatabaseStatus(Update update)
        {
            if( update.Status == UpdateStatus.CANDIDATE ) 
            {
                try 
                {
                    update.Status = UpdateStatus.PICK_LIST;
                    DataBase.Instance.ChangeStatus(update, UpdateStatus.PICK_LIST);
                }
                catch(Exception exc) 
                {
                    tvsuLog.Logger.Log(Level.Severe, "Error changing update status: " + update.Id, exc);
                }
            }
        }

        /* En primer lugar, updatelists es el ArrayList que al final del método contendrá los updates
         * en el orden correcto en función de los corequisites.
         */ 
        private void AddUpdateList(Update update, ArrayList updatelists, ArrayList visitedUpdates)
        { 
            // An update is taken once, and only when it is not installed and its dependencies are
            // detected; IndexOf compares with Equals. Marking it visited before recursing stops
            // coreq cycles: if A lists B and B lists A, the inner call finds A already visited and
            // returns.
            if( -1 == visitedUpdates.IndexOf(update) && !update.Detector.DetectInstalled && update.Detector.DetectDependence )
            { 
                visitedUpdates.Add(update);
                // Every update placed in the order is marked here, including coreqs and children
                // reached only by recursion.
                UpdateDatabaseStatus(update);

                //Se procesan los updates que son coreqs del que nos han pasado como parámetro
                if( update.Detector.CoreqUpdates != null )
                    for( int i=0; i < update.Detector.CoreqUpdates.Length;i++)
                        AddUpdateList(update.Detector.CoreqUpdates[i], updatelists, visitedUpdates);

                // Added after its coreqs and before its children, so for A with coreq B and child
                // C the list grows as B, A, C.
                updatelists.Add(update);
                
                //Se procesan los hijos del update que nos han pasado como parámetro.
                Update [] children = update.Detector.ChildUpdates;
                // A child already visited through an earlier update keeps its earlier position.
                if ( children != null )
                    for( int i=0; i < children.Length;i++)
                        AddUpdateList(children[i], updatelists, visitedUpdates);
            }
        }


        /// <summary>
        /// Returns the ordered updates, null when cancelled between stages, or an empty array when
        /// any stage throws. Detectors must be loaded before any Detector property is read, and
        /// installed coreqs are removed before AddUpdateList follows the coreq links.
        /// </summary>
        protected override Update [] ProcessUpdatesImplementation(Update [] updates) 
        {

            // Runs outside the try block, so an exception from LoadCoreqsProcessor reaches the
            // caller instead of producing an empty array.
            updates = new LoadCoreqsProcessor().ProcessUpdates(updates);
                        
            tvsuLog.Logger.Log(Level.Info, "Beginning Coreq process: Recieved " + updates.Length + "Updates");
            Update [] updateResults = null;
            try
            {
                //El Gur debe tener una lista de los updates candidatos.
                if (cancel) return null;
                // The candidate set is published to GUR2 before detectors are loaded.
                GUR2.CandidateUpdates = updates;

                // Este primer bucle carga en los update sus correspondientes detectores    
                for (int i = 0; i < updates.Length; i++)
                    updates[i].LoadUpdateDetector();

                if (cancel) return null;
                // Only updates that are not installed prune their coreq lists; installed ones are
                // skipped by AddUpdateList anyway.
                for(int i=0;i<updates.Length;i++)
                    if(!updates[i].Detector.DetectInstalled)
                        updates[i].Detector.RemovedInstalledCoreqs();

                if (cancel) return null;

                currentStep = 2;


                ArrayList updatelists = new ArrayList();
                ArrayList visitedUpdates = new ArrayList();
                // Walks the updates in input order, so earlier roots and their coreqs come first
                // in the result.
                for (int i = 0; i < updates.Length; i++)
                    AddUpdateList(updates[i], updatelists, visitedUpdates);
               
                currentStep = 3;
                
                Update [] orderedUpdates = updatelists.ToArray(typeof(Update)) as Update [];
                                
                if (cancel) return null;
                // Its return value is not kept; orderedUpdates is returned as it stands after the
                // call.
                new SeverityCascadeProcessor().ProcessUpdates(orderedUpdates);

                currentStep = 5;

                tvsuLog.Logger.Log( Level.Info, "Ending Coreq process: Return" + orderedUpdates.Length + "Updates");

                updateResults = orderedUpdates;
            }
            catch(Exception exc) 
            {
                tvsuLog.Logger.Log(Level.Severe, "Error processing updates", exc);
                // Any failure yields an empty array rather than null.
                updateResults = new Update[0];
            } 
            
            tvsuLog.Logger.Log( Level.Info, "Ending Coreq process: Return" + updateResults.Length + "Updates");
            return updateResults;
        }

        /// <summary>
        /// Only raises the flag; a run in progress stops at its next cancel check.
        /// </summary>
        public void Cancel() 
        {
            this.cancel = true;
        }

        /// <summary>
        /// Builds a new event on each read; the value is currentStep out of numberOfSteps,
        /// truncated, e.g. step 2 gives 40.
        /// </summary>
        public CommonProcessEvent Progress
        {
            get
            {
                return new CommonProcessEvent()
                {
                    Progress = (int)(((double)this.currentStep / numberOfSteps) * 100)
                };
            }
        }


        /// <summary>
        /// Console driver: reads every .xml file in each session subfolder as an Update, runs the
        /// processor, prints the package name, title and id of each result, then waits for Enter.
        /// </summary>
        public static void Main () 
        {
            string[] folders = Directory.GetDirectories(@"C:\Archivos de programa\ZalneRia\SystemUpdate\session");

            ArrayList alist = new ArrayList();
            for(int i = 0; i < folders.Length; i++) 
            {
                DirectoryInfo dirInfo = new DirectoryInfo(folders[i]);

                ArrayList files = new ArrayList(dirInfo.GetFiles());
                foreach (System.IO.FileInfo file in files) 
                {
                    // The comparison is case-sensitive, so a file ending in .XML is skipped.
                    if( file.Extension != ".xml")
                        continue ;
                        
                    Update update = new Update(folders[i] + @"\" + file);
                    update.LocalPath = folders[i];
                    update.FileName = file.Name; 
                    alist.Add(update);
                }
            }

            CoreqProcessor coreq = new CoreqProcessor();
            Update [] updates = coreq.ProcessUpdates(alist.ToArray(typeof(Update)) as Update[]);
            System.Console.WriteLine(updates);
            foreach(Update aUpdate in updates)
                System.Console.WriteLine(aUpdate.Package.Name + ", " + aUpdate.Title + ", " + aUpdate.Id);
            System.Console.ReadLine();
        }
    }
}
