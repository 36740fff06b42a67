/*
 * Holds the result of a login prompt: user name, password, whether to save the password and
 * whether the user cancelled, all fixed by the constructor and readable only.
 */
namespace Telrevex.UNC_Authenticator
{
	/// <summary>
	/// Summary description for LoginInfo.
	/// </summary>
	public class LoginInfo
	{
		private string username;
		private string password;
		private bool savepassword;
		private bool usercanceled;

		public LoginInfo(string user, string pass, bool save, bool cancel)
		{
			username = user;
			password = pass;
			savepassword = save;
			usercanceled = cancel;
		}

		public string UserName
		{
			get { return username; }
		}

		public string Password
		{
			get { return password; }
		}

		public bool SavePassword
		{
			get{ return savepassword; }
		}

		public bool UserCanceled
		{
			get { return usercanceled; }
		}
	}
}
