namespace Tvsukernel.Logic
{
    /// <summary>
    /// Names of the screens the GUI can start on (GUIModel.CurrentScreen)
    /// </summary>
    public class ScreenNames
    {
        /// <summary>
        /// Being constants, these strings are copied into each assembly that uses them, so changing
        /// a value means rebuilding those assemblies.
        /// </summary>
        public const string WELCOME = "WELCOME";
        public const string SEARCH_PROGRESS = "SEARCH_PROGRESS";
        public const string PICK_LIST = "PICK_LIST";
        public const string DEFERRED = "DEFERRED";
        public const string INSTALL_PROGRESS = "INSTALL_PROGRESS";
        public const string RESULTS = "RESULTS";
        public const string HISTORY = "HISTORY";
    }
}
