/*
 * Builds a test page in code, with no XAML. It holds a list of message templates, a list of body
 * texts and a button. Pressing the button raises ShowMessage with the chosen message number and an
 * optional formatted body. When the page is built, each template is marked as taking a body if it
 * contains "{1}". Selecting a template enables the body list only when the template is marked. The
 * event receives the MessageBoxEx passed to the constructor, and its return value is discarded. If
 * the template list is empty or null, the page stays empty and both handlers do nothing.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using Selnevel.Common.Tools;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// メッセージデバッグ画面
    /// </summary>
    public class MessageDebugPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// メッセージ表示デリゲート
        /// </summary>
        /// <param name="msgCode">表示メッセージ番号。</param>
        /// <param name="statusMessage">本文追加部。</param>
        /// <returns></returns>
        public delegate MessageBoxResult ShowMessageDelegate(MessageBoxEx msgBoxEx,int msgCode, string statusMessage);
        /// <summary>
        /// メッセージ表示デリゲート
        /// </summary>
        public event ShowMessageDelegate ShowMessage;
        /// <summary>
        /// メッセージ表示クラス
        /// </summary>
        private MessageBoxEx msgBoxEx;
        /// <summary>
        /// 本文ありメッセージリスト
        /// </summary>
        private bool[] isWithStatusMessage;

        /// <summary>
        /// The layout is nested StackPanels: a label and list for messages, a label and list for
        /// bodies, then the button, all stacked vertically.
        /// </summary>
        private StackPanel Control_StackPanel_MessageDebug = new StackPanel();
        private StackPanel Control_StackPanel_Message = new StackPanel();

        private Label Control_Label_Message = new Label { Content = "message :" };
        private ListBox Control_ListBox_Message = new ListBox { HorizontalAlignment = HorizontalAlignment.Stretch, Height = 300 };

        private StackPanel Control_StackPanel_StatusMessage = new StackPanel { Margin = new Thickness(0, 20, 0, 0) };
        private Label Control_Label_StatusMessage = new Label { Content = "status message :" };
        private ListBox Control_ListBox_StatusMessage = new ListBox { HorizontalAlignment = HorizontalAlignment.Stretch, Height = 300 };

        /// <summary>
        /// IsDefault lets Enter press the show button.
        /// </summary>
        private Button Control_Button_ShowMessage = new Button { Content = "show message", Margin = new Thickness(0, 20, 0, 0), HorizontalAlignment = HorizontalAlignment.Left, Width = 150, IsDefault = true };
        /// <summary>
        /// メッセージ画面コンストラクタで、初期化する。
        /// </summary>
        /// <param name="messageBoxEx">メッセージ表示クラス</param>
        /// <param name="messageList">メッセージ番号リスト</param>
        /// <param name="statusMessageList">本文リスト</param>
        public MessageDebugPage(MessageBoxEx messageBoxEx, string[] messageList, string[] statusMessageList)
        {

            #region GUI

            // メッセージリスト
            Control_ListBox_Message.SelectionChanged += Control_ListBox_Message_SelectionChanged;
            Control_Button_ShowMessage.Click += Control_Button_ShowMessage_Click;

            Control_StackPanel_Message.Children.Add(Control_Label_Message);
            Control_StackPanel_Message.Children.Add(Control_ListBox_Message);

            Control_StackPanel_StatusMessage.Children.Add(Control_Label_StatusMessage);
            Control_StackPanel_StatusMessage.Children.Add(Control_ListBox_StatusMessage);

            Control_StackPanel_MessageDebug.Children.Add(Control_StackPanel_Message);
            Control_StackPanel_MessageDebug.Children.Add(Control_StackPanel_StatusMessage);
            Control_StackPanel_MessageDebug.Children.Add(Control_Button_ShowMessage);

            this.Content = Control_StackPanel_MessageDebug;
            #endregion


            // メッセージ表示クラスの設定
            msgBoxEx = messageBoxEx;

            #region メッセージデバッグ画面設定
            // メッセージリスト・本文リストの設定
            if (messageList != null &&
                messageList.Length > 0)
            {
                // 本文ありリストを初期化
                isWithStatusMessage = new bool[messageList.Length];

                // メッセージリストの設定
                for (int i = 0; i < messageList.Length; i++)
                {
                    // The list position of a template becomes its message code later. Entry 0 is
                    // sent as code 1.
                    Control_ListBox_Message.Items.Add(messageList[i]);

                    // 本文ありリストの設定
                    isWithStatusMessage[i] = messageList[i].IndexOf("{1}") > -1 ? true : false;
                }
                // 本文リストの設定
                if (statusMessageList != null &&
                    statusMessageList.Length > 0)
                {
                    // Bodies are loaded only when there is at least one template, so a body list
                    // passed with an empty template list is never shown.
                    foreach (string message in statusMessageList)
                    {
                        Control_ListBox_StatusMessage.Items.Add(message);
                    }
                    // 本文リストの初期設定
                    Control_ListBox_StatusMessage.SelectedIndex = 0;
                }
                // メッセージリストの初期設定
                Control_ListBox_Message.SelectedIndex = 0;
            }

            #endregion
        }

        /// <summary>
        /// メッセージ選択イベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ListBox_Message_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // isWithStatusMessage is null only when no templates were given. The check protects
            // the index into it.
            if (Control_ListBox_Message.SelectedIndex > -1 &&
                isWithStatusMessage != null)
            {
                // 本文ボックスの有効無効制御
                Control_ListBox_StatusMessage.IsEnabled = isWithStatusMessage[Control_ListBox_Message.SelectedIndex];
            }
        }

        /// <summary>
        /// メッセージ表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_ShowMessage_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent unless a template is selected.
            if( Control_ListBox_Message.SelectedIndex > -1 &&
                isWithStatusMessage != null)
            {
                // Stays empty when the template takes no body or no body is selected.
                string statuMessage = string.Empty;
                // 表示メッセージに本文を含む
                if (isWithStatusMessage[Control_ListBox_Message.SelectedIndex] &&
                    Control_ListBox_StatusMessage.SelectedIndex > -1)
                {
                    // Placeholders {0} to {4} in the body are replaced by the digits 0 to 4; for
                    // example "code {2}" becomes "code 2". string.Format throws FormatException
                    // for {5} or higher.
                    statuMessage = string.Format((string)Control_ListBox_StatusMessage.SelectedItem, 0, 1, 2, 3, 4);
                }

                // The message code is the 1-based list position, so the third template is sent as
                // 3.
                if (ShowMessage != null)
                {
                    // 本文に、”{1}”は本文無し。
                    ShowMessage(msgBoxEx, Control_ListBox_Message.SelectedIndex + 1, statuMessage);
                }
            }
        }
    }
}
