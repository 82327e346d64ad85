/*
 * Code-behind for a non-modal, always-on-top window that mimics a message box. Show fills in the
 * caption and text, shows the buttons and icon for the given kinds, applies the system message
 * font and colors, and opens the window without waiting. Any button simply closes the window, and
 * no result is returned to the caller.
 */
using System.Windows;
using System.Windows.Media;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// ModelessMessageBox.xaml の相互作用ロジック
    /// </summary>
    public partial class ModelessMessageBox : Window
    {
        public ModelessMessageBox()
        {
            InitializeComponent();
        }

        public void Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            //Title
            this.Title = caption;

            //Body
            Control_TextBlock_Message.Text = messageBoxText;

            // 最前面を表示する
            this.Topmost = true;

            //Button
            switch (button)
            {
                // goto case gives fall-through: OKCancel shows Cancel and then runs the OK case,
                // and YesNoCancel shows Cancel and then runs the YesNo case.
                case MessageBoxButton.OKCancel:
                    this.Control_Button_Cancel.Visibility = Visibility.Visible;
                    goto case MessageBoxButton.OK;
                case MessageBoxButton.OK:
                    this.Control_Button_OK.Visibility = Visibility.Visible;
                    // IsDefault makes Enter press OK; in the Yes and No cases, Yes is the default
                    // instead.
                    this.Control_Button_OK.IsDefault = true;
                    break;

                case MessageBoxButton.YesNoCancel:
                    this.Control_Button_Cancel.Visibility = Visibility.Visible;
                    goto case MessageBoxButton.YesNo;
                case MessageBoxButton.YesNo:
                    this.Control_Button_Yes.Visibility = Visibility.Visible;
                    this.Control_Button_No.Visibility = Visibility.Visible;
                    this.Control_Button_Yes.IsDefault = true;
                    break;
            }

            //Icon
            switch (icon)
            {
                // Only Exclamation (also Warning), Hand (also Error and Stop) and Asterisk (also
                // Information) get an icon; Question and None leave the image source unset.
                case MessageBoxImage.Exclamation:
                    this.Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        System.Drawing.SystemIcons.Warning.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Hand:
                    this.Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Asterisk:
                    this.Control_Image_Icon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        System.Drawing.SystemIcons.Information.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    break;
            }

            this.Background = SystemColors.ControlBrush;
            this.FontSize = SystemFonts.MessageFontSize;
            this.FontStyle = SystemFonts.MessageFontStyle;
            this.FontWeight = SystemFonts.MessageFontWeight;
            this.FontFamily = SystemFonts.MessageFontFamily;

            // Calls Window.Show, which returns at once, so this method does not wait for a button
            // press.
            this.Show();
        }

        /// <summary>
        /// closeを実行.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Every button shares this handler, so which button was pressed is not reported
            // anywhere.
            this.Close();
        }

    }
}
