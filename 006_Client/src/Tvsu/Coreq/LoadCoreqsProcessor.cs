using System;
using Tvsu.Beans;
using Tvsu.Util.Log;
using System.Collections;
using Telrevex.XmlPackageProcessor;
using System.Text;

namespace Tvsu.Coreq
{
	/// <summary>
	/// Summary description for LoadCoreqsProcessor.
	/// </summary>
	public class LoadCoreqsProcessor : AbstractUpdateProcessor
	{
		private static TvsuLogger tvsuLog = TvsuLogger.Instance;

		/// <summary>
		/// The updates whose coreqs are being walked, so that updates that are coreqs of each other are not walked without end
		/// </summary>
		private ArrayList walkingUpdates = new ArrayList();

		/// <summary>
		/// Coreqs must be loaded on every candidate before the filtering and ordering below use
		/// Detector.
		/// </summary>
		protected override Update[] ProcessUpdatesImplementation(Update[] ups) 
		{
			Tvsu.Gur.GUR2.CandidateUpdates = ups;

			foreach (Update up in ups)
				up.LoadUpdateCoreqs();

			tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info,"Candidate list:\r\n" + GetUpdateListAsString(ups));
  
			// Only updates without a coreq list, either no Detector or a null CoreqUpdates, stay
			// at the top level.
			Update [] updates = GetUncoreqUpdates(ups);
			// Non-immediate reboots come first, then immediate, then immediate_when_silent,
			// keeping the input order within each group. For example, [X immediate, Y none, Z
			// when_silent] becomes Y, X, Z.
			updates = OrderUpdatesByRebootType(updates);
			updates = OrderUpdatesByCoreq(updates,ups);

			tvsuLog.Logger.Log(Telrevex.Util.Log.Level.Info,"Resulted order of candidate list:\r\n"+GetUpdateListAsString(updates));

			return updates;
		}
        
		/// <summary>
		/// Gets a list of updates with no coreqs among the ups parameter
		/// </summary>
		/// <param name="ups">A list of updates with the corresponding Detector information already loaded</param>
		/// <returns>A list of updates with no coreq among the ups parameter</returns>
		private Update [] GetUncoreqUpdates(Update[] ups) 
		{
			ArrayList uncoreqEnabledUpdates = new ArrayList();
			foreach (Update up in ups) 
			{
				if (up.Detector != null && up.Detector.CoreqUpdates != null) 
				{
					// walkingUpdates guards against updates that are coreqs of each other.
					if (walkingUpdates.IndexOf(up) < 0)
					{
						walkingUpdates.Add(up);
						GetUncoreqUpdates(up.Detector.CoreqUpdates);
						walkingUpdates.Remove(up);
					}
				}
				else
					uncoreqEnabledUpdates.Add(up);
			}

			return (Update[])uncoreqEnabledUpdates.ToArray(typeof(Update));
		}

		/// <summary>
		/// Place the updates to be rebooted at the end of the update queue
		/// </summary>
		/// <param name="ups"></param>
		/// <returns>
		/// A update list that has placed the updates to be rebooted at the end of the update queue
		/// </returns>
		private Update [] OrderUpdatesByRebootType(Update[] ups) 
		{
			ArrayList updates = new ArrayList();
			foreach (Update up in ups)
				if (up.Package.Reboot == null || (up.Package.Reboot.Type != RebootType.immediate &&
					up.Package.Reboot.Type != RebootType.immediate_when_silent))
					updates.Add(up);

			foreach (Update up in ups) {
				if (up.Package.Reboot!=null && up.Package.Reboot.Type == RebootType.immediate)
					updates.Add(up);
			}

			foreach (Update up in ups) {
				if (up.Package.Reboot!=null && up.Package.Reboot.Type == RebootType.immediate_when_silent)
					updates.Add(up);
			}

			return (Update[])updates.ToArray(typeof(Update));
		}

		/// <summary>
		/// Gets an ordered list of updates that preserves the coreq relation
		/// </summary>
		/// <param name="ups">A list to be ordered</param>
		/// <param name="updates">A list with coreq information setted</param>
		/// <returns>An ordered list of updates that preserves the coreq relation</returns>
		private Update [] OrderUpdatesByCoreq(Update[] ups, Update [] updates) 
		{
			ArrayList resultedUpdates = new ArrayList();
			foreach (Update up in ups) 
			{
				foreach (Update availUpdate in updates)
					if (availUpdate.Equals(up) && resultedUpdates.IndexOf(up) < 0) 
						resultedUpdates.Add(up);

				// If the update has coreqs, this must be solved first
				if (up.Detector != null && up.Detector.ChildUpdates != null && walkingUpdates.IndexOf(up) < 0)
				{
					walkingUpdates.Add(up);
					// walkingUpdates keeps a child chain that loops back to an ancestor from
					// recursing forever.
					FilterUpdates(resultedUpdates,OrderUpdatesByCoreq(up.Detector.ChildUpdates,updates));
					walkingUpdates.Remove(up);
				}
			}
			
			return (Update[])resultedUpdates.ToArray(typeof(Update));
		}

		/// <summary>
		/// Moves each update to the end of list. For example, list [C, A] with updates [C] becomes
		/// [A, C], so children end up after the parent.
		/// </summary>
		private void FilterUpdates(ArrayList list, Update[] updates) 
		{
			foreach (Update u in updates) 
			{
				if (list.IndexOf(u) >= 0)
					list.Remove(u);
				list.Add(u);
			}
		}
		private string GetUpdateListAsString(Update[] ups) 
		{
			StringBuilder sb = new StringBuilder();
			string rebootStr;
			foreach (Update up in ups) 
			{
				if (up.Package.Reboot!=null)
				{
					// Logs the numeric enum value, not its name.
					rebootStr = ((int)up.Package.Reboot.Type).ToString();
				}
				else
					rebootStr = "null";

				sb.AppendFormat("{0}[reboot type {1}]\r\n",up.Title,rebootStr);
			}
			return sb.ToString();
		}
	}
}
