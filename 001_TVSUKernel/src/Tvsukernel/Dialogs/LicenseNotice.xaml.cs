/*
 * Shows a modal dialog that displays a license or readme text in a rich text box and reports the
 * user's choice. ShowTextDialog builds it from a file path and caller title, and ShowLicenseNotice
 * builds it from a resource string. Both set the main frame as owner, block in ShowDialog and then
 * read the choice field. Each constructor loads the XAML, lets SetLayout size rows and fill texts
 * for the chosen LicenseType, then loads content. File content first goes through a byte order
 * mark check that picks an encoding, then is read as XAML, RTF or plain text by extension. The
 * choice stays DECLINE unless OK is clicked.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Tvsukernel.FlowScreens;
using Tvsukernel.Logic;

namespace Tvsukernel.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseNotice.xaml
    /// </summary>
    public partial class LicenseNotice : Window
    {
        #region Fields

        /// <summary>
        /// Selects the SetLayout branch; it is fixed at construction.
        /// </summary>
        private LicenseType licenseType;
        /// <summary>
        /// Caller-supplied title. Only the Readme layout shows it; every other type takes its title
        /// from resources.
        /// </summary>
        private string title;
        public enum LicenseType { Readme, PackageLicense, PicklistLicense, ScheduleLicense };
        /// <summary>
        /// Defaults to DECLINE, so closing through Cancel or the close handler returns DECLINE;
        /// only btn_OK_Click changes it.
        /// </summary>
        private Choice choice = Choice.DECLINE;
        #endregion Fields

        /// <summary>
        /// ACCEPT and DONOTSHOW both mean OK was clicked; DONOTSHOW adds that the accept-always box
        /// was checked.
        /// </summary>
        public enum Choice { ACCEPT, DECLINE, DONOTSHOW };

        #region Constructors
        /// <summary>
        /// Constructor that takes title to be displayed in main dialog
        /// </summary>
        /// <param name="path">file path to display</param>
        /// <param name="title">title to display on dialog</param>
        public LicenseNotice(string path, string title, LicenseType showType)
        {
            //Initialize strings
            this.title = title; //we have to pass this down as it's not part of the ResourceManager decode
            // title has to be set before SetLayout, because the Readme case copies it into the
            // heading.
            this.licenseType = showType;

            //Load XAML
            InitializeComponent();

            //Set layout using _showType
            SetLayout(licenseType);

            //Load license text
            LoadFile(path, rtb_license);
        }

        /// <summary>
        /// Constructor to be used when displaying major header string
        /// </summary>
        /// <param name="showType">which type of license to display</param>
        public LicenseNotice(LicenseType showType)
        {
            //Initialize strings
            this.licenseType = showType;

            //Laod XAML
            InitializeComponent();

            //Set layout to be appropriate to show type
            SetLayout(licenseType);
            // The resource text is appended as plain text, not parsed as RTF or XAML; a null or
            // empty string leaves the box as the XAML created it.
            LoadString(ResourceManager.LicenseNotice, rtb_license);
        }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Show a license type window
        /// </summary>
        /// <param name="path">file path to display</param>
        /// <param name="title">title to display on dialog</param>
        /// <param name="showType">which type of resource to display</param>
        /// <returns>Choice made (ACCEPT or DECLINE)</returns>
        public static Choice ShowTextDialog(string path, string title, LicenseType showType)
        {
            LicenseNotice dlg = new LicenseNotice(path, title, showType);
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.Owner = MainFrame.Instance as Window;
            dlg.Activate();
            // ShowDialog blocks until the window closes, so the choice read on return is final.
            dlg.ShowDialog();

            return dlg.choice;
        }
        /// <summary>
        /// Unlike ShowTextDialog, keeps the default startup location and sets Topmost so the notice
        /// stays above other windows.
        /// </summary>
        public static Choice ShowLicenseNotice(LicenseType licenseType)
        {
            LicenseNotice dlg = new LicenseNotice(licenseType);
            dlg.Owner = MainFrame.Instance as Window;
            dlg.Topmost = true;
            dlg.ShowDialog();
            return dlg.choice;
        }

        /// <summary>
        /// Set layout considering length lines included in resource texts
        /// </summary>
        /// <param name="showType"></param>
        private void SetLayout(LicenseType showType)
        {
            // Heading rows are sized from an estimated count of wrapped lines: the heading's width
            // at font size 10.5, integer-divided by 450, plus one, times 25 pixels. Example: a
            // width of 1000 gives 1000/450 = 2, plus 1 is 3 lines, so the row is 75 pixels; a
            // width of 300 gives 1 line and 25 pixels.
            int numberOfLines = 0;
            switch (showType)
            {
                // Readme is a view-only layout: both descriptions and both buttons are hidden and
                // their rows set to zero, leaving only a 7-pixel button row under a tall content
                // area.
                case LicenseType.Readme:
                    //Description 1 and 2 Rows
                    tb_desc1.Visibility = Visibility.Hidden;
                    tb_desc2.Visibility = Visibility.Hidden;
                    btn_Cancel.Visibility = Visibility.Hidden;
                    btn_OK.Visibility = Visibility.Hidden;

                    //DescDesc1 Row
                    descDesc1Row.Height = new GridLength(0);

                    //DescContent
                    descContentRow.Height = new GridLength(0x1B8); //<!-- 440 -->

                    //ButtonRow
                    buttonRow.Height = new GridLength(7);

                    //DescDesc2 Row
                    descDesc2Row.Height = new GridLength(0);

                    //DescCheckbox Row
                    descCheckboxRow.Height = new GridLength(0);

                    //Column 2 width
                    column2.Width = new GridLength(150);

                    tb_title.Text = title;
                    break;

                // Package licenses show one heading and OK/Cancel but hide the second description
                // and the accept-always checkbox, so the user cannot pick the do-not-show option.
                case LicenseType.PackageLicense:
                    tb_desc2.Visibility = Visibility.Hidden;
                    cb_acceptAlways.Visibility = Visibility.Hidden;
                    // s and size are declared here but belong to the whole switch block's scope,
                    // so the later cases reuse them by plain assignment.
                    string s = ResourceManager.GetString("PACKAGE_LICENSE_HEADING_TEXT");
                    Size size = ResourceManager.MeasureTextSize(s, 10.5);

                    numberOfLines = ((int)size.Width / 450) + 1;

                    //DescDesc1 Row
                    descDesc1Row.Height = new GridLength(25 * numberOfLines);

                    //DescContent
                    descContentRow.Height = new GridLength(0x172); //<!-- 370 -->

                    //DescDesc2 Row
                    descDesc2Row.Height = new GridLength(0);

                    //DescCheckbox Row
                    descCheckboxRow.Height = new GridLength(0);

                    //Column 2 width
                    column2.Width = new GridLength(200);

                    tb_desc1.Text = ResourceManager.GetString("PACKAGE_LICENSE_HEADING_TEXT");
                    tb_title.Text = ResourceManager.GetString("PACKAGE_LICENSE_TEXT");
                    break;

                // The schedule and picklist layouts are the same apart from the heading string and
                // the marker comment; both show the explanation and accept-always texts.
                case LicenseType.ScheduleLicense:
                    s = ResourceManager.GetString("LICENSE_NOTICE_HEADING2_TEXT");
                    size = ResourceManager.MeasureTextSize(s, 10.5);

                    numberOfLines = ((int)size.Width / 450) + 1;
                    
                    //DescDesc1 Row
                    descDesc1Row.Height = new GridLength(25 * numberOfLines);

                    //DescContent
                    descContentRow.Height = new GridLength(230); 

                    //TextBlock texts
                    tb_desc1.Text = ResourceManager.GetString("LICENSE_NOTICE_HEADING2_TEXT");
                    tb_desc2.Text = ResourceManager.GetString("LICENSE_NOTICE_EXP_TEXT");
                    tb_acceptAlways.Text = ResourceManager.GetString("DO_NOT_SHOW_LICENSE_TEXT");
                    tb_title.Text = ResourceManager.GetString("LICENSE_NOTICE_TEXT");
                    break;

                case LicenseType.PicklistLicense:
                    s = ResourceManager.GetString("LICENSE_NOTICE_HEADING1_TEXT");
                    size = ResourceManager.MeasureTextSize(s, 10.5);

                    numberOfLines = ((int)size.Width / 450) + 1;

                    //DescDesc1 Row
                    descDesc1Row.Height = new GridLength(25 * numberOfLines);

                    //DescContent
                    descContentRow.Height = new GridLength(230); //<!-- 230 -->

                    tb_desc1.Text = ResourceManager.GetString("LICENSE_NOTICE_HEADING1_TEXT");
                    tb_desc2.Text = ResourceManager.GetString("LICENSE_NOTICE_EXP_TEXT");
                    tb_acceptAlways.Text = ResourceManager.GetString("DO_NOT_SHOW_LICENSE_TEXT");
                    tb_title.Text = ResourceManager.GetString("LICENSE_NOTICE_TEXT");
                    break;

                default:
                    break;
            }

            //Now set button texts
            btn_OK.Content = ResourceManager.GetString("OK_TEXT");
            btn_Cancel.Content = ResourceManager.GetString("CANCEL_TEXT");
        }

        private void OnWindowBKLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by pressing on its background.
            this.DragMove();
        }
        private void OnWindowCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Load string back in
        /// </summary>
        /// <param name="str"></param>
        /// <param name="richTextBox"></param>
        private static void LoadString(string str, RichTextBox richTextBox)
        {
            if (string.IsNullOrEmpty(str))
                return;
            // Appends to whatever the box already holds rather than replacing it.
            richTextBox.AppendText(str);
        }

        /// <summary>
        /// Load RTB with text contained on file injest
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="richTextBox"></param>
        private static void LoadFile(string filename, RichTextBox richTextBox)
        {
            // A null, empty or missing path returns without loading anything.
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return;
            Encoding encoding = GetEncoding(filename);

            // The StreamReader is used only for its BaseStream, which is still at position zero.
            // XAML and RTF bytes therefore go to TextRange.Load without the detected encoding;
            // only the plain-text branch decodes with it. Disposing the base stream at the end of
            // the using closes the file.
            using (Stream strmFile = new StreamReader(filename, encoding).BaseStream)
            {
                // The range spans the whole document, so Load replaces any existing content.
                TextRange range = new TextRange(
                richTextBox.Document.ContentStart,
                richTextBox.Document.ContentEnd);
                string dataFormat = DataFormats.Text;
                string extension = Path.GetExtension(filename);
                // The extension match ignores case, so ".RTF" loads as RTF too; any other
                // extension, or none, is read as plain text.
                if (string.Compare(extension, ".xaml", true) == 0)
                {
                    dataFormat = DataFormats.Xaml;
                    range.Load(strmFile, dataFormat);
                }
                else if (string.Compare(extension, ".rtf", true) == 0)
                {
                    dataFormat = DataFormats.Rtf;
                    range.Load(strmFile, dataFormat);
                }
                else
                {
                    StreamReader sr = new StreamReader(strmFile, encoding);
                    richTextBox.AppendText(sr.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Get Character Set from file
        /// </summary>
        /// <param name="name">file name</param>
        /// <returns>Used character set</returns>
        private static Encoding GetEncoding(string name)
        {
            // Opens the file separately just to sniff its first bytes, and closes it before
            // LoadFile opens its own reader.
            FileStream fs = new FileStream(name, FileMode.Open, FileAccess.Read);
            Encoding result = GetEncoding(fs);
            fs.Close();
            return result;
        }

        /// <summary>
        /// Get Character encoding set
        /// </summary>
        /// <param name="fs">injest file stream</param>
        /// <returns>encoding used</returns>
        private static Encoding GetEncoding(FileStream fs)
        {
            BinaryReader r = new BinaryReader(fs, System.Text.Encoding.Default);
            // Reads up to three bytes; a shorter file yields a shorter array.
            byte[] ss = r.ReadBytes(3);
            r.Close();

            //Determine search set
            if (ss.Length >= 2 && ss[0] >= 0xEF)
            {
                // Only a first byte of 0xEF or higher can start the byte order marks checked here:
                // EF BB BF for UTF-8, FE FF for big-endian UTF-16, FF FE for little-endian UTF-16.
                // Anything else, including a file under two bytes, gets Encoding.Default. Example:
                // bytes FF FE 41 return Encoding.Unicode, while a two-byte file EF BB returns
                // Default because the third byte is missing.
                if (ss.Length >= 3 && ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF) { return Encoding.UTF8; }
                else if (ss[0] == 0xFE && ss[1] == 0xFF) { return Encoding.BigEndianUnicode; }
                else if (ss[0] == 0xFF && ss[1] == 0xFE) { return Encoding.Unicode; }
                else { return Encoding.Default; }
            }
            else { return Encoding.Default; }
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool. GetValueOrDefault treats an indeterminate box as
            // false, so only an explicit check gives DONOTSHOW.
            if ((cb_acceptAlways.IsChecked as bool?).GetValueOrDefault() &&
                (cb_acceptAlways.IsChecked as bool?).HasValue)
                choice = Choice.DONOTSHOW;
            else
                choice = Choice.ACCEPT;
            this.Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // choice is left as it was, so the caller receives DECLINE.
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The Readme layout hides OK, so focus is moved only when the button is visible.
            if (btn_OK.Visibility == Visibility.Visible)
                btn_OK.Focus();
        }
        #endregion Public Methods
    }
}
