namespace Telrevex.UNC_Authenticator
{
	/// <summary>
	/// Gives access to a repository folder, local or on a network share.
	/// </summary>
	public interface IUncAuthenticator
	{
		/// <summary>
		/// Connects to the folder; throws ConnectionFailureException when it can not be reached.
		/// </summary>
		void Connect(string path);

		/// <summary>
		/// Ends the connection made by Connect. The UNCAuthenticator version skips local folders.
		/// </summary>
		void Disconnect();
	}
}
