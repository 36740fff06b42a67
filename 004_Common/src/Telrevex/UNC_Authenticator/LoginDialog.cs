/*
 * Builds a fixed-size, always-on-top login form in code, with every visible text supplied by the
 * caller. GetLoginInfo shows it modally and returns the user name, password, save choice and
 * whether the user canceled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telrevex.UNC_Authenticator
{
	/// <summary>
	/// Asks the user for a user name and a password (network share or proxy login).
	/// </summary>
	public class LoginDialog : Form
	{
		/// <summary>
		/// These fields are read back by GetLoginInfo after the dialog closes.
		/// </summary>
		private TextBox userText = new TextBox();
		private TextBox passwordText = new TextBox();
		private CheckBox savePasswordCheck = new CheckBox();

		private LoginDialog(string title, string heading, string user, string password, string savePassword, string ok, string cancel)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = false;
			MinimizeBox = false;
			TopMost = true;
			ClientSize = new Size(360, 170);

			Label headingLabel = new Label();
			headingLabel.Text = heading;
			headingLabel.SetBounds(12, 10, 336, 36);
			Label userLabel = new Label();
			userLabel.Text = user;
			userLabel.SetBounds(12, 52, 110, 20);
			userText.SetBounds(128, 50, 220, 20);
			Label passwordLabel = new Label();
			passwordLabel.Text = password;
			passwordLabel.SetBounds(12, 80, 110, 20);
			passwordText.SetBounds(128, 78, 220, 20);
			passwordText.PasswordChar = '*';
			savePasswordCheck.Text = savePassword;
			savePasswordCheck.SetBounds(128, 104, 220, 20);
			// The save password box starts checked.
			savePasswordCheck.Checked = true;

			Button okButton = new Button();
			okButton.Text = ok;
			okButton.DialogResult = DialogResult.OK;
			okButton.SetBounds(192, 134, 75, 25);
			Button cancelButton = new Button();
			cancelButton.Text = cancel;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.SetBounds(273, 134, 75, 25);
			// Enter presses OK and Escape presses Cancel; each button's DialogResult closes the
			// modal form.
			AcceptButton = okButton;
			CancelButton = cancelButton;

			Controls.AddRange(new Control[] { headingLabel, userLabel, userText, passwordLabel, passwordText, savePasswordCheck, okButton, cancelButton });
		}

		/// <summary>
		/// Shows the dialog with the given texts and waits for the user.
		/// </summary>
		public static LoginInfo GetLoginInfo(string title, string heading, string user, string password, string savePassword, string ok, string cancel)
		{
			// The values are read inside the using block, before the form is disposed.
			using (LoginDialog dialog = new LoginDialog(title, heading, user, password, savePassword, ok, cancel))
			{
				// Any result other than OK, such as Cancel, Escape or closing the window, counts
				// as canceled, yet the typed values are still returned.
				bool canceled = dialog.ShowDialog() != DialogResult.OK;
				return new LoginInfo(dialog.userText.Text, dialog.passwordText.Text, dialog.savePasswordCheck.Checked, canceled);
			}
		}
	}
}
