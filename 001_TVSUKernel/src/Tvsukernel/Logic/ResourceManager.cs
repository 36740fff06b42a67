using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Tvsu.Nls;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// Gives the GUI its texts (from the NLS resources of the active language), its images and its skin
    /// </summary>
    public class ResourceManager
    {
        /// <summary>
        /// The skins of the application (EnvironmentManager.Skin)
        /// </summary>
        public enum DualSkins { EVRITRA, THINK };

        private static DualSkins skin = DualSkins.EVRITRA;
        /// <summary>
        /// Set this before reading any text, welcome or license member. None of them check it for
        /// null.
        /// </summary>
        private static NlsResources nls;

        public static DualSkins Skin
        {
            get { return skin; }
            set { skin = value; }
        }

        public static NlsResources Nls
        {
            get { return nls; }
            set { nls = value; }
        }

        /// <summary>
        /// The text of an NLS id, with its {0}, {1}... replaced by the arguments
        /// </summary>
        /// <param name="id">Id of the string in the resources</param>
        /// <param name="args">Values of the arguments of the string</param>
        /// <returns>The text, or null when the resources lack the id</returns>
        public static string GetString(string id, params string[] args)
        {
            string text = nls.TranslatedStrings[id];
            // With no arguments the text comes back untouched, so braces in it need no escaping.
            // With arguments, String.Format throws FormatException on a stray brace or on an index
            // past args.
            if (text == null || args.Length == 0)
                return text;
            return String.Format(text, args);
        }

        /// <summary>
        /// A size in bytes as the user reads it (bytes, KB, MB or GB)
        /// </summary>
        public static string GetByteSize(long bytes)
        {
            // Steps are powers of 1024 and the number uses the current culture. For example, 1023
            // gives "1023 bytes", 1536 gives "1.5 KB", 5242880 gives "5.0 MB" and 1610612736 gives
            // "1.50 GB".
            if (bytes < 1024)
                return bytes + " bytes";
            if (bytes < 1024 * 1024)
                return (bytes / 1024.0).ToString("0.0", CultureInfo.CurrentCulture) + " KB";
            if (bytes < 1024L * 1024 * 1024)
                return (bytes / (1024.0 * 1024)).ToString("0.0", CultureInfo.CurrentCulture) + " MB";
            return (bytes / (1024.0 * 1024 * 1024)).ToString("0.00", CultureInfo.CurrentCulture) + " GB";
        }

        /// <summary>
        /// The size a text takes in the font of the messages of the system
        /// </summary>
        public static Size MeasureTextSize(string text, double fontSize)
        {
            // A null text is measured as empty. With pixelsPerDip at 1.0, the size is in
            // device-independent units.
            FormattedText formatted = new FormattedText(text ?? "", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                fontSize, Brushes.Black, 1.0);
            return new Size(formatted.Width, formatted.Height);
        }

        public static string ProductName
        {
            get { return GetString("PRODUCT_NAME"); }
        }

        public static string ActiveUpdateName
        {
            get { return GetString("ACTIVE_UPDATE_NAME"); }
        }

        /// <summary>
        /// Path of the welcome text
        /// </summary>
        public static string WelcomeText
        {
            get { return nls.WelcomeText; }
        }

        /// <summary>
        /// Path of the welcome text shown when the scheduler is hidden or disabled
        /// </summary>
        public static string WelcomeTextNoScheduler
        {
            get { return nls.WelcomeTextNoScheduler; }
        }

        /// <summary>
        /// Text of the license notice
        /// </summary>
        public static string LicenseNotice
        {
            get { return nls.License; }
        }

        #region Images
        /// <summary>
        /// Every read builds a new BitmapImage, so two reads of the same property never return the
        /// same object.
        /// </summary>
        public static ImageSource ProcessingStatus { get { return GetImage("processing.png"); } }
        public static ImageSource DoneStatus { get { return GetImage("done.png"); } }
        public static ImageSource FailedStatus { get { return GetImage("failed.png"); } }
        public static ImageSource CancelingStatus { get { return GetImage("canceling.png"); } }
        public static ImageSource ClosingStatus { get { return GetImage("closing.png"); } }
        public static ImageSource Expand { get { return GetImage("expand.png"); } }
        public static ImageSource Collapse { get { return GetImage("collapse.png"); } }
        public static ImageSource ExpandDisabled { get { return GetImage("expand_disabled.png"); } }

        private static ImageSource GetImage(string name)
        {
            // This pack URI points into the Images folder of the Tvsukernel assembly. The file
            // must be built into that assembly as a Resource, or loading fails.
            return new BitmapImage(new Uri("pack://application:,,,/Tvsukernel;component/Images/" + name));
        }
        #endregion Images
    }
}
