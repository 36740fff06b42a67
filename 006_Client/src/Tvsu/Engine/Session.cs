using System.Collections;
namespace Tvsu.Engine
{
	/// <summary>
	/// A class to save the update status(candidate,installation,view readme,view license)
	/// </summary>
	public class Session
	{
		private IList /* of Update */ updateRequest; //list of all candidate , installation ,view readme ,view license update
		private IList /* of Update */ updateResponse;//list of all candidate response update
		/// <summary>
		/// Until SessionState is set, this holds CANDIDATE, because an enum field starts at zero
		/// and CANDIDATE is the first value.
		/// </summary>
		private State state; // update status such as candidate,installation,view readme,view license
		/// <summary>
		/// Stays null until DeferredUpdates is assigned. Nothing in this class fills or clears it.
		/// </summary>
		private IList /* of Update */ deferredUpdates;

		/// <summary>
		/// the Session should be initialize with the constructor
		/// </summary>
		public Session()
		{
		}		
		
		/// <summary>
		/// The constructor creates none of the lists, so this returns null until a caller assigns
		/// one. The setter keeps the caller's own list object, so later changes to it show up here.
		/// </summary>
		public IList UpdateRequest
		{
			get { return updateRequest;  }
			set { updateRequest = value; }
		}
		
		public IList UpdateResponse
		{
			get { return updateResponse;  }
			set { updateResponse = value; }
		}

		/// <summary>
		/// the enum value to show the update status
		/// </summary>
		public State SessionState
		{
		 get { return state; } 
		 set { state = value; }
		}

		/// <summary>
		/// get/set all deferred updates list
		/// </summary>
		public IList DeferredUpdates
		{
		 get { return deferredUpdates; } 
		 set { deferredUpdates = value; }
		}

        
		/// <summary>
		///  There are six types of update status, please see the detail information for each type
		/// </summary>
		public enum State
		{
			/// <summary>
			/// Detect all the updates and send this updates to servers.
			/// Update may be selected or unselected by the user
			/// </summary>
			CANDIDATE,

			/// <summary>
			/// Server will calculate the applicable updates and send this updates back to client.
			/// update can't be unselected
			/// </summary>
			APPLICABILITY,

			/// <summary>
			/// client will install all the applicable updates.Update can't be unselected
			/// </summary>
			INSTALLATION,

			/// <summary>
			/// client will show the readme file for all the applicable updates
			/// </summary>
			VIEW_README,

			/// <summary>
			/// Client will show the license file for all the applicable updates
			/// </summary>
			VIEW_LICENSE,

			/// <summary>
			/// update is coming 
			/// </summary>
			DOWNLOADING
		}
	}
}
