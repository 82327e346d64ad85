/*
 * Shows a modal, topmost message window with a caption, a text, an optional system icon and
 * optional exception details. Show fills the controls defined in XAML, picks the icon, and hides
 * the details button when there is no error text. It then applies the system message font and
 * colour and blocks in ShowDialog until the OK button closes the window. The show-exception button
 * makes the details box visible and then disables itself.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Selnevel.Common.Tools
{
    /// <remarks>
    /// <para>独自の例外表示に対応したメッセージボックスクラスです。</para>
    /// <para>VB replacement tool(Win adm tool)では、この例外メッセージボックスクラスを使用してメッセージの表示を行い、</para>
    /// <para>VB Administrator Toolsでは、標準のMessageBoxクラスを使う仕様が決まっているため、</para>
    /// <para>このクラスは現在VB Administrator Toolsでは使用されていません。</para>
    /// </remarks>
    public partial class ExceptionMessageBox : Window
    {
        /// <summary>
        /// インスタンスの初期化を行います。
        /// </summary>
        public ExceptionMessageBox()
        {
            this.InitializeComponent();
        }

        /// <summary>メッセージボックスを表示します。</summary>
        /// <param name="messageBoxText">表示するメッセージ。</param>
        /// <param name="caption">メッセージボックスのタイトル。</param>
        /// <param name="icon">アイコンの種類。</param>
        /// <param name="errorInfo">表示する例外情報。</param>
        public void Show(string messageBoxText, string caption, MessageBoxImage icon, string errorInfo)
        {
            //プロパティを変更して、見た目を変える。

            this.Title = caption;
            this.Control_TextBlock_Message.Text = messageBoxText;

            // Only warning, error and information icons are mapped. Exclamation, Hand and Asterisk
            // share values with Warning, Error and Information, so those names match too. Other
            // values, including None, leave the image as XAML set it.
            switch (icon)
            {
                case MessageBoxImage.Exclamation:
                    // CreateBitmapSourceFromHIcon turns the Win32 icon handle into a WPF image;
                    // Int32Rect.Empty takes the whole icon.
                    this.Control_Image_Icon.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle,
                        Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Hand:
                    this.Control_Image_Icon.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle,
                        Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Asterisk:
                    this.Control_Image_Icon.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Information.Handle,
                        Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    break;
            }

            if (!string.IsNullOrEmpty(errorInfo))
            {
                this.Control_TextBox_Exception.Text = errorInfo;
            }
            else
            {
                // Hidden keeps the button's layout space, unlike Collapsed, and the OK button is
                // centred instead.
                this.Control_Button_ShowException.Visibility = Visibility.Hidden;
                this.Control_Button_OK.HorizontalAlignment = HorizontalAlignment.Center;
            }

            //他プロセスのウィンドウとかに隠れないように。
            this.Topmost = true;

            //スタイル
            this.Background = SystemColors.ControlBrush;
            this.FontSize = SystemFonts.MessageFontSize;
            this.FontStyle = SystemFonts.MessageFontStyle;
            this.FontWeight = SystemFonts.MessageFontWeight;
            this.FontFamily = SystemFonts.MessageFontFamily;

            // Show returns only after the user closes the window.
            this.ShowDialog();
        }

        private void Control_Button_ShowException_Click(object sender, RoutedEventArgs e)
        {
            this.Control_TextBox_Exception.Visibility = Visibility.Visible;
            this.Control_Button_ShowException.IsEnabled = false;
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
