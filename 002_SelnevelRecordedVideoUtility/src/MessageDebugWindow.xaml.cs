/*
 * Debug window that lists every message text of the application and shows the chosen one through
 * the shared message box helper. The constructor fills the list from GetMessageList. The button
 * handler turns the selected row back into a message code by adding one, so the list order must
 * stay aligned with the message code values.
 */
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility;
using System;

namespace Selnevel.RecordedVideoUtility
{
    ///////////////////////////////////////////////////////////////////////////////
    // MessageDebugWindow
    ///////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// A MessageDebugWindow object is a interaction logic to MessageDebugWindow.xaml.
    /// </summary>
    public partial class MessageDebugWindow : Window
    {
        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        ///     Control_Button_Click Action
        /// </summary>
        /// <param name="sender">
        ///     Sender
        /// </param>
        /// <param name="e">
        ///     Event Argument
        /// </param>
        ///////////////////////////////////////////////////////////////////////////////
        private void Control_Button_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is chosen, so clicking then does nothing.
            if (Control_ListBox.SelectedIndex > -1)
            {
                // The list leaves out None (0) and is built in code value order, so row 0 is
                // Error_OutOfMemory (1) and row 1 is Error_Other (2).
                RecordedVideoUtilityMessageBox.MessageCode messageCode = (RecordedVideoUtilityMessageBox.MessageCode)(Control_ListBox.SelectedIndex + 1);
                
                // Error_Other uses the overload that takes a status text, here a fixed sample
                // string, and is shown in the dialog that carries extra error text.
                if (messageCode == RecordedVideoUtilityMessageBox.MessageCode.Error_Other)
                {
                    // Error_Otherはステータスメッセージ
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, (int)messageCode, "status message");
                }
                else
                {
                    RecordedVideoUtilityMessageBox.ShowMessage(((App)App.Current).MsgBoxEx ,messageCode);
                }
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// MessageDebugWindow
        /// </summary>
        ///////////////////////////////////////////////////////////////////////////////
        public MessageDebugWindow()
        {
            InitializeComponent();
            ShowInTaskbar = false;

            // メッセージ一覧作成
            String[] messageList;
            String[] statusMessageList;
            // Only messageList is used here; its entries come from the application resources in
            // code value order.
            RecordedVideoUtilityMessageBox.GetMessageList(out messageList, out statusMessageList);

            // リストボックスにセット
            foreach (string message in messageList)
            {
                Control_ListBox.Items.Add(message);
            }
        }
    }
}
