using System;
using System.Windows;
using DialogResult = System.Windows.Forms.DialogResult;
using Tvsukernel.FlowScreens;

namespace Tvsukernel.Dialogs
{
    /// <summary>
    /// The message boxes of the application, shown over the main window when there is one.
    /// The result is DialogResult.None when the user accepted the message (OK or Yes),
    /// DialogResult.No when the user declined a question.
    /// </summary>
    public class Messages
    {
        /// <summary>
        /// Every type but QUESTION shows an OK button; INFORMATION and any other value keep the
        /// Information image.
        /// </summary>
        public enum MessageType { ERROR, INFORMATION, QUESTION, WARNING };

        public Messages()
        {
        }

        /// <summary>
        /// Shows a message and waits for the user
        /// </summary>
        /// <param name="message">Text of the message</param>
        /// <param name="caption">Title of the message box</param>
        /// <param name="type">Kind of message: a question asks Yes or No, the others show OK</param>
        /// <param name="topmost">Show the message above every window of the desktop</param>
        /// <returns>DialogResult.None if accepted, DialogResult.No if declined</returns>
        public static DialogResult ShowStaticMessage(string message, string caption, MessageType type, bool topmost)
        {
            Window owner = MainFrame.Instance;
            // Called off the window's thread, the call is passed to its dispatcher and re-entered
            // there. The caller waits for the user's answer.
            if (owner != null && !owner.Dispatcher.CheckAccess())
            {
                return owner.Dispatcher.Invoke(new Func<DialogResult>(() => ShowStaticMessage(message, caption, type, topmost)));
            }

            MessageBoxButton buttons = type == MessageType.QUESTION ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            MessageBoxImage image = MessageBoxImage.Information;
            switch (type)
            {
                case MessageType.ERROR:
                    image = MessageBoxImage.Error;
                    break;
                case MessageType.QUESTION:
                    image = MessageBoxImage.Question;
                    break;
                case MessageType.WARNING:
                    image = MessageBoxImage.Warning;
                    break;
            }
            // DefaultDesktopOnly puts the box above every window of the desktop, so no owner is
            // passed with it.
            MessageBoxOptions options = topmost ? MessageBoxOptions.DefaultDesktopOnly : MessageBoxOptions.None;

            MessageBoxResult result;
            // The main window owns the box only when it is visible and the message is not topmost.
            if (owner != null && owner.IsVisible && !topmost)
                result = MessageBox.Show(owner, message, caption, buttons, image, MessageBoxResult.None, options);
            else
                result = MessageBox.Show(message, caption, buttons, image, MessageBoxResult.None, options);

            // Only an explicit No is reported as No; OK, Yes and anything else give None.
            return (result == MessageBoxResult.No) ? DialogResult.No : DialogResult.None;
        }
    }
}
