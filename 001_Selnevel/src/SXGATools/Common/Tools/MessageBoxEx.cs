/*
 * Shows message boxes and keeps track of the open ones so that HideAll can close them all at once.
 * Show and ShowTopMost append a MessageBoxDetail, take syncObject and install a CBT hook for the
 * current thread. CBTProc stores the new box's window handle in the newest entry, removes the hook
 * and releases the lock, so the lock is held from before the box is created until its window
 * activates. After the box returns, its entry is removed under the lock. HideAll answers each
 * recorded box with a No or Cancel command and closes this instance's modeless and exception
 * windows.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Selnevel.Common.Tools
{
    //========================================================================
    // Common MessageBox Class
    //========================================================================
    public class MessageBoxEx
    {
        #region Properties

        // For MessageBoxEx classs Calling MessageBox Class
        public string Caption { get; set; }

        #endregion

        #region  Message Box Details

        /// <summary>
        ///  Start for Controling MessageBox
        ///  Keep Instance and Handle and its DefaultButtion Id   
        /// </summary>
        private class MessageBoxDetail
        {
            /// <summary>
            /// Set by CBTProc when the box activates and IntPtr.Zero until then; HideAll skips
            /// entries that are still zero.
            /// </summary>
            public IntPtr WindowHandle { get; set; }
            /// <summary>
            /// Lets HideAll pick the button to press: No for YesNo boxes, Cancel for any other
            /// kind.
            /// </summary>
            public MessageBoxButton displayedMessageBoxButtonType { get; set; }

            public MessageBoxDetail()
            {
                WindowHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// One entry per box currently shown by Show or ShowTopMost, newest last; CBTProc writes
        /// into the last entry, so an entry must be appended before the hook is set.
        /// </summary>
        private MessageBoxDetail[] messageBoxDetails = { };
        private readonly object syncObject = new object();

        //MessageBoxを表示する
        //表示中のMessageBoxがCBTフックメソッドで変更可能なウィンドウデータを更新する

        #endregion

        #region Constractor

        public MessageBoxEx()
        {
            Caption = string.Empty;
            // Storing the delegate in a field keeps it reachable for as long as this instance
            // lives, while native code holds a pointer to it through the hook.
            CBTHookProcedure = CBTProc;
        }
        #endregion

        #region Function

        public MessageBoxResult Show(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon)
        {
            // This lock is released by CBTProc when the box activates, not within this method,
            // unless installing the hook fails below.
            Monitor.Enter(syncObject);

            //Add One Box
            int messageBoxDetailsLastRecordIndex = this.messageBoxDetails.Length;
            // Grows the array by one, and the new slot's index equals the old length; for example,
            // the slot gets index 2 when two boxes are already open.
            Array.Resize(ref this.messageBoxDetails, this.messageBoxDetails.Length + 1);

            // Setup Base Data of MessageBox Details 
            this.messageBoxDetails[messageBoxDetailsLastRecordIndex] = new MessageBoxDetail()
            {
                displayedMessageBoxButtonType = messageBoxButton
            };

            // Setup CBT Hook
            hookPlocHandle = SetWindowsHookEx(
                WH_CBT,
                CBTHookProcedure,
                IntPtr.Zero,
                GetCurrentThreadId()); // Thread ID

            // A zero handle means no hook was installed, so CBTProc will never run to release the
            // lock and it is released here instead; the entry then keeps a zero WindowHandle.
            if (0 == hookPlocHandle)
            {
                Monitor.Exit(syncObject);
            }

            MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show(messageBoxText, Caption, messageBoxButton, messageBoxIcon);

            // Delete Box
            Monitor.Enter(this.syncObject);
            // Shifts the entries after this box's index down by one to overwrite it, then shrinks
            // the array; with three entries and index 1, one element moves from 2 to 1 and the
            // length becomes 2.
            Array.Copy(this.messageBoxDetails, messageBoxDetailsLastRecordIndex + 1, this.messageBoxDetails, messageBoxDetailsLastRecordIndex, (this.messageBoxDetails.Length - (messageBoxDetailsLastRecordIndex + 1)));
            Array.Resize(ref this.messageBoxDetails, (this.messageBoxDetails.Length - 1));
            Monitor.Exit(this.syncObject);

            return messageBoxResult;
        }

        //========================================================================
        // ModelessMessageBox Class
        //========================================================================
        #region ModelessMessageBox

        ModelessMessageBox modelessMessageBox;
        /// <summary>
        /// Closes any modeless box this instance showed earlier before creating a new one, so at
        /// most one is tracked at a time.
        /// </summary>
        public void ShowModeless(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon)
        {
            HideModeless();
            modelessMessageBox = new ModelessMessageBox();
            modelessMessageBox.Show(messageBoxText, Caption, messageBoxButton, messageBoxIcon);
        }

        /// <summary>
        /// 常駐MessageBoxを閉じる
        /// </summary>
        public void HideModeless()
        {
            if (null != modelessMessageBox)
            {
                modelessMessageBox.Close();
            }
        }
        #endregion

        //========================================================================
        // Topmost 時のみ表示 Modal MessageBox
        //========================================================================
        public MessageBoxResult ShowTopMost(string messageBoxText, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxIcon)
        {
            // Builds Win32 MessageBox style flags, starting from the topmost flag; OK buttons and
            // unmatched icons add nothing, so OKCancel with Question gives 0x00040000 | 0x1 | 0x20
            // = 0x00040021.
            uint msgtype = MB_TOPMOST;

            Monitor.Enter(syncObject);

            //Add One Box
            int messageBoxDetailsLastRecordIndex = this.messageBoxDetails.Length;
            Array.Resize(ref this.messageBoxDetails, this.messageBoxDetails.Length + 1);

            // Setup Base Data of MessageBox Details 
            this.messageBoxDetails[messageBoxDetailsLastRecordIndex] = new MessageBoxDetail()
            {
                displayedMessageBoxButtonType = messageBoxButton
            };

            // Setup CBT Hook
            hookPlocHandle = SetWindowsHookEx(
                WH_CBT,
                CBTHookProcedure,
                IntPtr.Zero,
                GetCurrentThreadId()); // Thread ID

            if (0 == hookPlocHandle)
            {
                Monitor.Exit(syncObject);
            }

            switch (messageBoxButton)
            {
                case MessageBoxButton.OKCancel:
                    msgtype |= MB_OKCANCEL;
                    break;
                case MessageBoxButton.YesNoCancel:
                    msgtype |= MB_YESNOCANCEL;
                    break;
                case MessageBoxButton.YesNo:
                    msgtype |= MB_YESNO;
                    break;
            }

            // In MessageBoxImage, Error and Stop share Hand's value, Warning shares Exclamation's
            // and Information shares Asterisk's, so these cases cover them too; None adds no icon
            // flag.
            switch (messageBoxIcon)
            {
                case MessageBoxImage.Hand:
                    msgtype |= MB_ICONHAND;
                    break;
                case MessageBoxImage.Question:
                    msgtype |= MB_ICONQUESTION;
                    break;
                case MessageBoxImage.Exclamation:
                    msgtype |= MB_ICONEXCLAMATION;
                    break;
                case MessageBoxImage.Asterisk:
                    msgtype |= MB_ICONASTERISK;
                    break;
            }

            // Called with a null owner, so the box is not tied to any window; the call blocks
            // until the user answers or HideAll sends the box a command.
            var ret = MessageBox(new IntPtr(0), messageBoxText, Caption, msgtype);

            // Delete Box
            Monitor.Enter(this.syncObject);
            Array.Copy(this.messageBoxDetails, messageBoxDetailsLastRecordIndex + 1, this.messageBoxDetails, messageBoxDetailsLastRecordIndex, (this.messageBoxDetails.Length - (messageBoxDetailsLastRecordIndex + 1)));
            Array.Resize(ref this.messageBoxDetails, (this.messageBoxDetails.Length - 1));
            Monitor.Exit(this.syncObject);

            //結果
            switch (ret)
            {
                // The native return code is matched against the integer values of
                // MessageBoxResult, which equal the Win32 IDOK, IDCANCEL, IDYES and IDNO codes;
                // any other code becomes None.
                case (int)MessageBoxResult.OK: return MessageBoxResult.OK;
                case (int)MessageBoxResult.Cancel: return MessageBoxResult.Cancel;
                case (int)MessageBoxResult.Yes: return MessageBoxResult.Yes;
                case (int)MessageBoxResult.No: return MessageBoxResult.No;
                default: return MessageBoxResult.None;
            }
        }

        //========================================================================
        // ExceptionMessageBox Class
        //========================================================================
        #region ExceptionMessageBox

        ExceptionMessageBox exceptionMessageBox = null;
        /// <summary>
        /// Follows the same pattern as ShowModeless: any earlier exception box from this instance
        /// is closed first.
        /// </summary>
        public void ShowExcept(string messageBoxText, MessageBoxImage messageBoxIcon, string errorInfo)
        {
            HideExcept();
            exceptionMessageBox = new ExceptionMessageBox();
            exceptionMessageBox.Show(messageBoxText, Caption, messageBoxIcon, errorInfo);
        }

        /// <summary>
        /// 例外対応MessageBoxを閉じる
        /// </summary>
        public void HideExcept()
        {
            if (null != exceptionMessageBox)
            {
                exceptionMessageBox.Close();
            }
        }
        #endregion

        //========================================================================
        //SPIPパネルが閉じた場合に表示されているMessageBoxウィンドウを削除する
        //========================================================================
        public void HideAll()
        {
            // 常駐Modelessウィンドウを削除
            HideModeless();

            // 例外Modelessウィンドウを削除
            HideExcept();

            //メッセージボックスを削除する
            for (int i = this.messageBoxDetails.Length - 1; i >= 0; i--)
            {
                // Walks from the newest entry back to the oldest; boxes whose handle was never
                // recorded are skipped.
                if (IntPtr.Zero != this.messageBoxDetails[i].WindowHandle)
                {
                    ButtonID button;
                    switch (this.messageBoxDetails[i].displayedMessageBoxButtonType)
                    {
                        case MessageBoxButton.YesNo:
                            button = ButtonID.IDNO;
                            break;
                        default:
                            button = ButtonID.IDCANCEL;
                            break;
                    }
                    // Sending WM_COMMAND with the button ID as wParam acts like pressing that
                    // button, so the blocked Show or ShowTopMost call returns with that result and
                    // removes its own entry.
                    SendMessage(this.messageBoxDetails[i].WindowHandle, WM_COMMAND, (IntPtr)button, IntPtr.Zero);
                }
            }
        }

        #region MessageBoxMust DLL

        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern bool SendMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);

        #endregion

        #region MessageBoxMust Methods

        /// <summary>
        /// IDCANCEL takes the value after IDOK, so it is 2; these values match the Win32 dialog
        /// button IDs that are sent through WM_COMMAND.
        /// </summary>
        private enum ButtonID
        {
            IDOK = 1,
            IDCANCEL,
            IDNO = 7
        }

        #endregion

        private delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        private MessageBoxEx.HookProc CBTHookProcedure;

        const int WH_CBT = 5;
        const int HCBT_ACTIVATE = 5;
        const int WM_COMMAND = 0x0111;

        const uint MB_OKCANCEL = 0x00000001;
        const uint MB_YESNOCANCEL = 0x00000003;
        const uint MB_YESNO = 0x00000004;
        const uint MB_ICONHAND = 0x00000010;
        const uint MB_ICONQUESTION = 0x00000020;
        const uint MB_ICONEXCLAMATION = 0x00000030;
        const uint MB_ICONASTERISK = 0x00000040;
        const uint MB_TOPMOST = 0x00040000;

        /// <summary>
        /// Handle of the hook that is currently installed, or 0 when there is none; Show,
        /// ShowTopMost and CBTProc all share it.
        /// </summary>
        private int hookPlocHandle;

        #region MessageBoxMust Definition

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int UnhookWindowsHookEx(int idHook);


        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int GetCurrentThreadId();

        #endregion

        /// <summary>
        /// CBT 時に呼ばれるProc
        /// </summary>
        /// <param name="wParam">Window Handle</param>
        private int CBTProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // ウィンドウがアクティブ化する直前
            if (HCBT_ACTIVATE == nCode)
            {
                // Treats the first activation after the hook was set as the new box's window and
                // unhooks at once, so later activations on this thread are not recorded.
                if (null != this.messageBoxDetails[this.messageBoxDetails.Length - 1])
                {
                    messageBoxDetails[messageBoxDetails.Length - 1].WindowHandle = wParam;
                }
                UnhookWindowsHookEx(hookPlocHandle);
                hookPlocHandle = 0;

                // Releases the lock taken in Show or ShowTopMost; this runs on the same thread,
                // during the box's own creation.
                Monitor.Exit(syncObject);
            }
            else
            {
                // 次のフックへ渡す
                CallNextHookEx(hookPlocHandle, nCode, wParam, lParam);
            }

            // For a CBT hook, returning 0 lets the activation or other event go ahead.
            return 0;
        }

        #endregion
    }
}
