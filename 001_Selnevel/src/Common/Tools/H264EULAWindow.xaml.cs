/*
 * Shows the H.264 license text in a modal WPF window and turns the user's Yes or No into a
 * MessageBoxResult. Show loads the text from a resource and decodes it according to the UI
 * language. It disables the application's main window while the dialog is up and reads
 * DialogResult afterwards. The two button handlers set DialogResult, which closes the dialog.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// H264许可协议窗口类。
    /// </summary>
    public partial class H264EULAWindow : Window
    {
        /// <summary>
        /// H264许可协议文件名。
        /// </summary>
        public const string H264_EULA_FILENAME = "H264EULA.txt";

        /// <summary>
        /// 构造函数。
        /// </summary>
        public H264EULAWindow()
        {
            InitializeComponent();
            TextFormattingModeSetup.SetTextFormattingMode(Control_TextBox_EULA);
        }

        /// <summary>
        /// 显示对话框窗口。
        /// </summary>
        /// <param name="caption"></param>
        /// <returns></returns>
        public MessageBoxResult Show(string caption)
        {
            MessageBoxResult result = MessageBoxResult.None;

            //弹出框标题文字的设定。
            Title = caption;

            //最上面显示设定。
            Topmost = true;

            // GB18030 is used when the UI culture's two-letter code equals ViewLanguage.ZH,
            // ignoring case; every other culture decodes the text as UTF-8.
            Encoding encoding = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.Equals(ViewLanguage.ZH, StringComparison.CurrentCultureIgnoreCase) ? Encoding.GetEncoding("GB18030") : Encoding.UTF8;

            //H264许可协议主体文字读取。
            object buffer = ResourceLoader.LoadResource(H264_EULA_FILENAME, string.Empty, true, false);
            // A null or empty localized resource falls back to the ViewLanguage.EN copy. If that
            // is also null, the text box keeps its existing content.
            if (buffer == null || ((byte[])buffer).Length == 0)
            {
                buffer = ResourceLoader.LoadResource(ViewLanguage.EN, H264_EULA_FILENAME, string.Empty, true, false);
            }

            if (buffer != null)
            {
                Control_TextBox_EULA.Text = encoding.GetString((byte[])buffer);
            }
            
            //主窗口为ModalessDialog情况下，为了不让主窗口Enable控制，需要作特殊处理。
            Background = SystemColors.ControlBrush;
            FontSize = SystemFonts.MessageFontSize;
            FontStyle = SystemFonts.MessageFontStyle;
            FontWeight = SystemFonts.MessageFontWeight;
            FontFamily = SystemFonts.MessageFontFamily;

            if (Application.Current != null &&
                Application.Current.MainWindow != null &&
                Application.Current.MainWindow.IsEnabled)
            {
                // The main window is disabled only if it was enabled, and it is re-enabled after
                // ShowDialog returns, so an already-disabled main window is left as it was.
                Application.Current.MainWindow.IsEnabled = false;

                ShowDialog();

                Application.Current.MainWindow.IsEnabled = true;
            }
            else
            {
                ShowDialog();
            }

            //传达回应。
            if (DialogResult != null && (bool)DialogResult)
            {
                result = MessageBoxResult.Yes;
            }
            else
            {
                result = MessageBoxResult.No;
            }
     
            return result;
        }

        /// <summary>
        /// 按下YES按钮后
        /// </summary>
        private void Control_Button_Yes_Click_1(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and lets Show
            // continue.
            DialogResult = true;
        }

        /// <summary>
        /// 按下NO按钮后
        /// </summary>
        private void Control_Button_No_Click_1(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
