using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Tvsukernel;
using Tvsu.Beans;
using Tvsu.Util.Log;

namespace Tvsukernel.Logic
{
    /// This class handles all the logic for the license agreements,
    /// including checking the status of coreqs and handling deferred coreqs.
    /// This is done by running a (slightly modified) depth-first search
    /// through the tree. The class then creates new arrays of Updates
    /// with the correct updates included.
    ///
    /// Modifications to the depth-first search::
    ///     - loops through array of updates instead of through its own stack,
    ///       so there is no "pushing onto stack"
    ///     - checks for children in a seperate list
    ///     - then checks current node
    ///     - if current node (and all children) are accepted, continues on to sibling
    ///     - if declined, removes this node and all it's siblings, restarts one level up
    ///
    /// The tree is represented by several arrays of the Coreq class.  Each of these
    /// classes contains an Update and a list of it's coreqs.  For the main tree,
    /// the top level is represented by the updates being shown on the Pick List
    /// screen: all non-deferred and non-installed updates.
    /// Since only one update will be at the top level, there is a single array of Coreqs,
    /// and then the list within this Coreq class is checked to see what correqs are needed
    /// for that top level.
    /// 

    class LicenseHandling
    {
        #region Members

        TvsuLogger logger = TvsuLogger.Instance;
        
        // controller that checks the license
        GUIController controller;     
        
        // original update arrays
        Update[] installdetails, deferdetails, alldetails;

        // list of updates being installed, with their coreqs lists
        ArrayList installupdateslist;

        // the deferred upates with their coreqs lists
        ArrayList deferupdateslist;
        
        // a list of all updates with their coreqs lists (no licenses will be shown on this list)
        ArrayList allupdateslist;

        // index to lookup update info by name
        Hashtable index;

        // a list of what updates have already been asked for the license agreement
        bool[] askedlicense;

        // a list of the answers to the license agreement
        bool[] acceptedlicense;

        // names of the updates whose coreqs have already been added
        ArrayList addedcoreqs = new ArrayList();

        // names of the updates whose coreqs are being checked
        ArrayList checkingcoreqs = new ArrayList();
        #endregion

        #region Constructor

        /// <summary>
        /// Every update named in the install or defer arrays, or as a coreq, must also be in
        /// alldetails. All lookups go through the index built from alldetails, and a missing name
        /// leaves Int32.Parse with a null string, which throws. Two entries with the same name and
        /// version make Hashtable.Add throw.
        /// </summary>
        public LicenseHandling(Update[] installdetails, Update[] deferdetails, Update[] alldetails, GUIController c)
        {
            controller = c;
            // The index must exist before the GetList calls. Only the alldetails call (makeindex
            // true) fills it.
            index = new Hashtable();
            installupdateslist = GetList(installdetails, false);

            // the defer array may be null if it is getdeferred
            if (deferdetails == null)
                deferdetails = new Update[0];

            deferupdateslist = GetList(deferdetails, false);
            // allupdateslist is built in the same order as alldetails, so one index position
            // addresses both. allupdateslist[pos] holds the coreq tree of alldetails[pos].
            allupdateslist = GetList(alldetails, true);

            this.alldetails = alldetails;

            // initialize large arrays to size of all updates
            askedlicense = new bool[alldetails.Length];
            for (int i = 0; i < alldetails.Length; i++)
                askedlicense[i] = false;

            acceptedlicense = new bool[alldetails.Length];
            for (int i = 0; i < alldetails.Length; i++)
                acceptedlicense[i] = false;
        }
        #endregion

        #region Getters

        /// <summary>
        /// Returns the list of updates to be installed (install/pick list)
        /// </summary>
        public Update[] InstallDetails
        {
            get
            {
                return installdetails;
            }
        }

        /// <summary>
        /// Returns the list of deferred updates to be installed
        /// </summary>
        public Update[] DeferDetails
        {
            get
            {
                return deferdetails;
            }
        }

        #endregion

        #region Construct Lists

        /// <summary>
        /// Generates list for a set of updates
        /// </summary>
        private ArrayList GetList(Update[] details, bool makeindex)
        {
            ArrayList templist = new ArrayList();
            for (int i = 0; i < details.Length; i++)
            {
                // Lookup key is the name and version joined with no separator, e.g. "abc" and
                // "1.0" give "abc1.0". It must stay identical to Coreq.Name, or index lookups
                // miss.
                String name = details[i].Package.Name + details[i].Package.Version;            // create name to lookup update later

                // check that this update has pre-req retrieval (update becomes null if any sub-UNC's were not able to be downloaded
                if (details[i].Detector != null)
                    templist.Add(new Coreq(details[i], GetCoreqList(details[i].Detector.CoreqUpdates)));
                else
                    templist.Add(new Coreq(details[i], GetCoreqList(null)));

                if (makeindex)
                {
                    logger.Info("Add key to Hashtable. Key: " + name + ", value: " + i);
                    // The position is stored as a string and parsed back everywhere, e.g. the
                    // third update is stored as "2".
                    index.Add(name, i + "");        // store the name of the update as the key, value is the position of that update
                }
            }

            return templist;
        }

        /// <summary>
        /// Converts Update list (a list of Updates) to a list of Coreqs
        /// </summary>
        private Coreq[] GetCoreqList(Update[] list)
        {
            if (list != null)           // valid list
            {
                // These child nodes get a null CoreqList. A child's own coreqs are therefore
                // always found through index and allupdateslist, never through the child itself.
                Coreq[] coreqlist = new Coreq[list.Length];
                for (int i = 0; i < list.Length; i++)
                    coreqlist[i] = new Coreq(list[i], null);

                return coreqlist;
            }

            return new Coreq[0];
        }
        #endregion

        #region Process Updates
        /// <summary>
        /// Processes the update lists, determining which updates need the license agreement.
        /// Then adds in the needed coreqs and builds the new update arrays.
        /// </summary>
        public void ProcessUpdates()
        {
            // Order matters. The install pass asks its licenses and pulls in coreqs, which also
            // removes those coreqs from the deferred list, before the deferred pass runs.
            // addedcoreqs is shared by both passes, so an update expanded during the install pass
            // is skipped in the deferred pass. Cached answers mean no license is asked twice.
            ShowLicenses();         // license for the install list
            AddCorequiredUpdates();

            ShowLicensesForDeferred();      // license for deferred list
            AddCorequiredUpdatesForDeferred();

            // InstallDetails and DeferDetails reflect the result only after this runs.
            GenerateArrays();
        }

        /// <summary>
        /// Uses the list (with coreqs) to pass back an array to the controller
        /// </summary>
        private void GenerateArrays()
        {
            // The output holds the Update objects from alldetails, matched by name, not the
            // objects from the arrays passed to the constructor.
            installdetails = new Update[installupdateslist.Count];
            for (int i = 0; i < installdetails.Length; i++)
            {
                Coreq c = (Coreq)installupdateslist[i];
                int pos = Int32.Parse((String)index[c.Name]);
                installdetails[i] = alldetails[pos];
            }

            deferdetails = new Update[deferupdateslist.Count];
            for (int i = 0; i < deferdetails.Length; i++)
            {
                Coreq c = (Coreq)deferupdateslist[i];
                int pos = Int32.Parse((String)index[c.Name]);
                deferdetails[i] = alldetails[pos];
            }
        }

        #region Deferred Lists

        /// <summary>
        /// Determines is license agreement is accepted for current update.  If it is, 
        /// checks for the coreqs of the update.  If the license is denied, then it will
        /// remove this update from the list.
        /// </summary>
        private void ShowLicensesForDeferred()
        {
            int i = 0;
            // Example: with [A,B,C], if B is declined it is removed and C moves to position 1,
            // which is checked next.
            while (i < deferupdateslist.Count)
            {
                Coreq c = null;
                c = (Coreq)deferupdateslist[i];
                if (ConditionSatisfied(c))
                    i++;        // accepted license (do not update position b/c removing from list)
                else            // license declined, remove update from list
                    deferupdateslist.RemoveAt(i);
            }
        }

        /// <summary>
        /// Runs through the original update list and adds in all the coreq updates needed.
        /// </summary>
        private void AddCorequiredUpdatesForDeferred()
        {
            // Count is re-read each pass, so appended coreqs are visited too. They return at once
            // because their names are already in addedcoreqs.
            for (int i = 0; i < deferupdateslist.Count; i++)
            {
                Coreq c = null;
                c = (Coreq)deferupdateslist[i];
                AddCorequiredUpdatesForDeferred(c);
            }
        }

        /// <summary>
        /// Recursive method to search through the entire update tree to add the coreqs.
        /// If the current node is not already deferred, adds the node to the list.
        /// Determines position of update in update (tree) list, finds coreqs and 
        /// runs method on all the coreqs.
        /// </summary>
        private void AddCorequiredUpdatesForDeferred(Coreq current)
        {
            // the coreqs of each update are added once
            if (addedcoreqs.Contains(current.Name))
                return;
            // The name is recorded before recursing, so a cycle (A needs B, B needs A) ends
            // instead of recursing forever.
            addedcoreqs.Add(current.Name);

            // add current
            if (current.Status != UpdateStatus.DEFERRED)
                AddCoreqForDeferred(current);

            // add all coreqs
            int pos = Int32.Parse((String)index[current.Name]);
            Coreq[] coreqlist = ((Coreq)allupdateslist[pos]).CoreqList;
            if (coreqlist.Length != 0)      // current has coreqs
            {
                for (int i = 0; i < coreqlist.Length; i++)
                    AddCorequiredUpdatesForDeferred(coreqlist[i]);
            }
        }

        /// <summary>
        /// Determines if current update is already in list.  If not, add the update to the list
        /// </summary>
        private void AddCoreqForDeferred(Coreq current)
        {
            bool found = false;

            // look through list to see if the update is in there already
            int max = installupdateslist.Count;
            int i = 0;
            while (!found && i < max)
            {
                if (((Coreq)installupdateslist[i]).Name.Equals(current.Name))
                    found = true;
                else
                    i++;
            }

            
            if (!found)
            {
                max = deferupdateslist.Count;
                i = 0;

                while (!found && i < max)
                {
                    if (((Coreq)deferupdateslist[i]).Name.Equals(current.Name))
                        found = true;
                    else
                        i++;
                }

                if(!found)
                    deferupdateslist.Add(current);      // current not in list, adding it

            }
        }
        #endregion


        #region Install Lists

        /// <summary>
        /// Determines is license agreement is accepted for current update.  If it is, 
        /// checks for the coreqs of the update.  If the license is denied, then it will
        /// remove this update from the list.
        /// </summary>
        private void ShowLicenses()
        {
            int i = 0;
            while (i < installupdateslist.Count)
            {
                Coreq c = null;
                c = (Coreq)installupdateslist[i];
                if (ConditionSatisfied(c))
                    i++;        // accepted license (do not update position b/c removing from list)
                else            // license declined, remove update from list
                    installupdateslist.RemoveAt(i);
            }
        }

        /// <summary>
        /// Runs through the original update list and adds in all the coreq updates needed.
        /// </summary>
        private void AddCorequiredUpdates()
        {
            for (int i = 0; i < installupdateslist.Count; i++)
            {
                Coreq c = null;
                c = (Coreq)installupdateslist[i];
                AddCorequiredUpdates(c);
            }
        }

        /// <summary>
        /// Recursive method to search through the entire update tree to add the coreqs.
        /// If the current node is not already in the list, adds the node to the list.
        /// Determines position of update in update (tree) list, finds coreqs and 
        /// runs method on all the coreqs.
        /// </summary>
        private void AddCorequiredUpdates(Coreq current)
        {
            // the coreqs of each update are added once
            if (addedcoreqs.Contains(current.Name))
                return;
            // The name is recorded before recursing, so cyclic coreqs terminate.
            addedcoreqs.Add(current.Name);

            // add current
            AddCoreq(current);
  
            // add all coreqs
            int pos = Int32.Parse((String)index[current.Name]);
            Coreq[] coreqlist = ((Coreq)allupdateslist[pos]).CoreqList;
            if (coreqlist.Length != 0)      // current has coreqs
            {
                for (int i = 0; i < coreqlist.Length; i++)
                    AddCorequiredUpdates(coreqlist[i]);
            }
        }

        /// <summary>
        /// Determines if current update is already in list.  If not, add the update to the list
        /// </summary>
        private void AddCoreq(Coreq current)
        {
            // look through list to see if the update is in there already
            int max = installupdateslist.Count;
            int i = 0;
            bool found = false;
            while (!found && i < max)
            {
                if (((Coreq)installupdateslist[i]).Name.Equals(current.Name))
                    found = true;
                else
                    i++;
            }

            // add current coreq if not in the list
            if (!found)
            {
                // An update is kept in only one list. Once it is on the install list it is taken
                // off the deferred list.
                installupdateslist.Add(current);                
                DeleteUpdateFromDeferredList(current);  // item wasn't already in install list, so remove it from deferred list                
            }
        }

        /// <summary>
        /// Removes the update given from the deferred list of updates.
        /// </summary>
        private void DeleteUpdateFromDeferredList(Coreq current)
        {
            // look through list to see if the update is in there already
            int max = deferupdateslist.Count;
            int i = 0;
            bool found = false;
            while (!found && i < max)
            {
                if (((Coreq)deferupdateslist[i]).Name.Equals(current.Name))
                    found = true;
                else
                    i++;
            }

            // remove current coreq if found in the list
            if (found)
                deferupdateslist.RemoveAt(i);
        }

        #endregion

        #region Accepted License?
        /// <summary>
        /// Determines if all coreqs are satisfied and then decides whether to show the license
        /// of the update given, or to not show it based on its status.
        /// </summary>
        private bool ConditionSatisfied(Coreq current)
        {
            bool accepted = false;
            // Only nodes built by GetList reach here; their CoreqList is never null.
            if (current.CoreqList.Length == 0)  // no coreqs: only examine this update
                accepted = DisplayPackageLicense(current);
            else if (checkingcoreqs.Contains(current.Name))   // coreq of its own coreqs: its license is shown where its check began
                accepted = true;
            else
            {
                // The name is marked before the coreqs are checked, so a cycle back to this update
                // returns true instead of looping. It is unmarked at the end so a later, separate
                // check re-examines the coreqs.
                checkingcoreqs.Add(current.Name);
                // if license for coreqs are not accepted, then the parents don't need to be checked!
                Coreq[] list = current.CoreqList;
                bool check = true;
                // Stops at the first declined coreq; the remaining coreqs are never asked.
                for (int i = 0; check && i < list.Length; i++)
                {
                    // Lookup goes through allupdateslist because entries in list carry a null
                    // CoreqList.
                    if (!ConditionSatisfied((Coreq)allupdateslist[Int32.Parse((String)index[list[i].Name])]))
                    {
                        check = false;      // coreq was declined, don't need to check others
                    }
                }

                // The parent's license is shown only when every coreq was accepted. If one was
                // declined, the parent is never asked and returns false, so the caller removes it.
                if (check)                  // all coreqs accepted or none, show license
                    accepted = DisplayPackageLicense(current);
                checkingcoreqs.Remove(current.Name);
            }

            return accepted;
        }

        /// <summary>
        /// Verifies whether the update is already deferred.  If it is the license
        /// is not shown and will return true.  Otherwise, uses the GUIController
        /// to determine if the user accepted the license.
        /// </summary>
        private bool DisplayPackageLicense(Coreq current)
        {
            bool accept = false;

            // For a local repository with IgnoreLocalLicense set to "YES", the license counts as
            // accepted without asking and nothing is cached.
            if (current.RepositoryType == RepositoryTypes.LOCAL)
            {
                if (Telrevex.Util.StringUtilities.Compare(Tvsu.Environment.EnvironmentManager.Instance.IgnoreLocalLicense, "YES", true))
                {
                    return true;
                }
            }

            int num = Int32.Parse((String)index[current.Name]);

            if (alldetails[num].Status.Equals(UpdateStatus.DEFERRED))           // already deferred: license not needed
                accept = true;
            else if (alldetails[num].LicenseAvailable)                          // license is available for update
            {
                // Each license is asked at most once, whichever path reaches it first. Later
                // checks reuse the stored answer.
                if (!askedlicense[num])
                {
                    accept = controller.AskForLicenseAgreement(alldetails[num]);    // check if user accepted license agreement
                    acceptedlicense[num] = accept;                                  // save result
                    askedlicense[num] = true;                                       // already asked for this license
                }
                else
                    accept = acceptedlicense[num];
            }
            else            // no license, accepted update
                accept = true;

            return accept;
        }
        #endregion  // accept license check
        #endregion  // Process Updates


    }
    #region Class for the Coreq Tree

    /// <summary>
    /// Class designed to represent a tree node.  This node contains the update, and
    /// then replaces the tree structure with an array of all the coreqs for this update.
    /// Therefore, an array of these Coreq classes can be used to represent the tree.
    /// </summary>
    class Coreq {
        Update update;
        Coreq[] coreqlist;

        /// <summary>
        /// Constructor, sets who the update and the list of coreqs are
        /// </summary>
        public Coreq(Update up, Coreq[] list) {
            update = up;
            coreqlist = list;
        }

        /// <summary>
        /// Getter for name, used as a key for the entire Update array
        /// </summary>
        public String Name
        {
            get
            {
                return update.Package.Name + update.Package.Version;        // same key as GetList in license class
            }
        }

        public UpdateStatus Status
        {
            get
            {
                return update.Status;
            }
        }

        public RepositoryTypes RepositoryType
        {
            get
            {
                return update.RepositoryType;
            }
        }

        /// <summary>
        /// Getter for CoreqList for this Update
        /// </summary>
        public Coreq[] CoreqList
        {
            get
            {
                return coreqlist; 
            }
        }
    }
    #endregion

    
}
