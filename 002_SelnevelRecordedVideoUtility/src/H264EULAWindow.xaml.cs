/*
 * Shows the H.264 license text in a dialog and turns the user's choice into a MessageBoxResult.
 * Show loads a text file from a folder under the startup path named after the UI language, falling
 * back to the en folder. It then applies the system message fonts and colors and blocks in
 * ShowDialog. The Yes and No handlers set DialogResult, which closes the dialog, and Show then
 * maps true to Yes and anything else to No.
 */
namespace Selnevel.RecordedVideoUtility
{
    using Selnevel.Common.Tools;
    using System;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using WF = System.Windows.Forms;

    /// <summary>
    /// Interaction logic for H264EULAWindow.
    /// </summary>
    public partial class H264EULAWindow : Window
    {
        /// <summary>
        /// H264 EULA file name.
        /// </summary>
        public const string H264_EULA_FILENAME = "H264EULA.txt";

        /// <summary>
        /// Constructor.
        /// </summary>
        public H264EULAWindow()
        {
            this.InitializeComponent();

            TextFormattingModeSetup.SetTextFormattingMode(this.Control_TextBox_EULA);
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// Message box.
        /// </summary>
        /// <param name="caption">caption text.</param>
        /// <returns>results.</returns>
        public MessageBoxResult Show(string caption)
        {
            MessageBoxResult results = MessageBoxResult.None;

            this.Title = caption;
            this.Topmost = true;

            // load eula file.
            string currentDirectory = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
            // A language matching ViewLanguage.ZH is remapped, so the lookup uses the
            // ViewLanguage.ZH_HANS folder instead.
            if (currentDirectory.Equals(ViewLanguage.ZH, StringComparison.CurrentCultureIgnoreCase))
            {
                currentDirectory = ViewLanguage.ZH_HANS;
            }

            string eulaFilePath = string.Empty;
            // Each operand assigns the path before testing it, and short-circuiting keeps the
            // first path when that file exists. For example, UI culture fr-FR probes
            // StartupPath\fr\H264EULA.txt and only then StartupPath\en\H264EULA.txt. If neither
            // file exists, the text box keeps its XAML content.
            if (File.Exists(eulaFilePath = WF.Application.StartupPath + @"\" + currentDirectory + @"\" + H264_EULA_FILENAME)
               || File.Exists(eulaFilePath = WF.Application.StartupPath + @"\en\" + H264_EULA_FILENAME))
            {
                // The encoding follows the UI language, not the file that was found. A ZH UI that
                // fell back to the en file still reads it as GB18030.
                Encoding encoding = (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.Equals(ViewLanguage.ZH, StringComparison.CurrentCultureIgnoreCase)) ? Encoding.GetEncoding("GB18030") : Encoding.UTF8;

                FileInfo fi = new FileInfo(eulaFilePath);
                using (FileStream fs = fi.OpenRead())
                {
                    using (StreamReader sRead = new StreamReader(fs, encoding))
                    {
                        this.Control_TextBox_EULA.Text = sRead.ReadToEnd();
                    }
                }
            }

            this.Background = SystemColors.ControlBrush;
            this.FontSize = SystemFonts.MessageFontSize;
            this.FontStyle = SystemFonts.MessageFontStyle;
            this.FontWeight = SystemFonts.MessageFontWeight;
            this.FontFamily = SystemFonts.MessageFontFamily;

            // set Window modal
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsEnabled)
            {
                Application.Current.MainWindow.IsEnabled = false;
                this.ShowDialog();
                Application.Current.MainWindow.IsEnabled = true;
            }
            else
            {
                this.ShowDialog();
            }

            if (this.DialogResult == true)
            {
                results = MessageBoxResult.Yes;
            }
            else
            {
                results = MessageBoxResult.No;
            }

            return results;
        }

        /// <summary>
        /// Yes button.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void Control_Button_Yes_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// No button.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void Control_Button_No_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
