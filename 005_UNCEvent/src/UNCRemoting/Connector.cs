/*
 * Relays requests from a remoting client to local handlers as events: DoEvent wraps an action and
 * its payload in UNCEventArgs and raises UNCEvent on this same object. Because the class derives
 * from MarshalByRefObject, remote callers work through a proxy while handlers run in the hosting
 * process. Current holds one object that either side can set and read between calls.
 */
namespace UNCRemoting
{
	using System;

	/// <summary>
	/// Summary description for Connector.
	/// </summary>
	/// 
	[Serializable]
	public class Connector : MarshalByRefObject
	{
		object current =null;
		public object Current
		{
			set { current=value;}
			get { return current; }
		}
				
		/// <summary>
		/// Returning null gives the remote object an unlimited lease, so it is not disconnected
		/// after sitting idle.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void DoEvent(UNCAction action, object eventObj)
		{
			// Only the listed actions raise the event; UNCAction.None, or any unlisted value,
			// returns without notifying handlers.
			switch (action)
			{
				case UNCAction.Connect:
					UNCEvent(this, new UNCEventArgs(UNCAction.Connect, eventObj));
					break;
				case UNCAction.DownloadBean:
					UNCEvent(this, new UNCEventArgs(UNCAction.DownloadBean, eventObj));
					break;
				case UNCAction.DownloadFile:
					UNCEvent(this, new UNCEventArgs(UNCAction.DownloadFile, eventObj));
					break;
				case UNCAction.IsFileExist:
					UNCEvent(this, new UNCEventArgs(UNCAction.IsFileExist, eventObj));
					break;
				case UNCAction.IsFolderExist:
					UNCEvent(this, new UNCEventArgs(UNCAction.IsFolderExist, eventObj));
					break;
				case UNCAction.GetFilesInFolder:
					UNCEvent(this, new UNCEventArgs(UNCAction.GetFilesInFolder, eventObj));
					break;
				case UNCAction.GetSubFolder:
					UNCEvent(this, new UNCEventArgs(UNCAction.GetSubFolder, eventObj));
					break;
				case UNCAction.QueryFile:
					UNCEvent(this, new UNCEventArgs(UNCAction.QueryFile, eventObj));
					break;
				case UNCAction.LaunchIE:
					UNCEvent(this, new UNCEventArgs(UNCAction.LaunchIE, eventObj));
					break;
				case UNCAction.DiskSpaceLeft:
					UNCEvent(this, new UNCEventArgs(UNCAction.DiskSpaceLeft, eventObj));
					break;
				case UNCAction.Open:
					UNCEvent(this, new UNCEventArgs(UNCAction.Open, eventObj));
					break;
			}			
		}
		// Declare an event delegate type that has UNCEventArgs as a param.
		public delegate void UNCEventHandler(object sender, UNCEventArgs e);

		// Declare a UNCEvent of type UNCEventHandler.
		public event UNCEventHandler UNCEvent;	
	}
}
