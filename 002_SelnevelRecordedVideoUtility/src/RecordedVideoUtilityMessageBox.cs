/*
 * Shows application messages by code. A code's enum name is both the resource key of its text and
 * the source of its icon, which follows the Error, Warning or Information prefix. A few codes get
 * their own buttons or are shown top-most. ShowMessage keeps a static flag, so a request that
 * arrives while a message is open returns a default answer instead of opening a second box. The
 * class also keeps one H264EULAWindow at a time, builds the list of all message texts for the
 * debug window, and sends the status message code to a dialog that carries extra error text.
 */
using System;
using System.Collections;
using System.Windows;
using Selnevel.Common.Tools;

namespace Selnevel.RecordedVideoUtility
{
    /// <summary>
    /// Every member is static, so the open-message flag and the H264EULAWindow reference are shared
    /// by all callers in the application.
    /// </summary>
    public class RecordedVideoUtilityMessageBox
    {
        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        ///    メッセージコード定義
        /// </summary>
        ///////////////////////////////////////////////////////////////////////////////
        public enum MessageCode
        {
            /// <summary>
            ///    None
            ///    予約
            /// </summary>
            None = 0,
            /// <summary>
            ///    Error_OutOfMemory
            /// </summary>
            Error_OutOfMemory = 1,
            /// <summary>
            ///    ステータスメッセージをＡＬＥＲＴ表示するときの特別採番
            /// </summary>
            Error_Other = 2,
            /// <summary>
            ///    Error_Connection
            /// </summary>
            Error_Connection = 3,
            /// <summary>
            ///    Error_ConnectionDestinationNotSafe
            /// </summary>
            Error_ConnectionDestinationNotSafe = 4,
            /// <summary>
            ///    Error_ConvertMovFailed
            /// </summary>
            Error_ConvertMovFailed = 5,
            /// <summary>
            ///    Error_UpdateFailed
            /// </summary>
            Error_UpdateFailed = 6,
            /// <summary>
            ///    Error_SaveFileFailed
            /// </summary>
            Error_SaveFileFailed = 7,
            /// <summary>
            ///    Error_UpdateCameraFailed
            /// </summary>
            Error_UpdateCameraFailed = 8,
            /// <summary>
            ///    Error_UpdateDownloadFailed
            /// </summary>
            Error_UpdateDownloadFailed = 9,
            /// <summary>
            ///    Error_DownloadFolderCreateFailed
            /// </summary>
            Error_DownloadFolderCreateFailed = 10,
            /// <summary>
            ///    Error_ConnectingCameraFailed
            /// </summary>
            Error_ConnectingCameraFailed = 11,
            /// <summary>
            ///    Error_PlayH264
            /// </summary>
            Error_PlayH264 = 12,
            /// <summary>
            ///    Error_File
            /// </summary>
            Error_File = 13,
            /// <summary>
            ///    Error_RemoveLocalImageFailed
            /// </summary>
            Error_RemoveLocalImageFailed = 14,
            /// <summary>
            ///    Error_MoveLocalImageFailed
            /// </summary>
            Error_MoveLocalImageFailed = 15,
            /// <summary>
            ///     Warning_CameraAuthentication
            /// </summary>
            Warning_CameraAuthentication = 16,
            /// <summary>
            ///     Warning_InsifficientPrivilege
            /// </summary>
            Warning_InsifficientPrivilege = 17,
            /// <summary>
            ///     Warning_UrgedRestart
            /// </summary>
            Warning_UrgedRestart = 18,
            /// <summary>
            ///     Warning_CouldNotConnect
            /// </summary>
            Warning_CouldNotConnect = 19,
            /// <summary>
            ///     Warning_PasswordChanged
            /// </summary>
            Warning_PasswordChanged = 20,
            /// <summary>
            ///     Warning_ConflictRecUtilitySamePC
            /// </summary>
            Warning_ConflictRecUtilitySamePC = 21,
            /// <summary>
            ///     Warning_ConflictRecUtility
            /// </summary>
            Warning_ConflictRecUtility = 22,
            /// <summary>
            ///    Warning_DownloadLimit
            /// </summary>
            Warning_DownloadLimit = 23,
            /// <summary>
            ///     Warning_NotFoundSDData
            /// </summary>
            Warning_NotFoundSDData = 24,
            /// <summary>
            ///     Warning_NotFoundDownloadData
            /// </summary>
            Warning_NotFoundDownloadData = 25,
             /// <summary>
            ///    Warning_NoSD
            /// </summary>
            Warning_NoSD = 26,
            /// <summary>
            ///      Warning_WriteProtectionOnSD
            /// </summary>
            Warning_WriteProtectionOnSD = 27,
            /// <summary>
            ///      Warning_CanNotDeleteSDData
            /// </summary>
            Warning_CanNotDeleteSDData = 28,
            /// <summary>
            ///   Warning_ExecPlayerFailed
            /// </summary>
            Warning_ExecPlayerFailed = 29,
            /// <summary>
            ///     Warning_CameraAction
            /// </summary>
            Warning_CameraAction = 30,
            /// <summary>
            ///     Warning_TooEarlierDate
            /// </summary>
            Warning_TooEarlierDate = 31,
            /// <summary>
            ///     Warning_NotFoundFolder
            /// </summary>
            Warning_NotFoundFolder = 32,
            /// <summary>
            ///     Warning_SDManagedInfoUnusual
            /// </summary>
            Warning_SDManagedInfoUnusual = 33,
            /// <summary>
            ///     Warning_OverwritingDifferentFormatImage
            /// </summary>
            Warning_OverwritingDifferentFormatImage = 34,
            /// <summary>
            ///     Warning_OverwritingDifferentFormatImage2
            /// </summary>
            Warning_OverwritingDifferentFormatImage2 = 35,
            /// <summary>
            ///     Warning_NotInstalledDotNetFramework3_5
            /// </summary>
            Warning_NotInstalledDotNetFramework3_5 = 36,
            /// <summary>
            ///     Warning_NotSupport
            /// </summary>
            Warning_NotSupport = 37,
            /// <summary>
            ///     Information_ConfirmDeleteSDData
            /// </summary>
            Information_ConfirmDeleteSDData = 38,
            /// <summary>
            ///     Information_ConfirmDeleteLocalData
            /// </summary>
            Information_ConfirmDeleteLocalData = 39
        }

        /// <summary>
        /// Holds the window last created by ShowH264EULA, so HideH264EULA can close it before a new
        /// one is made.
        /// </summary>
        private static H264EULAWindow h264EULAWindow;
        
        /// <summary>
        /// True while ShowMessage is in its display step; it is set before the box opens and
        /// cleared after the box returns or throws.
        /// </summary>
        private static bool isShowMessage = false;

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        ///     Show Message
        /// </summary>
        /// <param name="msgBoxEx">
        ///     表示用Window
        /// </param>
        /// <param name="msgCode">
        ///     MessageCode Object
        /// </param>
        /// <returns>
        ///     MessageBoxResult
        /// </returns>
        ///////////////////////////////////////////////////////////////////////////////
        public static MessageBoxResult ShowMessage(Selnevel.Common.Tools.MessageBoxEx msgBoxEx, MessageCode msgCode)
        {
            // Stays None when msgBoxEx is null or when building or showing the message throws.
            MessageBoxResult msgRet = MessageBoxResult.None;

            if (msgBoxEx != null)
            {
                // While another message is open, no box is shown. The answer a declining user
                // would give is returned at once: No for the YesNo question, Cancel for the two
                // delete confirmations, and OK for all other codes.
                if (isShowMessage == true)
                {
                    switch (msgCode)
                    {
                        case MessageCode.Error_ConnectionDestinationNotSafe:
                            return MessageBoxResult.No;  

                        case MessageCode.Information_ConfirmDeleteSDData:
                        case MessageCode.Information_ConfirmDeleteLocalData:
                            return MessageBoxResult.Cancel;

                        default:
                            return MessageBoxResult.OK;
                    }
                }

                // Messageが同時に2つ以上を表示しないフラグをオン
                isShowMessage = true;

                string messageString;
                MessageBoxButton messagebutton;
                MessageBoxImage icon;

                // The try covers both resource lookup and display. The flag is cleared after the
                // catch, so a failure here does not leave later messages blocked.
                try
                {
                    // The resource text is used as a format string whose {0} placeholders become
                    // line breaks. A missing key makes FindResource throw, and a non-string
                    // resource passes null to string.Format, which also throws. Both cases end in
                    // the catch below with no box shown.
                    messageString = string.Format(Application.Current.FindResource(msgCode.ToString()) as string, "\n");

                    // These button choices match the early returns above, so callers get the same
                    // kind of answer whether or not the box was shown.
                    switch (msgCode)
                    {
                        // YesNoボタン表示
                        case MessageCode.Error_ConnectionDestinationNotSafe:
                            messagebutton = MessageBoxButton.YesNo;
                            break;

                        // OKCanselボタン表示
                        case MessageCode.Information_ConfirmDeleteSDData:
                        case MessageCode.Information_ConfirmDeleteLocalData:
                            messagebutton = MessageBoxButton.OKCancel;
                            break;

                        // それ以外はOKボタン表示
                        default:
                            messagebutton = MessageBoxButton.OK;
                            break;
                    }

                    icon = MessageBoxImage.None;
                    // The icon follows the enum name's prefix, so a new code needs a name starting
                    // with Error, Warning or Information to get an icon; any other name shows
                    // none.
                    if (msgCode.ToString().StartsWith("Error"))
                    {
                        // Error
                        icon = MessageBoxImage.Error;
                    }
                    else if (msgCode.ToString().StartsWith("Warning"))
                    {
                        // Warning
                        icon = MessageBoxImage.Warning;
                    }
                    else if (msgCode.ToString().StartsWith("Information"))
                    {
                        // Information
                        icon = MessageBoxImage.Information;
                    }

                    // メッセージ表示
                    switch (msgCode)
                    {
                        // 最前面に表示
                        case MessageCode.Warning_UrgedRestart:
                        // These three codes are shown top-most. Warning_CouldNotConnect is listed
                        // with the default and gets the ordinary Show.
                        case MessageCode.Warning_PasswordChanged:
                        case MessageCode.Warning_NotInstalledDotNetFramework3_5:
                            msgRet = msgBoxEx.ShowTopMost(messageString, messagebutton, icon);
                            break;

                        // それ以外は前面表示しない
                        case MessageCode.Warning_CouldNotConnect:
                        default:
                            msgRet = msgBoxEx.Show(messageString, messagebutton, icon);
                            break;
                    }
                }
                catch (Exception)
                {
                    // 何もしない
                }

                // Messageが同時に2つ以上を表示しないフラグをクリア
                isShowMessage = false;
            }

            return msgRet;
        }

        /// <summary>
        /// Closes any earlier H264EULAWindow, then creates a new one, shows it with the caption of
        /// msgBoxEx and returns its result. Returns None when msgBoxEx is null.
        /// </summary>
        public static MessageBoxResult ShowH264EULA(Selnevel.Common.Tools.MessageBoxEx msgBoxEx)
        {
            MessageBoxResult  msgRet = MessageBoxResult.None;

            if (msgBoxEx != null)
            {
                RecordedVideoUtilityMessageBox.HideH264EULA();

                h264EULAWindow = new H264EULAWindow();
                msgRet = h264EULAWindow.Show(msgBoxEx.Caption);
            }
            return msgRet;
        }

        /// <summary>
        /// Closes the window most recently created by ShowH264EULA, if one was made; the reference
        /// is kept after closing.
        /// </summary>
        public static void HideH264EULA()
        {
            if (h264EULAWindow != null)
            {
                h264EULAWindow.Close();
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        ///     Show Message With Error Information
        /// </summary>
        /// <param name="msgBoxEx">
        ///     表示用Window
        /// </param>
        /// <param name="msgCode">
        ///     MessageCode Object
        /// </param>
        /// <param name="errorInfo">
        ///    Error Information
        /// </param>
        ///////////////////////////////////////////////////////////////////////////////
        public static void ShowMessageWithErrorInfo(MessageBoxEx msgBoxEx, MessageCode msgCode, string errorInfo)
        {
            // Unlike ShowMessage, this path neither checks nor sets the open-message flag, so it
            // can show while another message is open.
            if (msgBoxEx != null)
            {
                try
                {
                    MessageBoxImage icon = MessageBoxImage.None;
                    if (msgCode.ToString().StartsWith("Error"))
                    {
                        // Error
                        icon = MessageBoxImage.Error;
                    }
                    else if (msgCode.ToString().StartsWith("Warning"))
                    {
                        // Warning
                        icon = MessageBoxImage.Warning;
                    }
                    else if (msgCode.ToString().StartsWith("Information"))
                    {
                        // Information
                        icon = MessageBoxImage.Information;
                    }

                    // The text is built the same way as in ShowMessage, and errorInfo is passed
                    // alongside it. Any exception, such as a missing resource, is swallowed and
                    // nothing is shown.
                    msgBoxEx.ShowExcept(string.Format(Application.Current.FindResource(msgCode.ToString()) as string, "\n"), icon, errorInfo);
                }
                catch
                {
                    // 何もしない
                }
            }
        }

        /// <summary>
        /// Builds the texts of all codes except None in code value order, because Enum.GetValues
        /// returns the values sorted. The debug window relies on this order to map a row back to a
        /// code.
        /// </summary>
        public static void GetMessageList(out string[] messageList, out string[] statusMessageList)
        {
            messageList       = null;
            statusMessageList = null;

            ArrayList messageArrayList = new ArrayList();
            foreach(MessageCode messageCode in Enum.GetValues(typeof(MessageCode)))
            {
                if (messageCode.ToString() != "None")
                {
                    // Unlike in ShowMessage, a missing key or a non-string resource throws here
                    // and is not caught. The text is returned as stored, with its {0} placeholders
                    // left unformatted.
                    messageArrayList.Add((string)Application.Current.FindResource(messageCode.ToString()));
                }
            }
            
            messageList = (string[])messageArrayList.ToArray(typeof(string));
        }

        /// <summary>
        /// Integer entry point for codes that may come with a status text. Error_Other shows
        /// statusMessage through ShowMessageWithErrorInfo and reports OK whether or not the box
        /// appeared. Every other value is cast and sent to the MessageCode overload, and
        /// statusMessage is ignored.
        /// </summary>
        public static MessageBoxResult ShowMessage(MessageBoxEx msgBoxEx, int msgCode, string statusMessage)
        {
            MessageBoxResult msgRet = MessageBoxResult.None;
            if (msgCode == (int)MessageCode.Error_Other)
            {
                ShowMessageWithErrorInfo(msgBoxEx, (MessageCode)msgCode, statusMessage);
                msgRet = MessageBoxResult.OK;
            }
            else
            {
                msgRet = ShowMessage(msgBoxEx, (MessageCode)msgCode);
            }
            return msgRet;
        }
    }
}
