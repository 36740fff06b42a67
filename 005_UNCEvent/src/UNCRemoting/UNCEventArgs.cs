/*
 * Carries an action and its payload through the event raised by Connector; the constructor fixes
 * both, and they are exposed read-only.
 */
namespace UNCRemoting
{
	using System;

	/// <summary>
	/// Summary description for UNCEventArgs.
	/// </summary>
	[Serializable]
	public class UNCEventArgs : EventArgs
	{
		UNCAction currentAction = UNCAction.None;
		object eventObject = null;
		public UNCEventArgs(UNCAction action, Object obj) : base()
		{
			eventObject=obj;
			currentAction = action;
		}
		public UNCAction CurrentAction
		{
			get { return currentAction; }
		}

		public Object CurrentEventObject
		{
			get { return eventObject; }
		}
	}

	/// <summary>
	/// Members take values from 0 in declared order, so None is 9 and DiskSpaceLeft 10; inserting
	/// or reordering members shifts every later value.
	/// </summary>
	public enum UNCAction
	{
		Connect, 
		DownloadBean,
		DownloadFile,
		IsFileExist,
		IsFolderExist,
		GetFilesInFolder,
		GetSubFolder,
		QueryFile,
		LaunchIE,
		None,
		DiskSpaceLeft,
		Open
	};
}
