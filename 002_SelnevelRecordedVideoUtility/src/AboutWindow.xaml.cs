namespace Selnevel.RecordedVideoUtility
{
    using Selnevel.Common.Tools;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for AboutWindow.xaml.
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutWindow" /> class.
        /// </summary>
        public AboutWindow()
        {
            this.InitializeComponent();

            TextFormattingModeSetup.SetTextFormattingMode(this);
            this.ShowInTaskbar = false;

            FileVersionInfo myFileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            this.Control_Image_AppIcon.Source = BitmapFrame.Create(new System.Uri("pack://application:,,,/record;component/Image/RecordingUTL.png", System.UriKind.RelativeOrAbsolute));
            this.Control_Label_ApplicationName.Content = (string)Application.Current.FindResource("Other_ApplicationName");
            // The resource text and the product version are joined with one space. For example,
            // "Version" and "1.2.0" give "Version 1.2.0".
            this.Control_Label_ApplicationVersion.Content = (string)Application.Current.FindResource("Other_ApplicationVersionHeader") + " " + myFileVersion.ProductVersion;
            this.Control_Label_Copyright.Content = myFileVersion.LegalCopyright;
        }

        /// <summary>
        /// Event handler for ok button.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to that
            // call.
            this.DialogResult = true;
        }
    }
}
