using System.Windows;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// Describes a screen that can take the focus and be given the handlers for its actions
    /// </summary>
    internal interface FocusScreen
    {
        /// <summary>
        /// Gives the focus to the screen
        /// </summary>
        void SetFocusScreen();

        /// <summary>
        /// Assigns the handlers for the screen's actions
        /// </summary>
        /// <param name="eh">The handlers to assign</param>
        void SetActions(RoutedEventHandler[] eh);
    }
}
