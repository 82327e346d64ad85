/*
 * Runs the main window of a tool that lists recorded video held on a camera's memory card and in a
 * local download folder, and that downloads, deletes, moves, removes or converts those recordings
 * to MOV files. The login step or command-line arguments build the connection data, and Connect
 * locks the camera's ExMem, starts the ACK loop and triggers a reload. Button handlers collect the
 * selected IndexData rows, show a progress overlay and start a BackgroundWorker. Most workers end
 * by merging, filtering, sorting and redrawing the list, then saving the index. Completed handlers
 * pass through BackgroundWorkerPreCompleted and BackgroundWorkerCompleted to restore the buttons
 * and report errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

using Selnevel.Common.Control;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Control;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Network;
using Selnevel.RecordedVideoUtility.Tool;
using Selnevel.RecordedVideoUtility.Tool.Mov;

using Forms = System.Windows.Forms;
using System.Windows.Threading;

namespace Selnevel.RecordedVideoUtility
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region const

        /// <summary>
        /// Registry value name for the H.264 decoder opt-in. MainWindow_Loaded reads it and loads
        /// the decoder library only when it is an int equal to 1. H264EnableEulaClosed writes 1 or
        /// 0 to it as a DWORD, depending on whether the checkbox ends up checked.
        /// </summary>
        private static readonly string H264DECEULA_KEY = "H264DecEULA";

        /// <summary>
        /// Registry value name that holds the download root folder path. It is read in Connect,
        /// written by SelectDownloadFolder after a successful change, and written as an empty
        /// string when Connect finds the stored folder unusable.
        /// </summary>
        private static readonly string PRESERVATIONDIR_KEY = "PreservationDirRVUtility";

        /// <summary>
        /// Registry subkey passed together with PRESERVATIONDIR_KEY whenever the download root
        /// folder is read or written. The H.264 opt-in value is accessed through a different
        /// overload that takes no subkey.
        /// </summary>
        private const string PRESERVATIONDIR_SUB_KEY = @"SOFTWARE\Selnevel\WebView\VBAdminWeb\1.1";

        /// <summary>
        /// Length allowance for the path parts below the host download folder, added to that
        /// folder's name length when a root folder is validated. Example: root length 100 and host
        /// folder name length 20 give 100 + 1 + (20 + 71) = 192, which is below MAX_PATH and
        /// accepted. A root of length 170 gives 262 and is rejected.
        /// </summary>
        private const int BELOW_HOSTDIR_MAX_PATH = 71;

        /// <summary>
        /// Exclusive upper bound for the computed download path length in Connect and
        /// SelectDownloadFolder. CreateVideoFile uses its own limit of 260, and the folder dialogs
        /// for move and convert reject selections of 248 characters or more.
        /// </summary>
        private const int MAX_PATH = 256;

        /// <summary>コマンドラインの引数「-msgdbg」</summary>
        private const string CMDLINE_ARG_MESSAGE_DEBUG_MODE = @"-msgdbg";

        /// <summary>コマンドラインの引数「-connect」</summary>
        private const string CMDLINE_ARG_CONNECT_CAMERA = @"-connect";

        #endregion

        #region File data queue

        /// <summary>
        /// 録画映像データキュー
        /// </summary>
        private Queue<byte[]> recordedFileDataQueue = new Queue<byte[]>();

        /// <summary>
        /// 録画映像データキュー排他オブジェクト
        /// </summary>
        private object lockRecordedFileDataQueue = new object();

        /// <summary>
        /// 録画映像保存ワーカーのエラーコード
        /// </summary>
        private RecordedVideoUtilityMessageBox.MessageCode recordedFileSaveWorkerError = RecordedVideoUtilityMessageBox.MessageCode.None;

        #endregion

        #region Background worker lists

        /// <summary>
        /// Worker for reload, filter, MOV conversion, local move and local remove. Each start
        /// replaces the field with a new instance, so the Progress cancel button and Disconnect
        /// always act on the most recently started one.
        /// </summary>
        private BackgroundWorker bgWorker = null;

        /// <summary>
        /// Worker for camera download and delete, tied to its own progress control.
        /// BackgroundWorkerProgressChanged picks the progress control by comparing the sender with
        /// this field, and SaveRecordData reports per-file progress on it while it is busy.
        /// </summary>
        private BackgroundWorker bgWorker_DownloadAndDelete = null;

        #endregion

        /// <summary>
        /// Current list filter. Control_UserControl_Filter_Apply replaces it, and worker threads
        /// read it when they rebuild the list. If any field is set, the full DataList is swapped
        /// for IndexMng's filtered list.
        /// </summary>
        private Selnevel.RecordedVideoUtility.Data.FilterSettingData filterSetting = new Selnevel.RecordedVideoUtility.Data.FilterSettingData();

        /// <summary>
        /// True from a mouse press on the list until the release. While it is set, SelectionChanged
        /// returns at once, so dragging a selection does not restart the player on every
        /// intermediate change.
        /// </summary>
        private bool isMovieListChanging_Mouse = false;

        /// <summary>
        /// True while Up or Down is held on the list. It works like the mouse flag, so the
        /// selection is processed only once, when the key is released.
        /// </summary>
        private bool isMovieListChanging_Key = false;

        /// <summary>
        /// SelectedIndex of the last single selection that was fully processed, or -1 for none.
        /// SelectionChanged skips its work when one item is selected and the index is unchanged.
        /// H264EnableEulaClosed resets the index to force that work to run again.
        /// </summary>
        private int lastMovieListSelectIndex = -1;

        /// <summary>
        /// Folder chosen in the last successful MOV export. It is offered as the dialog's starting
        /// folder next time, but only if it still exists.
        /// </summary>
        private String exportFolderPath = String.Empty;

        /// <summary>
        /// Column the list is sorted by. ReloadFunction resets it to RecDate, and a column header
        /// click sets it. Worker finally-blocks and FilteringWorker sort with it.
        /// </summary>
        private MovieListViewColumn.ColumnDataType sortType = MovieListViewColumn.ColumnDataType.RecDate;

        /// <summary>
        /// Sort direction paired with sortType. It is reset to Ascend on reload and flipped by each
        /// header click on a column.
        /// </summary>
        private MovieListSorter.SortDirection sortDirection = MovieListSorter.SortDirection.Ascend;

        /// <summary>
        /// Set by the download button before its worker starts and cleared first thing in
        /// DownloadWorkerCompleted. OperateButtonEnable disables the operation buttons while this
        /// or isDeleting is true.
        /// </summary>
        private bool isDowonloading = false;

        /// <summary>
        /// Set by the delete button after confirmation and cleared in DeleteWorkerCompleted before
        /// the buttons are recomputed.
        /// </summary>
        private bool isDeleting = false;

        //ログインウィンドウの終了状態を受けるタイマー
        private Timer loginControlTimer = null;

        //ログインウィンドウでOKしたかどうか
        private Boolean isLoginOK = true;

        /// <summary> ACK送信のBackgroundworker </summary>
        private BackgroundWorker backgroundAckWorker;

        /// <summary>
        /// Time of the last accepted click on the H.264 checkbox. A click less than 600 ms after it
        /// is undone, and the stored time is not updated.
        /// </summary>
        private DateTime lastClickDateTime = DateTime.Now;

        #region コンストラクタ

        public MainWindow()
        {
            // Named controls are created here, so every Control_ field used by the handlers below
            // is only available after this call.
            InitializeComponent();

            TextFormattingModeSetup.SetTextFormattingMode(this);

            (Application.Current as App).Disconnect += this.Disconnect;
            // Forwards scroll changes of the main scroll viewer to the login overlay, so the
            // overlay can follow the visible area.
            this.Control_ScrollViewer_Main.ScrollChanged += this.Control_UserControl_LoginControl.ScrollChanged;
            // PlayerStateChenged disables the list and operation panels while the player runs and
            // re-enables them when it stops.
            this.Control_UserControl_MoviePlayerControl.PlayerStateChenged += PlayerStateChenged;
            // The player locks the H.264 checkbox through LockH264DecodeState, for example while
            // decoding.
            this.Control_UserControl_MoviePlayerControl.LockH264DecoderState += LockH264DecodeState;
            // Each new player image triggers a full size recalculation through
            // Window_Main_SizeChanged.
            this.Control_UserControl_MoviePlayerControl.ImageUpdated += ImageUpdated;
            // Lets the player control ask the main window to recompute every operation button.
            this.Control_UserControl_MoviePlayerControl.OpeBtnEnable += OperateButtonEnable;

            // The overwrite checker singleton reports possibly overwritten images through
            // OverwriteHandler. This is an assignment, so it replaces any handler set earlier.
            OverwriteCheckerManager.GetInstance().OverwriteEvent = OverwriteHandler;

            // Each progress control's cancel button cancels only the worker it displays. The
            // general overlay is tied to bgWorker.
            this.Control_ProgressControl_Progress.Cancelled += this.Control_ProgressControl_Progress_Cancelled;
            // The download/delete overlay is tied to bgWorker_DownloadAndDelete.
            this.Control_ProgressControl_DownloadAndDeleteProgress.Cancelled += this.Control_ProgressControl_DownloadAndDeleteProgress_Cancelled;

            // Closing the memory card status panel re-enables the connection menus and hides the
            // window-disable grid.
            this.Control_SDCardStatus.Closed += SDCardStatusClosed;

            // The ACK worker is created once and reused for every connection. StartAck requires it
            // to be idle, because RunWorkerAsync throws on a busy BackgroundWorker.
            this.backgroundAckWorker = new BackgroundWorker();
            this.backgroundAckWorker.WorkerSupportsCancellation = true;
            // It reports no progress. It only supports cancellation, which Disconnect requests.
            this.backgroundAckWorker.DoWork += new DoWorkEventHandler(this.BackgroundAckWorker_DoWork);
        }

        #endregion

        #region Event functions

        #region Main window

        /// <summary>
        /// Main window loaded function.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window starts with the unconnected title. The format resource receives the
            // application name as its only argument.
            this.Title = string.Format((string)((App)Application.Current).FindResource("Other_MainWindowTitle_Unconnection"), (string)((App)Application.Current).FindResource("Other_ApplicationName"));

            // ウィンドウの最小幅をムービー再生コントロールと絞込みコントロールの幅を元に算出する
            this.MinWidth = (int)((App)Application.Current).FindResource("Width_MoviePlayerControlMinWidth") + (int)(double)((App)Application.Current).FindResource("Width_FilterControlBorderFilter") + 40;

            // Sizes the list from the actual heights of the title, filter and button panels, which
            // have their measured values once the window has loaded.
            AdjustMovieListHeight();

            this.UpdateListCount();

            // Only an int value of 1 enables H.264 playback at startup. Anything else, including a
            // missing value, leaves the checkbox at its XAML state.
            object data = RegistryControlForVBAdminTools.ReadRegistryValue(MainWindow.H264DECEULA_KEY);
            if (((data is int ? (int)data == 1 : false)))
            {
                // The checkbox reflects whether the decoder library actually loaded, so a failed
                // load leaves it unchecked.
                this.Control_CheckBox_PlayH264.IsChecked = H264DeoderUtility.LoadDecLib();
            }

            // GetCommandLineArgs puts the executable path at index 0, so args[1] is the first real
            // argument.
            string[] args = Environment.GetCommandLineArgs();
            // コマンドライン引数を確認する
            if (1 < args.Length)
            {
                // Only the first argument selects a mode, and it is compared in lower case, so
                // "-CONNECT" also matches.
                switch (args[1].ToLower())
                {
                    case CMDLINE_ARG_MESSAGE_DEBUG_MODE:
                        // Debug mode only reveals the message debug menu item. Execution then
                        // continues past the switch to the login overlay.
                        this.Control_MenuItem_MessageDebug.IsTabStop = true;
                        this.Control_Separator_MessageDebug.Visibility = Visibility.Visible;
                        this.Control_MenuItem_MessageDebug.Visibility = Visibility.Visible;
                        // メッセージデバッグ機能を有効にしたうえでログインダイアログを表示する
                        break;
                    // Expected layout: args[2] host, args[3] user, args[4] Base64 password, then
                    // optionally args[5] port, args[6] connection type number, args[7] proxy user
                    // name and args[8] Base64 proxy password. Each optional part is read only when
                    // every earlier position exists.
                    case CMDLINE_ARG_CONNECT_CAMERA:
                        {
                            string ipAddress, userName, password, passwordBase64, portNumber, proxyPassword, sType;
                            // All strings start empty. An empty portNumber later means no ":port"
                            // suffix on HostName, and an empty sType means no proxy user.
                            ipAddress = userName = password = passwordBase64 = portNumber = proxyPassword = sType = string.Empty;
                            // Plain HTTP is the default whenever args[6] is missing, unparsable or
                            // rejected by GetConnectionType.
                            ConnectionData.ConnectionType connectionType = ConnectionData.ConnectionType.HTTP;
                            
                            // IPアドレス、ユーザー名、パスワードが指定されている場合
                            if ((4 < args.Length) && (!string.IsNullOrEmpty(ipAddress = args[2])) && (!string.IsNullOrEmpty(userName = args[3])) && (!string.IsNullOrEmpty(passwordBase64 = args[4])))
                            {
                                // パスワードは暗号を解除する
                                try
                                {
                                    // Decodes the Base64 text as UTF-8. For example, "cGFzcw=="
                                    // becomes "pass". Invalid Base64 throws FormatException, which
                                    // shows Warning_CouldNotConnect.
                                    password = Encoding.GetEncoding("UTF-8").GetString(Convert.FromBase64String(passwordBase64));
                                }
                                catch
                                {
                                    // 復元失敗を通知してログイン画面を開く
                                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_CouldNotConnect);
                                    // This break leaves the switch, not just the catch, so startup
                                    // falls through to the login overlay with both menu items
                                    // disabled.
                                    break;
                                }

                                // ポート番号
                                if (5 < args.Length)
                                {
                                    // A port value that IsPortNo rejects is silently dropped. The
                                    // host is then used without a port, and parsing of args[6] and
                                    // later continues.
                                    if (CheckConnectionDataValue.IsPortNo(args[5]))
                                    {
                                        portNumber = args[5];
                                    }

                                    // SSL/非SSLのハンドリング
                                    if (6 < args.Length)
                                    {
                                        try
                                        {
                                            // Int32.Parse throws on non-numeric text. The empty
                                            // catch keeps HTTP as the connection type in that
                                            // case.
                                            connectionType = CheckConnectionDataValue.GetConnectionType(Int32.Parse(args[6]));
                                        }
                                        catch
                                        {
                                        }

                                        // プロキシ認証時
                                        if (8 < args.Length)
                                        {
                                            // Proxy credentials are read only when at least nine
                                            // arguments exist. If the user name is given but the
                                            // password argument is empty, ProxyUserName is set and
                                            // ProxyPassword stays empty.
                                            if (!string.IsNullOrEmpty(sType = args[7]))
                                            {
                                                if (!string.IsNullOrEmpty(proxyPassword = args[8]))
                                                {
                                                    // パスワードは暗号を解除する                            
                                                    try
                                                    {
                                                        // Decoded the same way as the camera password, and a
                                                        // decoding failure is handled the same way: message,
                                                        // then the login overlay.
                                                        proxyPassword = Encoding.GetEncoding("UTF-8").GetString(Convert.FromBase64String(proxyPassword));
                                                    }
                                                    catch
                                                    {
                                                        // 復元失敗を通知してログイン画面を開く
                                                        RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_CouldNotConnect);
                                                        // Leaves the switch, as for the camera password.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                (Application.Current as App).ConnectionData = new ConnectionData()
                                {
                                    HostName = ipAddress + (string.IsNullOrEmpty(portNumber) ? string.Empty : ":" + portNumber),
                                    ConnectType = connectionType,
                                    UserName = userName,
                                    Password = password,
                                    ProxyUserName = sType,
                                    ProxyPassword = proxyPassword
                                };

                                (Application.Current as App).CameraCommunicator = new CameraCommunicator((Application.Current as App).ConnectionData);
                                if (!this.Connect())
                                {
                                    // A failed command-line connection drops through to the login
                                    // overlay.
                                    break;
                                }

                                this.Control_MenuItem_Connect.IsEnabled = true;
                                this.Control_MenuItem_Disconnect.IsEnabled = true;
                                // Returning here skips the code below, so the login overlay never
                                // opens after a successful command-line connection.
                                return;
                            }
                            // 値が正しくない場合は、エラーを通知してログイン画面を開く
                            else
                            {
                                // Reached when there are fewer than five arguments or when the
                                // host, user or password is empty.
                                RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_CouldNotConnect);
                            }
                        }
                        break;
                }
            }

            // Both menu items stay disabled while the login overlay is shown. LoginWindowClosed
            // re-enables them. The panel stays disabled until a connect, as after Disconnect.
            this.Control_MenuItem_Connect.IsEnabled = false;
            // The menu items and the root panel are disabled before the overlay opens, leaving the
            // login control as the only active input.
            this.Control_MenuItem_Disconnect.IsEnabled = false;
            this.Control_StackPanel_Root.IsEnabled = false;
            this.Control_UserControl_LoginControl.Open();
        }

        /// <summary>
        /// ログインし情報取得する
        /// </summary>
        /// <returns>成功の場合は true,失敗の場合は false</returns>
        private bool Connect()
        {
            // Starts as CODE_NORMAL, so only a value returned by LockExMem can mark a failure. An
            // exception skips the checks below entirely.
            Selnevel.RecordedVideoUtility.Network.WVHttp.Exmem.ErrorCode ret = Selnevel.RecordedVideoUtility.Network.WVHttp.Exmem.ErrorCode.CODE_NORMAL;
            try
            {
                // Locks the camera's ExMem for this session. Every failure branch below calls
                // UnlockExMem before returning false, so a refused connection does not keep the
                // lock.
                ret = (Application.Current as App).CameraCommunicator.LockExMem();
            }
            catch (Exception ex)
            {
                // Exceptions such as authentication or timeout errors are turned into a startup
                // message by NetworkExcept_StartUp, which may reopen the login overlay itself.
                this.Dispatcher.Invoke(
                    (Action)(() =>
                    {
                        this.NetworkExcept_StartUp(ex);
                    }));
                return false;
            }

            // A hardware ID error is reported as an unsupported camera.
            if (ret == Selnevel.RecordedVideoUtility.Network.WVHttp.Exmem.ErrorCode.CODE_ERROR_HWID)
            {
                (Application.Current as App).CameraCommunicator.UnlockExMem();
                this.Dispatcher.Invoke((Action)(() =>
                {
                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotSupport);
                }));
                return false;
            }

            // Error 204 is reported as a conflict with another utility instance, and is kept apart
            // from the generic connection error below.
            if (ret == Selnevel.RecordedVideoUtility.Network.WVHttp.Exmem.ErrorCode.CODE_ERROR_204)
            {
                (Application.Current as App).CameraCommunicator.UnlockExMem();
                this.Dispatcher.Invoke((Action)(() =>
                {
                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_ConflictRecUtility);
                }));
                return false;
            }

            // Any other error (501, 205, or 400 for a timeout or HTTP error) is a failed connection.
            if (ret != Selnevel.RecordedVideoUtility.Network.WVHttp.Exmem.ErrorCode.CODE_NORMAL)
            {
                (Application.Current as App).CameraCommunicator.UnlockExMem();
                this.Dispatcher.Invoke((Action)(() =>
                {
                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_Connection);
                }));
                return false;
            }
            
            // ACKs start only after a successful lock. BackgroundAckWorker_DoWork then sends one
            // every 50 seconds until Disconnect cancels it.
            StartAck();

            // The rest runs through the dispatcher because Connect can be reached from the login
            // timer callback path as well as from the UI thread.
            this.Dispatcher.Invoke((Action)(() =>
            {
                // The SSL title is chosen for any connection type other than HTTP. The title
                // arguments are the application name and the host text for the title.
                this.Title = string.Format(
                    (string)((App)Application.Current).FindResource((((App)Application.Current).ConnectionData.ConnectType == ConnectionData.ConnectionType.HTTP ? "Other_MainWindowTitle_Connection" : "Other_MainWindowTitle_SslConnection")),
                    (string)((App)Application.Current).FindResource("Other_ApplicationName"),
                    (Application.Current as App).ConnectionData.HostNameForWindowTitle);

                (Application.Current as App).IndexMng.GMTOffset = (Application.Current as App).CameraCommunicator.GetGMTOffset();

                // Loads the saved download root. Any value that is not a string, including a
                // missing value, becomes an empty string, which means no download folder is
                // configured.
                object data = RegistryControlForVBAdminTools.ReadRegistryValue(MainWindow.PRESERVATIONDIR_SUB_KEY, MainWindow.PRESERVATIONDIR_KEY);
                (Application.Current as App).DownloadRootFolderPath = data is string ? (string)data : string.Empty;
                // The text box shows the stored path before it is validated, and is cleared below
                // if validation fails.
                this.Control_TextBox_DownloadFolder.Text = (Application.Current as App).DownloadRootFolderPath;

                // An empty root skips validation. OperateButtonEnable then keeps Download disabled
                // until a folder is chosen.
                if (!string.IsNullOrEmpty((Application.Current as App).DownloadRootFolderPath))
                {
                    bool valid = false;
                    // The first check rejects paths that contain characters from
                    // Path.GetInvalidPathChars.
                    if ((Application.Current as App).DownloadRootFolderPath.IndexOfAny(Path.GetInvalidPathChars()) < 0)
                    {
                        // Only the last segment of HostDownloadFolderPath is counted, plus the
                        // fixed allowance for the deeper folder and file names.
                        int belowAppdataFolderPathByte = Path.GetFileName((Application.Current as App).HostDownloadFolderPath).Length + MainWindow.BELOW_HOSTDIR_MAX_PATH;
                        // The root length plus one separator plus that allowance must stay below
                        // MAX_PATH, and the host folder path must also pass IsValidFolder.
                        if ((MAX_PATH > (Application.Current as App).DownloadRootFolderPath.Length + @"\".Length + belowAppdataFolderPathByte)
                            && UtilFunction.IsValidFolder((Application.Current as App).HostDownloadFolderPath))
                        {
                            try
                            {
                                // The host folder is created on demand. Any IO or permission
                                // exception is swallowed, so valid stays false.
                                if (!Directory.Exists((Application.Current as App).HostDownloadFolderPath))
                                {
                                    Directory.CreateDirectory((Application.Current as App).HostDownloadFolderPath);
                                }
                                valid = true;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Also checks existence again, which covers a folder that CreateDirectory did
                    // not throw on but that still does not exist.
                    if (!valid || !Directory.Exists((Application.Current as App).HostDownloadFolderPath))
                    {
                        (Application.Current as App).DownloadRootFolderPath = string.Empty;
                        this.Control_TextBox_DownloadFolder.Text = string.Empty;
                        // An unusable folder is erased from the registry and the text box, and the
                        // error is shown, but the connection itself still succeeds.
                        RegistryControlForVBAdminTools.WriteRegistryValue(MainWindow.PRESERVATIONDIR_SUB_KEY, MainWindow.PRESERVATIONDIR_KEY, string.Empty, RegistryValueKind.String);
                        RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_DownloadFolderCreateFailed);
                    }
                }

                // Starts a cancellable reload of the memory card list only (isSD true, isLocal
                // false). ReloadWorker still reads the saved index file, and a null errCode makes
                // it fall back to Error_UpdateFailed.
                this.ReloadFunction(ProgressControl.Type.UpdateMovieList, true, false, true, null);
            }));

            // Returns true as soon as the reload worker has started. Errors from the reload are
            // reported later through its completion handler.
            return true;
        }

        /// <summary>
        /// 接続を切り、macアドレスなどの保持データを破棄してログイン前の状態に戻す
        /// </summary>
        public void Disconnect()
        {
            // Invoke lets the App's Disconnect event call this from any thread. From the UI
            // thread, the body runs inline.
            Dispatcher.Invoke((Action)(() =>
            {
                this.Title = string.Format((string)((App)Application.Current).FindResource("Other_MainWindowTitle_Unconnection"), (string)((App)Application.Current).FindResource("Other_ApplicationName"));

                // スキャン中ならば中断する
                if ((Visibility)this.Control_ProgressControl_Progress.Visibility == Visibility.Visible && this.bgWorker != null && this.bgWorker.IsBusy)
                {
                    // Only bgWorker is cancelled and waited for, and only while the general
                    // progress overlay is showing. A running download or delete worker is not
                    // waited on here.
                    this.bgWorker.CancelAsync();
                    while (this.bgWorker.IsBusy)
                    {
                        // Keeps pumping window messages while the worker finishes, instead of
                        // blocking the UI thread with a plain wait.
                        Forms.Application.DoEvents();
                    }
                }

                // The ACK loop checks for cancellation every second, so it stops within about a
                // second.
                this.backgroundAckWorker.CancelAsync();
                // Releases the ExMem lock that Connect took, whenever a communicator exists.
                if ((Application.Current as App).CameraCommunicator != null)
                {
                    (Application.Current as App).CameraCommunicator.UnlockExMem();
                }

                // Saves the current index to the host download folder before the manager is
                // replaced. This replacement also clears values such as GMTOffset that Connect
                // set.
                if ((Application.Current as App).IndexMng != null)
                {
                    (Application.Current as App).IndexMng.SaveIndex((Application.Current as App).HostDownloadFolderPath);
                }
                (Application.Current as App).IndexMng = new IndexManager();

                (Application.Current as App).ConnectionData = null;
                (Application.Current as App).IsSSLChecked = false;

                // Empties the list. Controls under the root panel stay disabled until a new
                // Connect finishes its reload.
                this.Control_ListView_MovieList.Items.Clear();

                this.Control_StackPanel_Root.IsEnabled = false;

                // After a disconnect only Connect is offered. Disconnect becomes available again
                // after a successful login.
                this.Control_MenuItem_Connect.IsEnabled = true;
                this.Control_MenuItem_Disconnect.IsEnabled = false;
            }));
        }

        /// <summary>
        /// BackgroundWorkerの進捗状態が更新された場合のイベント処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">進捗状況</param>
        private void BackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Handles the progress protocol shared by all workers. With an int UserState, a
            // negative percentage adds to MovieCount, while a zero or positive percentage sets
            // ProgressMaximum and resets MovieCount. A List<int> UserState gives the per-item step
            // counts. In every case the percentage is added to ProgressValue.
            ProgressControl progressBar;

            // The sender is compared with the current download/delete worker field. Any other
            // sender, including the file-save worker and the reload or filter worker, is shown on
            // the general progress control.
            if ((BackgroundWorker)sender == bgWorker_DownloadAndDelete)
            {
                progressBar = this.Control_ProgressControl_DownloadAndDeleteProgress;
            }
            else
            {
                progressBar = this.Control_ProgressControl_Progress;
            }

            if (e.UserState is int)
            {
                if (e.ProgressPercentage < 0)
                {
                    progressBar.MovieCount += (int)e.UserState;
                }
                else
                {
                    // ReloadWorker's first call ReportProgress(7, 100) lands here: the maximum
                    // becomes 100 and ProgressValue then rises by 7.
                    progressBar.ProgressMaximum = (int)e.UserState;
                    progressBar.MovieCount = 0;
                }                
            }
            else if (e.UserState is List<int>)
            {
                // Download, delete, move, remove and convert send one entry per selected item
                // before they start their per-file steps.
                progressBar.SetProcessCount((List<int>)e.UserState);
            }
            // Runs for every report, so ReportProgress(1) advances the bar by one unit and
            // ReportProgress(0, list) leaves its value unchanged.
            progressBar.ProgressValue += e.ProgressPercentage;
        }

        /// <summary>
        /// BackgroundWorkerの結果取得前の終了処理。ReloadFunctionメソッドによって起動したワーカ以外にも使える。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理の結果</param>
        private bool BackgroundWorkerPreCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Cancelled reflects DoWorkEventArgs.Cancel. When it is set, the caller skips hiding
            // its overlay and reporting errors.
            if (args.Cancelled)
            {
                return false;
            }

            // Recomputes the buttons for the current selection. The completion handlers clear
            // isDowonloading or isDeleting before calling this method.
            this.OperateButtonEnable();

            return true;
        }

        /// <summary>
        /// BackgroundWorkerの結果取得後の終了メッセージ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理の結果</param>
        private void BackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // A null Result means success. Only a MessageCode result leads to further handling.
            if (args.Result is RecordedVideoUtilityMessageBox.MessageCode)
            {
                RecordedVideoUtilityMessageBox.MessageCode messageCode = (RecordedVideoUtilityMessageBox.MessageCode)args.Result;

                // None needs no dialog.
                if (messageCode == RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    // 正常終了だったので、何もせずメソッドを抜ける。
                }
                else if (messageCode == RecordedVideoUtilityMessageBox.MessageCode.Error_Other ||
                    messageCode == RecordedVideoUtilityMessageBox.MessageCode.Error_Connection ||
                    messageCode == RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart ||
                    messageCode == RecordedVideoUtilityMessageBox.MessageCode.Warning_PasswordChanged)
                {
                    (Application.Current as App).ShowMessageAndShutdown(messageCode);
                }
                else if (messageCode == RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage2)
                {
                    // IsShowOverWritingMessage is raised while the dialog is open, so a second
                    // completion that arrives during it returns without stacking another copy of
                    // the warning.
                    if ((Application.Current as App).IsShowOverWritingMessage)
                    {
                        // 録画映像のタイムスタンプ上書きの警告ダイアログを表示ずみなのでダイアログが表示しない
                        return;
                    }
                    (Application.Current as App).IsShowOverWritingMessage = true;
                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, messageCode);
                    (Application.Current as App).IsShowOverWritingMessage = false;
                }
                // Menu_Item_Connectボタン処理にて、該当エラー処理が行われる為、ダイアログ表示だけ行う。
                else if (messageCode == RecordedVideoUtilityMessageBox.MessageCode.Warning_CouldNotConnect ||
                    messageCode == RecordedVideoUtilityMessageBox.MessageCode.Error_OutOfMemory)
                {
                    // These two codes only need a dialog here. Further handling happens in the
                    // code that started the connection.
                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, messageCode);
                }
                else
                {
                    // Every remaining code is shown as a plain message without shutting down.
                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, messageCode);
                }
            }
        }

        /// <summary>
        /// IndexDataの一覧を更新する
        /// </summary>
        /// <param name="indexDataListToDisplay">一覧に入れたいIndexData</param>
        public void RenewalListView(List<IndexData> indexDataListToDisplay, bool isRaiseChengedEvent = true)
        {
            // Workers call this from background threads inside their finally blocks. Invoke makes
            // the list update run on the UI thread and finish before the worker continues.
            this.Dispatcher.Invoke((Action)(() =>
                {
                    // The selection is copied before Items.Clear removes it, so it can be restored
                    // below.
                    List<IndexData> selectedDataBackup = new List<IndexData>();

                    foreach (IndexData item in this.Control_ListView_MovieList.SelectedItems)
                    {
                        selectedDataBackup.Add(item);
                    }

                    bool isSelectionChengedEventIgnore = false;
                    // SelectionChanged stays attached only when exactly one row was selected and
                    // events are wanted. In that case, reselecting that row lets the handler
                    // compare it with lastMovieListSelectIndex and decide whether to restart the
                    // player.
                    if ((1 != selectedDataBackup.Count) || !isRaiseChengedEvent)
                    {
                        // 選択イベントの無視フラグをON
                        isSelectionChengedEventIgnore = true;
                        this.Control_ListView_MovieList.SelectionChanged -= this.Control_ListView_MovieList_SelectionChanged;
                    }

                    // 無効制御よってイベントを出さない
                    this.Control_ListView_MovieList.IsEnabled = false;
                    // Disabling the list first also triggers UpdateListCount through
                    // IsEnabledChanged, and re-enabling it at the end refreshes the count label
                    // again.
                    this.Control_ListView_MovieList.Items.Clear();

                    foreach (IndexData item in indexDataListToDisplay)
                    {
                        this.Control_ListView_MovieList.Items.Add(item);
                    }

                    IndexData hitData;
                    foreach (IndexData selectedData in selectedDataBackup)
                    {
                        // Rows are matched by start date, record type, codec and date offset
                        // rather than by reference, because the new list may hold different
                        // IndexData instances for the same recording.
                        hitData = indexDataListToDisplay.Find(delegate(IndexData x)
                        {
                            return ((DateTime.Compare(x.RecStartDate, selectedData.RecStartDate) == 0) &&
                                (x.RecordType.CompareTo(selectedData.RecordType) == 0) && (x.Codec.CompareTo(selectedData.Codec) == 0) &&
                                (x.DateOffset == selectedData.DateOffset));
                        });

                        // Find returns null when the recording is gone, and Contains(null) is
                        // false, so vanished rows are simply not reselected.
                        if (this.Control_ListView_MovieList.Items.Contains(hitData))
                        {
                            this.Control_ListView_MovieList.SelectedItems.Add(hitData);
                        }
                    }

                    // 選択イベントの無視フラグがON
                    if (isSelectionChengedEventIgnore)
                    {
                        this.Control_ListView_MovieList.SelectionChanged += this.Control_ListView_MovieList_SelectionChanged;
                    }

                    // Scrolls to the top only when nothing was selected. An existing selection
                    // keeps its scroll position.
                    if (selectedDataBackup.Count == 0)
                    {
                        if (this.Control_ListView_MovieList.Items.Count > 0)
                        {
                            this.Control_ListView_MovieList.ScrollIntoView(this.Control_ListView_MovieList.Items[0]);
                        }
                    }

                    // 有効化
                    this.Control_ListView_MovieList.IsEnabled = true;
                }));
        }

        /// <summary>
        /// ファイルパスのリストを取得する
        /// </summary>
        /// <param name="indexData">ファイルパスのリスト</param>
        /// <returns></returns>
        private List<String> GetFilePathList(IndexData indexData)
        {
            List<String> retList = new List<String>();

            // The movie folder is the host download folder combined with the per-recording folder
            // name from GetMoiveFolderName.
            String downloadFolderPath = Path.Combine((Application.Current as App).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));

            // フォルダがない場合は未ダウンロードなので検索しない
            if (Directory.Exists(downloadFolderPath))
            {
                // jpeg or MOV
                String targetExtention = (indexData.Codec == BaseMovieData.CodecType.JPEG) ? "jpg" : "mov";
                // フィルタリング条件：判別に使う拡張子
                String searchOption = "*." + targetExtention;

                //パターンマッチングするため、判別に使う拡張子付ファイル名用の正規表現
                Regex regex = UtilFunction.GetFileNameRegex(targetExtention);

                // 絞込み条件に合うファイル名一覧を取得
                foreach (String file in Directory.GetFiles(downloadFolderPath, searchOption))
                {
                    // The wildcard pattern only pre-filters by extension. The regex from
                    // GetFileNameRegex decides which names count as downloaded files.
                    if (!regex.IsMatch(Path.GetFileName(file)))
                    {
                        continue;
                    }
                    retList.Add(file);
                }
            }

            // The list is empty when the folder does not exist. Callers compare its count with
            // LocalIndexData.ImageList to detect missing files.
            return retList;
        }

        /// <summary>
        /// MOV変換のBackgroundWorkerが非同期に実行する内容を記述したイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理に渡したい引数</param>
        private void ConvertMovWorker(object sender, DoWorkEventArgs args)
        {
            // Expects two arguments: the IndexData list and the destination folder. A missing
            // argument or a wrong type fails with Error_ConvertMovFailed.
            object[] workerArguments = args.Argument as object[];
            BackgroundWorker worker = (BackgroundWorker)sender;

            if (workerArguments == null || workerArguments.Length < 2 || worker == null)
            {
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_ConvertMovFailed;
                return;
            }

            List<IndexData> indexDataList = workerArguments[0] as List<IndexData>;
            String destination = workerArguments[1] as String;

            // ファイル一覧のロードチェック
            try
            {
                foreach (IndexData indexData in indexDataList)
                {
                    // Loads each item's downloaded image list before any output is written. A load
                    // failure caused by cancellation returns with no Result, which counts as
                    // success.
                    if (!indexData.LocalIndexData.LoadImageList(worker) || indexData.LocalIndexData.ImageList.Count == 0)
                    {
                        // ユーザーによるキャンセル実行ならば処理をすぐ終わる
                        if (worker.CancellationPending)
                        {
                            return;
                        }
                        else
                        {
                            // Any item that fails to load or has no images aborts the whole batch
                            // with Warning_NotFoundDownloadData, before any file is created.
                            args.Result = RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData;
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions while loading are reported as a conversion failure.
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_ConvertMovFailed;
                return;
            }

            // キャンセルが実行されているならば処理をすぐ終わる
            if (worker.CancellationPending)
            {
                return;
            }

            // ファイル数と、変換するデータ数を通知する
            List<int> list = new List<int>();
            // One progress entry per item, sized by its image count. CreateVideoFile then reports
            // one unit per source file, so each item's bar fills as its files are appended.
            for (int countIndex = 0; countIndex < indexDataList.Count; countIndex++)
            {
                list.Add(indexDataList[countIndex].LocalIndexData.ImageList.Count);
            }
            worker.ReportProgress(0, list);

            // ファイル数分繰り返す
            foreach (IndexData indexData in indexDataList)
            {
                // mov変換
                if (!CreateVideoFile(worker, indexData, destination, (indexData.Codec == BaseMovieData.CodecType.JPEG)))
                {
                    // A failure in any item stops the batch. Files already written for earlier
                    // items stay in the destination.
                    args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_ConvertMovFailed;
                    return;
                }

                // キャンセルが実行されているならば処理をすぐ終わる
                if (worker.CancellationPending)
                {
                    // Cancellation is only checked between items. CreateVideoFile handles
                    // cancellation inside an item itself.
                    return;
                }
            }
        }

        /// <summary>
        /// MOV変換のBackgroundWorkerの完了処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理の結果</param>
        private void ConvertMovWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (this.BackgroundWorkerPreCompleted(sender, args))
            {
                // Runs only when the worker was not cancelled. It hides both the progress control
                // and the window-disable grid that the convert button showed.
                this.Control_ProgressControl_Progress.Visibility = Visibility.Hidden;
                this.Control_Grid_WindowDisable.Visibility = Visibility.Collapsed;

                // H264デコード有効中の時、再生ボタンを表示させる。
                this.Control_UserControl_MoviePlayerControl.UpdateH264DownloadedCount();

                // Shows any MessageCode the worker left in Result.
                this.BackgroundWorkerCompleted(sender, args);
            }
        }

        /// <summary>
        /// indexDataのダウンロード済みデータから保存先にMOVファイルを作成する。
        /// </summary>
        /// <param name="worker">使用しているBackgroundWorker</param>
        /// <param name="indexData">変換対象データのメタ情報</param>
        /// <param name="destination">保存先のフォルダパス</param>
        /// <param name="isJpeg">JPEGデータならtrue</param>
        /// <returns>作成成功の場合は true,失敗の場合は false</returns>
        private bool CreateVideoFile(BackgroundWorker worker, IndexData indexData, String destination, bool isJpeg)
        {
            // Each output file is first built in a temporary file and then copied to savePrefix,
            // the final name. A new pair of temporary and final names is chosen whenever a new
            // output file starts.
            string tempSaveFilename = string.Empty;
            string savePrefix = string.Empty;
            MovConvertor movConvertor = null;

            // 保存処理
            try
            {
                // GetInRangeImageIdList decides which downloaded images belong to this item. A
                // null or empty list is a failure.
                List<BaseMovieData.ImageId> imageIdList = indexData.LocalIndexData.GetInRangeImageIdList(indexData);

                if (worker.CancellationPending)
                {
                    // Cancelling before any output exists returns true, so nothing is written and
                    // no error is shown.
                    return true;
                }

                if (imageIdList == null || imageIdList.Count <= 0)
                {
                    // imageIdが取得できない場合は、コピー失敗なので失敗フラグをたて、ループ抜ける。
                    return false;
                }

                for (int i = 0; i < imageIdList.Count; i++)
                {
                    // コピー先のファイルパスを生成する
                    BaseMovieData.ImageId imageId = imageIdList[i];
                    // The source file is looked up in the item's download folder, under the name
                    // LocalMovieData builds from the image ID and codec.
                    FileInfo sourceFileInfo = new System.IO.FileInfo(System.IO.Path.Combine(indexData.LocalIndexData.DownloadFolderPath, LocalMovieData.GetFileName(imageId, isJpeg)));

                    // コピー時のキャンセルが押されたらBreakを抜ける
                    if (worker.CancellationPending)
                    {
                        // On cancellation, an output file that is already open is closed and
                        // copied to its final name. Work done up to this point is therefore kept
                        // as a shorter MOV file.
                        if (movConvertor != null && !string.IsNullOrEmpty(tempSaveFilename) && !string.IsNullOrEmpty(savePrefix))
                        {
                            movConvertor.Close();
                            movConvertor = null;

                            System.IO.File.Copy(tempSaveFilename, savePrefix, true);
                            System.IO.File.Delete(tempSaveFilename);
                        }

                        return true;
                    }

                    // 空き容量を確認
                    if (sourceFileInfo.Length > this.GetFreeSpace((movConvertor == null) ? 0 : movConvertor.FileSize, destination))
                    {
                        // 空き容量がない場合は、ループ抜ける
                        return false;
                    }

                    // 追加できるサイズを超える場合は、現在のファイルを閉じて新しいファイルに分割する
                    if (movConvertor != null && sourceFileInfo.Length > movConvertor.GetAddMaxSize())
                    {
                        movConvertor.Close();
                        movConvertor = null;

                        System.IO.File.Copy(tempSaveFilename, savePrefix, true);
                        System.IO.File.Delete(tempSaveFilename);
                    }

                    #region Create movie file

                    // 新規ファイルの場合
                    if (movConvertor == null)
                    {
                        movConvertor = new MovConvertor();

                        // H.264 output names are shifted by DateOffset hours through
                        // AddMinutes(offset * 60). For example, 00:15 with offset 9 is named
                        // 09:15. JPEG names use the image time unchanged.
                        DateTime movFileDt = (isJpeg == false) ? imageId.Date.AddMinutes(indexData.DateOffset * 60) : imageId.Date;
                        savePrefix = System.IO.Path.Combine(destination, String.Format("{0}.mov", UtilFunction.DateTimeToString(movFileDt, (String)((App)Application.Current).FindResource("Format_Snapshot"))));
                        // 260 is the classic Windows path limit, and longer final names fail
                        // before any data is written.
                        if (savePrefix.Length >= 260)
                        {
                            return false;
                        }

                        // テンポラリファイル作成
                        try
                        {
                            // GetTempFileName creates an empty file in the temp folder and throws
                            // IOException when it cannot. The fallback uses a random name inside
                            // the destination folder instead.
                            tempSaveFilename = Path.GetTempFileName();
                        }
                        catch
                        {
                            tempSaveFilename = System.IO.Path.Combine(destination, Path.GetRandomFileName());
                        }

                        // JPEG sources are encoded as an MP4V track, and H.264 sources are written
                        // as an H.264 track.
                        if (!movConvertor.CreateVideoFile(tempSaveFilename, (isJpeg == true) ? MovConvertor.VideoType.MP4V : MovConvertor.VideoType.H264))
                        {
                            return false;
                        }
                    }

                    #endregion

                    if (isJpeg == true)
                    {
                        using (FileStream filestream = sourceFileInfo.OpenRead())
                        using (System.IO.BinaryReader br = new System.IO.BinaryReader(filestream))
                        {
                            if ((filestream == null)
                                || (br == null)) return false;

                            // Reads the whole JPEG into memory. The length is cast to int, so each
                            // source file must stay under 2 GB.
                            byte[] sourceBinary = br.ReadBytes((int)sourceFileInfo.Length);

                            BitmapImage bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.StreamSource = new MemoryStream(sourceBinary);
                            bitmapImage.EndInit();

                            // Each JPEG frame lasts until the next image's timestamp. The last
                            // image gets 1 ms. Example: images at 10:00:00.0 and 10:00:00.5 give
                            // the first frame 500 ms.
                            TimeSpan dt = new TimeSpan(0, 0, 0, 0, 1);
                            if ((i + 1) < imageIdList.Count)
                            {
                                // The JPEG frame is added with its time shifted back by DateOffset
                                // hours, the offset in minutes, the frame duration and the
                                // connection host name.
                                dt = imageIdList[i + 1].Date - imageIdList[i].Date;
                            }

                            // Movの追加
                            if (!movConvertor.AddImage(sourceBinary, null, imageId.Date.AddHours(-indexData.DateOffset), indexData.DateOffset * 60, dt.TotalMilliseconds, false, (Application.Current as App).ConnectionData.HostName))
                            {
                                return false;
                            }
                        }
                    }
                    else if (isJpeg == false)
                    {
                        using (FileStream filestream = sourceFileInfo.OpenRead())
                        using (System.IO.BinaryReader br = new System.IO.BinaryReader(filestream))
                        using (Selnevel.Common.Tools.H264DataExtractor h264Info = new Selnevel.Common.Tools.H264DataExtractor())
                        {
                            if ((filestream == null)
                                || (br == null)) return false;

                            // 解析
                            if (!h264Info.AnalyzeMoov(br.ReadBytes((int)sourceFileInfo.Length))) return false;

                            H264DataExtractorBase.Frame[] frame = null;
                            // 映像フレームの取得
                            if (!h264Info.GetVideoFrame(out frame)) return false;

                            for (int j = 0; j < frame.Length; j++)
                            {
                                H264DataExtractorBase.Frame frameData = frame[j];
                                // Frame durations come from the clip itself. Only the last frame
                                // of a clip can be stretched below.
                                double addedMicroSec = frameData.Duration;
                                // ムービーの最後の場合
                                if (j == (frame.Length - 1) && i < (imageIdList.Count - 1))
                                {
                                    // The last frame of every clip except the final one is
                                    // stretched by the gap to the next clip's start, if that gap
                                    // is at least 33 ms. Example: a 33 ms frame and a 500 ms gap
                                    // give 533 ms, so the timeline stays continuous across clips.
                                    BaseMovieData.ImageId nextImageId = imageIdList[i + 1];
                                    TimeSpan diffTime = (nextImageId.Date - h264Info.VideoEndTime);

                                    // 1フレームよりも大きい差の場合は最後のフレームに現在の差を数に足す
                                    if (diffTime.TotalMilliseconds >= 33)
                                    {
                                        addedMicroSec = addedMicroSec + diffTime.TotalMilliseconds;
                                    }
                                }

                                // Movの追加
                                if (!movConvertor.AddImage(frameData.Data, frameData.CodecInformation, imageId.Date, indexData.DateOffset * 60, addedMicroSec, frameData.IsKeyFrame, (Application.Current as App).ConnectionData.HostName))
                                {
                                    // Frames are disposed on both the failure path and the success
                                    // path, so each frame's data is released right after it is
                                    // appended.
                                    frameData.Dispose();
                                    return false;
                                }
                                frameData.Dispose();
                            }
                        }
                    }

                    // One unit per source file, matching the image counts that ConvertMovWorker
                    // reported for this item.
                    worker.ReportProgress(1);
                }

                // 最後にファイナル処理
                movConvertor.Close();
                // Close finalizes the MOV file. The field is cleared first so the finally block
                // does not close it a second time.
                movConvertor = null;

                // Copies with overwrite allowed, so an existing file with the same timestamp name
                // in the destination is replaced.
                System.IO.File.Copy(tempSaveFilename, savePrefix, true);
                System.IO.File.Delete(tempSaveFilename);
            }
            catch (Exception)
            {
                // Any exception, including IO errors while copying, becomes false, which the
                // caller reports as Error_ConvertMovFailed.
                return false;
            }
            finally
            {
                try
                {
                    // Always closes an unfinished output and removes its temporary file. On the
                    // success path both were already handled, so the Exists check makes the
                    // deletion a no-op.
                    if (movConvertor != null) movConvertor.Close();
                    if (!string.IsNullOrEmpty(tempSaveFilename) && System.IO.File.Exists(tempSaveFilename)) System.IO.File.Delete(tempSaveFilename);
                }
                catch
                {
                }
            }

            return true;
        }

        /// <summary>
        /// ムービーファイルを置くドライブ、一時ファイルを生成するドライブの2つの「空き容量」の内、小さい側を返す。
        /// ※あくまで保存先も含むので、「合計空き容量」とかではない事に注意。
        /// </summary>
        /// <param name="movFileSize">作成中のファイルサイズ</param>
        /// <param name="destination">保存先のフォルダパス</param>
        private long GetFreeSpace(long movFileSize, String destination)
        {
            // Both values start at long.MaxValue, so a drive whose free space cannot be read never
            // limits the result.
            long tempFolderfreeDisk = long.MaxValue;
            long movFolderFreeDisk = long.MaxValue;

            try
            {
                tempFolderfreeDisk = (new System.IO.DriveInfo(System.IO.Path.GetTempPath())).AvailableFreeSpace;
            }
            catch
            {
                ;// 取得に失敗した場合は、常に十分な空きがあることにする
            }

            try
            {
                // Example: 10 GB free on the temp drive, 5 GB free on the destination and a 1 GB
                // output so far give min(10, 4) = 4 GB available for the next source file.
                movFolderFreeDisk = (new System.IO.DriveInfo(destination)).AvailableFreeSpace - movFileSize;
            }
            catch
            {
                ;// 取得に失敗した場合は、常に十分な空きがあることにする
            }

            // The smaller figure is returned because the output has to fit on both drives, first
            // as the temp file and then as the copy.
            return Math.Min(tempFolderfreeDisk, movFolderFreeDisk);
        }

        /// <summary>
        /// 削除BackgroundWorkerが非同期に実行する内容を記述したイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理に渡したい引数</param>
        private void DeleteWorker(object sender, DoWorkEventArgs args)
        {
            // Expects one argument: the list of IndexData to delete from the camera's memory card.
            object[] workerArguments = args.Argument as object[];
            BackgroundWorker worker = (BackgroundWorker)sender;

            // 途中でエラーがでていないか調べるため
            bool result = false;

            // A missing argument is reported as a camera connection failure.
            if (workerArguments == null || workerArguments.Length < 1 || worker == null)
            {
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed;
                return;
            }

            List<IndexData> indexDataList = workerArguments[0] as List<IndexData>;

            try
            {
                // SessionIDを取得する
                if (!(Application.Current as App).CameraCommunicator.CheckSession())
                {
                    args.Result = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                    return;
                }

                // SDカードの状態をチェックする
                RecordedVideoUtilityMessageBox.MessageCode code = (Application.Current as App).CameraCommunicator.CheckSDCardStatus(true);
                // CheckSDCardStatus is called with true here and with false for download and
                // reload. Any status other than None becomes the worker's result, and nothing is
                // deleted.
                if (code != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    args.Result = code;
                    return;
                }

                // 削除アイテムを設定する
                List<int> list = new List<int>();
                // Each recording counts as a single progress step, whatever its file count.
                for (int i = 0; i < indexDataList.Count; i++)
                {
                    list.Add(1);
                }
                worker.ReportProgress(0, list);

                // 削除する。
                CameraCommunicator cameraCommunicator = (Application.Current as App).CameraCommunicator;
                foreach (IndexData indexData in indexDataList)
                {
                    // Cancellation is checked before each recording, so the recording in progress
                    // is always finished first.
                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    // 日時を計算
                    DateTime dtMin = (from x in indexData.SDIndexData.ImageList select x.Date).Min();
                    // The deletion range runs from the earliest to the latest image time of the
                    // recording. An empty ImageList makes Min throw, which DeleteExcept maps to
                    // Error_Other.
                    DateTime dtMax = (from x in indexData.SDIndexData.ImageList select x.Date).Max();

                    bool isSuccessful = false;
                    List<string> fileList = null;

                    // 選択した動画の記録形式がメモリカードの場合
                    if (indexData.RecordType != BaseMovieData.RecType.STRM)
                    {
                        // 記録形式毎の検索ファイル形式を判定
                        Network.WVData.ExFileParameter.ExFileType fileType = Network.WVData.ExFileParameter.ExFileType.Other;
                        // Maps the record type to the camera's file type letter. Any type not
                        // listed, other than STRM, keeps ExFileType.Other.
                        switch (indexData.RecordType)
                        {
                            case BaseMovieData.RecType.UPLD:
                                fileType = Network.WVData.ExFileParameter.ExFileType.U;
                                break;
                            case BaseMovieData.RecType.EVNT:
                                fileType = Network.WVData.ExFileParameter.ExFileType.E;
                                break;
                            case BaseMovieData.RecType.MANL:
                                fileType = Network.WVData.ExFileParameter.ExFileType.M;
                                break;
                            case BaseMovieData.RecType.TIMR:
                                fileType = Network.WVData.ExFileParameter.ExFileType.T;
                                break;
                            case BaseMovieData.RecType.ONVF:
                                fileType = Network.WVData.ExFileParameter.ExFileType.O;
                                break;
                        }
                        // Lists what the camera holds in that exact time range. A different count
                        // means the range also covers other recordings.
                        fileList = cameraCommunicator.GetExFileList(new Network.WVData.ExFileParameter() { type = fileType, fromDate = dtMin, toDate = dtMax });
                    }
                    // 通常録音データの場合
                    else
                    {
                        // 録音データの一覧を取得
                        cameraCommunicator.GetFileListExMem(out fileList, dtMin, dtMax);
                    }

                    // ユーザーキャンセルの確認
                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    // When the counts differ, files are deleted one by one by image ID. With equal
                    // counts, or a null list, this loop is skipped and isSuccessful stays false,
                    // so the range delete below is used.
                    if (fileList != null && indexData.SDIndexData.ImageList.Count != fileList.Count)
                    {
                        // 選択区間に複数回録画している場合などは期間指定では削除が出来ないので区間指定対象のファイル名で削除する
                        foreach (BaseMovieData.ImageId imageId in indexData.SDIndexData.ImageList)
                        {
                            // 録画データを削除する
                            if (!(isSuccessful = cameraCommunicator.DeleteFile(indexData.RecordType, imageId.ID)))
                            {
                                // Stops at the first failed single delete and falls back to the
                                // recovery delete and range delete below.
                                break;
                            }
                        }
                    }

                    if (!isSuccessful)
                    {
                        // カメラから主なアイテムのみ削除されていて、その詳細データが削除失敗しているなどの不整合復帰のための候補
                        cameraCommunicator.DeleteFile(indexData.RecordType, indexData.SDIndexData.ImageList.FindLast(x => x.Date == dtMax).ID);

                        // 日付の指定による範囲削除ならば成功する確率が高い
                        isSuccessful = cameraCommunicator.DeleteFile(indexData.RecordType, dtMin, dtMax);
                    }

                    // 削除に失敗してしまったならば終了する
                    if (!isSuccessful)
                    {
                        // One failed recording ends the whole batch. Recordings handled earlier
                        // are already gone from the camera.
                        break;
                    }

                    // 録画映像情報の削除
                    OverwriteCheckerManager.GetInstance().DeleteImageInfo(indexData.RecordType, indexData.SDIndexData.ImageList.Count);

                    (Application.Current as App).IndexMng.RemoveSDIndexData(indexData);
                    // ダウンロード済みの場合は本体メモリカードはデータが無いがダウンロードデータは残っている。
                    if (indexData.LocalExist == IndexData.DownloadedType.NOTDOWNLOAD)
                    {
                        // A recording with no local copy vanishes from the list at once.
                        // Downloaded ones stay, because their local files remain.
                        Dispatcher.Invoke((Action)(() =>
                            {
                                this.Control_ListView_MovieList.Items.Remove(indexData);
                            }));
                    }

                    // One progress step per deleted recording, matching the list of ones sent at
                    // the start.
                    worker.ReportProgress(1);
                }

                result = true;
            }
            catch (Exception ex)
            {
                // DeleteExcept turns the exception into a message code. result stays false, so the
                // merge and save errors below do not overwrite this code.
                args.Result = this.DeleteExcept(ex);
            }
            finally
            {
                // 保持しているデータを更新する
                RecordedVideoUtilityMessageBox.MessageCode mergeResult = RecordedVideoUtilityMessageBox.MessageCode.None;
                // The merge runs even after an error or a cancellation, so the index always
                // matches what is now on the card. Its error is used only if nothing failed
                // earlier.
                if ((mergeResult = (Application.Current as App).IndexMng.Merge(true)) != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    if (result)
                    {
                        args.Result = mergeResult;
                        result = false;
                    }
                }

                // 表示を更新する
                List<IndexData> newList = new List<IndexData>((Application.Current as App).IndexMng.DataList);
                // Any active filter condition replaces the full list with IndexMng's filtered
                // list. GetFilteredDataList fills the null reference passed in.
                if (this.filterSetting.StartDate != null ||
                    this.filterSetting.EndDate != null ||
                    this.filterSetting.Codec.Count > 0 ||
                    this.filterSetting.RecordType.Count > 0 ||
                    this.filterSetting.ExistInCamera != null ||
                    this.filterSetting.Download.Count > 0)
                {
                    newList = null;
                    (Application.Current as App).IndexMng.GetFilteredDataList(this.filterSetting, ref newList);
                }

                // ダウンロード可否のソートを行う
                newList.Sort(new MovieListSorter(this.sortType, this.sortDirection));

                // Redraws the list from the worker thread. RenewalListView marshals the update to
                // the UI thread and keeps the current selection where possible.
                this.RenewalListView(newList);

                // 保持しているデータを保存する
                if ((mergeResult = (Application.Current as App).IndexMng.SaveIndex((Application.Current as App).HostDownloadFolderPath)) != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    // A save error is reported only when everything before it succeeded. result is
                    // not cleared here because nothing follows.
                    if (result)
                    {
                        args.Result = mergeResult;
                    }
                }
            }
        }

        /// <summary>
        /// 削除BackgroundWorkerの完了処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理の結果</param>
        private void DeleteWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Cleared before PreCompleted so that its OperateButtonEnable call already sees the
            // delete as finished.
            this.isDeleting = false;

            if (this.BackgroundWorkerPreCompleted(sender, args))
            {
                // Hides both overlays that the delete button showed, but only for a run that was
                // not cancelled.
                this.Control_ProgressControl_DownloadAndDeleteProgress.Visibility = Visibility.Hidden;
                this.Control_Grid_WindowDisable.Visibility = Visibility.Collapsed;

                // H264デコード有効中の時、再生ボタンを表示させる。
                this.Control_UserControl_MoviePlayerControl.UpdateH264DownloadedCount();

                this.BackgroundWorkerCompleted(sender, args);
            }
        }

        /// <summary>
        /// delete例外用関数
        /// </summary>
        /// <param name="exp">例外のデータベース</param>
        /// <returns>例外対応したメッセージコードを返す</returns>
        private RecordedVideoUtilityMessageBox.MessageCode DeleteExcept(Exception exp)
        {
            // Maps delete exceptions to message codes. Non-web exceptions become Error_Other, and
            // web errors without an HTTP response or timeout stay Error_Connection.
            RecordedVideoUtilityMessageBox.MessageCode messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_Connection;
            if (exp is WebException)
            {
                // 401 and 407 mean the credentials changed, 404 means the data is missing, an OK
                // response checks for a camera status code, and every other status means the
                // camera request failed.
                if (((WebException)exp).Response is HttpWebResponse)
                {
                    switch (((HttpWebResponse)((WebException)exp).Response).StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_PasswordChanged;
                            break;
                        case HttpStatusCode.NotFound:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundSDData;
                            break;
                        case HttpStatusCode.OK:
                            // An OK response can still carry a camera error in its message. The
                            // three characters after the 17-character status prefix are compared,
                            // and 501 or 508 ask for a restart.
                            if (((WebException)exp).Message.StartsWith("Livescope-Status:"))
                            {
                                switch (((WebException)exp).Message.Substring(17, 3))
                                {
                                    case "501":
                                    case "508":
                                        messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                                        break;
                                }
                            }
                            break;
                        default:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed;
                            break;
                    }
                }

                // A timeout overrides any status mapping above, so a timed-out request always asks
                // for a restart.
                if (((WebException)exp).Status == WebExceptionStatus.Timeout)
                {
                    messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                }
                
                // An exact ExMem error message overrides everything above. It is reported as data
                // that cannot be deleted.
                if (exp.Message == "Exmem : Error Other")
                {
                    messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_CanNotDeleteSDData;
                }
            }
            else
            {
                messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_Other;
            }
            return messageCode;
        }

        /// <summary>
        /// ダウンロードBackgroundWorkerが非同期に実行する内容を記述したイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理に渡したい引数</param>
        private void DownloadWorker(object sender, DoWorkEventArgs args)
        {
            // 一度に取得するファイル数
            const int GET_DEFAULT_ZIP_COUNT = 100;

            // Expects one argument: the selected IndexData list. The helper worker that saves
            // files in socket mode is declared outside the try so the finally block can cancel it.
            object[] workerArguments = args.Argument as object[];
            BackgroundWorker worker = (BackgroundWorker)sender;

            // 途中でエラーがでていないか調べるため
            bool result = false;

            if (workerArguments == null || workerArguments.Length < 1 || worker == null)
            {
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed;
                return;
            }

            List<IndexData> indexDataList = workerArguments[0] as List<IndexData>;
            // Downloads go below the host folder, into the same per-recording folders that
            // GetFilePathList and LoadLocal read.
            string rootDownloadFolder = (Application.Current as App).HostDownloadFolderPath;

            BackgroundWorker backgroundWorkerRecordedFileSave = null;

            try
            {
                // SessionIDを取得する
                if (!(Application.Current as App).CameraCommunicator.CheckSession())
                {
                    args.Result = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                    return;
                }

                // SDカードの状態をチェックする
                RecordedVideoUtilityMessageBox.MessageCode code = (Application.Current as App).CameraCommunicator.CheckSDCardStatus(false);
                if (code != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    args.Result = code;
                    return;
                }

                // 現在の端末内のダウンロード済みデータの情報をマージする。
                foreach (IndexData item in indexDataList)
                {
                    // Rescans each selected recording's local folder and registers the result
                    // before Merge(false). GetDownloadableImageIdList then works from files that
                    // are actually on disk, not from stale index data.
                    LocalMovieData data = new LocalMovieData();
                    data.Codec = item.Codec;
                    data.RecordType = item.RecordType;
                    data.DateOffset = item.DateOffset;
                    data.DownloadFolderPath = Path.Combine(rootDownloadFolder, UtilFunction.GetMoiveFolderName(item));
                    data.LoadImageList(worker);
                    (Application.Current as App).IndexMng.SetLocalIndexData(data);
                }
                (Application.Current as App).IndexMng.Merge(false);

                // ダウンロード数を取得する
                List<int> list = new List<int>();
                foreach (IndexData indexData in indexDataList)
                {
                    // Computes the images still missing locally. Their counts go to the progress
                    // control, one entry per recording.
                    indexData.GetDownloadableImageIdList();
                    list.Add(indexData.DownloadableImageIdList.Count);
                }
                worker.ReportProgress(0, list);

                // ダウンロードする。
                foreach (IndexData indexData in indexDataList)
                {
                    // Cancellation is checked before each recording. Files already saved stay on
                    // disk and are picked up by the rescan below.
                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    string savePath = Path.Combine(rootDownloadFolder, UtilFunction.GetMoiveFolderName(indexData));
                    // The target folder is created even when nothing remains to download, so the
                    // local rescan further down always finds the folder.
                    if (!Directory.Exists(savePath))
                    {
                        Directory.CreateDirectory(savePath);
                    }

                    List<BaseMovieData.ImageId> downloadableList = indexData.DownloadableImageIdList;
                    if (downloadableList.Count > 0)
                    {
                        // Sorts by time, then by ID. Socket batches take date ranges from
                        // consecutive entries, and the save worker pairs the n-th received buffer
                        // with the n-th entry.
                        downloadableList.Sort(delegate(BaseMovieData.ImageId x, BaseMovieData.ImageId y)
                        {
                            if (x.Date != y.Date)
                            {
                                return ((x.Date < y.Date) ? -1 : 1);
                            }
                            else
                            {
                                return String.Compare(x.ID, y.ID);
                            }
                        });

                        // Memory card recording types can use batched socket transfer. STRM
                        // recordings, and any case where the counts below differ, use per-file
                        // HTTP.
                        bool isDownloadWithSocket = false;
                        // 選択した動画の記録形式がメモリカードの場合
                        if (indexData.RecordType != BaseMovieData.RecType.STRM)
                        {
                            // 記録形式毎の検索ファイル形式を判定
                            Network.WVData.ExFileParameter.ExFileType fileType = Network.WVData.ExFileParameter.ExFileType.Other;
                            switch (indexData.RecordType)
                            {
                                case BaseMovieData.RecType.UPLD:
                                    fileType = Network.WVData.ExFileParameter.ExFileType.U;
                                    break;
                                case BaseMovieData.RecType.EVNT:
                                    fileType = Network.WVData.ExFileParameter.ExFileType.E;
                                    break;
                                case BaseMovieData.RecType.MANL:
                                    fileType = Network.WVData.ExFileParameter.ExFileType.M;
                                    break;
                                case BaseMovieData.RecType.TIMR:
                                    fileType = Network.WVData.ExFileParameter.ExFileType.T;
                                    break;
                                case BaseMovieData.RecType.ONVF:
                                    fileType = Network.WVData.ExFileParameter.ExFileType.O;
                                    break;
                            }
                            // Asks the camera for every file in the range. Socket mode is used
                            // only when that count equals the number of images still to download,
                            // meaning the range holds exactly those files.
                            List<string> fileList = (Application.Current as App).CameraCommunicator.GetExFileList(new Network.WVData.ExFileParameter() { type = fileType, fromDate = downloadableList[0].Date, toDate = downloadableList[downloadableList.Count - 1].Date });

                            // ユーザーキャンセルの確認
                            if (worker.CancellationPending)
                            {
                                break;
                            }

                            // カメラ側に保存されているダウンロードデータと同じデータ数ならば、ソケット通信でダウンロードする
                            if (downloadableList.Count == fileList.Count)
                            {
                                // クリア
                                lock (this.lockRecordedFileDataQueue)
                                {
                                    // Buffers and a stored error from an earlier recording would
                                    // corrupt this run, so both are reset under the lock before
                                    // the save worker starts.
                                    this.recordedFileDataQueue.Clear();
                                }
                                this.recordedFileSaveWorkerError = RecordedVideoUtilityMessageBox.MessageCode.None;

                                // ダウンロードデータから日付の先頭と末尾を取る
                                DateTime getRecordFileFromDate = DateTime.MinValue;    // ファイル取得開始日時
                                DateTime getRecordFileToDate = DateTime.MaxValue;      // ファイル取得終了日時
                                // The number of files requested in the current batch. It can
                                // differ from how many actually arrive.
                                int getRecordFileOnceCount = 0;  // 今回の取得数

                                // ファイル保存用のワーカーを起動する。
                                backgroundWorkerRecordedFileSave = new BackgroundWorker();
                                backgroundWorkerRecordedFileSave.WorkerSupportsCancellation = true;
                                backgroundWorkerRecordedFileSave.DoWork += RecordedFileSaveWorker;
                                backgroundWorkerRecordedFileSave.RunWorkerCompleted += RecordedFileSaveWorkerCompleted;
                                // The save worker starts before the first request so it can write
                                // files while later batches are still arriving. It stops once it
                                // has saved downloadableList.Count buffers or when it is
                                // cancelled.
                                backgroundWorkerRecordedFileSave.RunWorkerAsync(new object[] { indexData, downloadableList, savePath });

                                // ファイル数分繰り返す（100ファイルずつ、受信、書き出しをする）、キャンセルフラグが立っていたら終了
                                for (int i = 0; i < downloadableList.Count; i = i + GET_DEFAULT_ZIP_COUNT)
                                {
                                    #region 保存するためのデータを準備

                                    // ループ用の時間取得
                                    getRecordFileFromDate = downloadableList[i].Date;

                                    // 今回保存する数は100ファイル単位なので、最後だけ値が違う
                                    if (i + (GET_DEFAULT_ZIP_COUNT - 1) < downloadableList.Count)
                                    {
                                        // Full batches hold 100 files. Example with 250 files: i =
                                        // 0 covers entries 0 to 99, and i = 100 covers entries 100
                                        // to 199.
                                        getRecordFileOnceCount = GET_DEFAULT_ZIP_COUNT;
                                        getRecordFileToDate = downloadableList[i + (GET_DEFAULT_ZIP_COUNT - 1)].Date;
                                    }
                                    else
                                    {
                                        // At i = 200, 200 + 99 is past the end, so the last batch
                                        // holds the remaining 50 files, up to the final entry.
                                        getRecordFileOnceCount = downloadableList.Count - i;
                                        getRecordFileToDate = downloadableList[downloadableList.Count - 1].Date;
                                    }

                                    // 録音データを格納するための変数の初期化
                                    List<byte[]> recordFileDataList = new List<byte[]>();

                                    int getRecordedFileCount = 0;

                                    // Fetches one batch over the socket. Each received file is
                                    // handed to GetRecordedFileData, which queues it, and
                                    // getRecordedFileCount returns how many arrived.
                                    CameraCommunicator.GetRecordFileDataResult getRecordedResult = (Application.Current as App).CameraCommunicator.GetRecordFileData(indexData.RecordType, indexData.Codec, getRecordFileFromDate, getRecordFileToDate, downloadableList[i].ID, ref recordFileDataList, new Network.WVData.ExFileData.GetRecordedFileDataDelegate(this.GetRecordedFileData), ref getRecordedFileCount, worker);
                                    // 録画映像のソケット取得結果のエラーチェック
                                    switch (getRecordedResult)
                                    {
                                        // A file-type change means the card content was
                                        // overwritten with a different format, and the worker ends
                                        // with that warning.
                                        case CameraCommunicator.GetRecordFileDataResult.FileTypeChange:
                                            args.Result = RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage2;
                                            return;
                                        case CameraCommunicator.GetRecordFileDataResult.ConnectingFailed:
                                            args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed;
                                            return;
                                    }

                                    // キャンセルが押されたらBreakを抜ける
                                    if (worker.CancellationPending)
                                    {
                                        break;
                                    }

                                    // 実際に取得できた数に合わせてカウントを調整する
                                    i = i + getRecordedFileCount - getRecordFileOnceCount;

                                    #endregion

                                    // The index adjustment just above restarts the next batch at
                                    // the first file that did not arrive. For example, 80 of 100
                                    // gives i = 0 + 80 - 100 = -20, and the loop step adds 100, so
                                    // the next batch starts at 80. A save worker that stopped
                                    // while data is still queued has failed, and its error becomes
                                    // the result.
                                    if (backgroundWorkerRecordedFileSave.IsBusy == false && this.recordedFileDataQueue.Count > 0)
                                    {
                                        args.Result = this.recordedFileSaveWorkerError;
                                        return;
                                    }

                                    // 取得データをファイルに書き込む処理が重いので、キューが減るまで待機する
                                    while (recordedFileDataQueue.Count > GET_DEFAULT_ZIP_COUNT)
                                    {
                                        // Back pressure: while more than 100 buffers are waiting,
                                        // the download waits in 100 ms steps so memory stays
                                        // bounded. It gives up with the save worker's error if
                                        // that worker has stopped.
                                        if (!backgroundWorkerRecordedFileSave.IsBusy)
                                        {
                                            args.Result = this.recordedFileSaveWorkerError;
                                            return;
                                        }
                                        // 100ミリ秒ごとに比較する
                                        Thread.Sleep(100);
                                    }
                                }

                                // 残っているファイルを消化するまで待つ
                                if (!worker.CancellationPending)
                                {
                                    // After the last batch, waits until the save worker has
                                    // written every queued buffer. On cancellation this wait is
                                    // skipped.
                                    while (this.recordedFileDataQueue.Count > 0)
                                    {
                                        if (!backgroundWorkerRecordedFileSave.IsBusy)
                                        {
                                            args.Result = this.recordedFileSaveWorkerError;
                                            return;
                                        }
                                        // 100ミリ秒ごとに比較する
                                        Thread.Sleep(100);
                                    }
                                }

                                // The save worker normally ends by itself once every file is
                                // saved. The cancel also covers a worker still waiting on an empty
                                // queue.
                                backgroundWorkerRecordedFileSave.CancelAsync();

                                // Marks the recording as handled, so the HTTP fallback below does
                                // not fetch the same files again.
                                isDownloadWithSocket = true;
                            }
                        }

                        // Sockedダウンロードを行わない場合はHttpにてダウンロードを行う
                        if (isDownloadWithSocket == false)
                        {
                            // ファイル数分繰り返す
                            for (int i = 0; i < downloadableList.Count; i++)
                            {
                                if (worker.CancellationPending)
                                {
                                    break;
                                }

                                // 写真数分繰り返し
                                RecordedVideoUtilityMessageBox.MessageCode saveResult = this.SaveRecordData(indexData, downloadableList[i], null, savePath);
                                if (saveResult != RecordedVideoUtilityMessageBox.MessageCode.None)
                                {
                                    // The first failed file ends the whole download with that
                                    // code.
                                    args.Result = saveResult;
                                    return;
                                }
                            }
                        }
                    }

                    bool isNew = false;
                    // A recording downloaded for the first time gets a new local record with the
                    // same codec, type and offset. It is registered with IndexMng only after its
                    // image list has been loaded.
                    if (indexData.LocalIndexData == null)
                    {
                        indexData.LocalIndexData = new LocalMovieData();
                        indexData.LocalIndexData.Codec = indexData.Codec;
                        indexData.LocalIndexData.RecordType = indexData.RecordType;
                        indexData.LocalIndexData.DateOffset = indexData.DateOffset;
                        isNew = true;
                    }

                    indexData.LocalIndexData.DownloadFolderPath = savePath;
                    // The local image list is rebuilt from the folder contents, so it always
                    // reflects what is actually on disk after this run.
                    indexData.LocalIndexData.ImageList.Clear();

                    indexData.LocalIndexData.LoadImageList(worker);

                    if (isNew)
                    {
                        (Application.Current as App).IndexMng.SetLocalIndexData(indexData.LocalIndexData);
                    }
                }

                // Reached only when every recording finished without an early return.
                result = true;
            }
            catch (Exception ex)
            {
                // DownloadExcept maps the exception. result stays false, so merge and save errors
                // do not replace that code.
                args.Result = this.DownloadExcept(ex);
            }
            finally
            {
                if (backgroundWorkerRecordedFileSave != null)
                {
                    // Stops the socket save worker on every exit path, including errors and early
                    // returns.
                    backgroundWorkerRecordedFileSave.CancelAsync();
                }

                // 保有しているデータを更新する
                RecordedVideoUtilityMessageBox.MessageCode mergeResult = RecordedVideoUtilityMessageBox.MessageCode.None;
                // As in DeleteWorker, the merge always runs and its error is used only when
                // nothing failed earlier.
                if ((mergeResult = (Application.Current as App).IndexMng.Merge(true)) != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    if (result)
                    {
                        args.Result = mergeResult;
                        result = false;
                    }
                }

                // 表示を更新する
                List<IndexData> newList = new List<IndexData>((Application.Current as App).IndexMng.DataList);
                if (this.filterSetting.StartDate != null ||
                    this.filterSetting.EndDate != null ||
                    this.filterSetting.Codec.Count > 0 ||
                    this.filterSetting.RecordType.Count > 0 ||
                    this.filterSetting.ExistInCamera != null ||
                    this.filterSetting.Download.Count > 0)
                {
                    newList = null;
                    (Application.Current as App).IndexMng.GetFilteredDataList(this.filterSetting, ref newList);
                }

                // ダウンロード可否のソートを行う
                newList.Sort(new MovieListSorter(this.sortType, this.sortDirection));

                // The player no longer tracks any recording as downloading once the list is
                // redrawn.
                this.Control_UserControl_MoviePlayerControl.DownloadingIndexDataList.Clear();
                this.RenewalListView(newList);

                if ((mergeResult = (Application.Current as App).IndexMng.SaveIndex((Application.Current as App).HostDownloadFolderPath)) != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    // A save error is reported only if the download itself succeeded.
                    if (result)
                    {
                        args.Result = mergeResult;
                    }
                }
            }
        }

        /// <summary>
        /// ダウンロードBackgroundWorkerの完了処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理の結果</param>
        private void DownloadWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Cleared before PreCompleted recomputes the buttons. This handler never touches the
            // window-disable grid, because the download button does not show it, and the window
            // stays usable during downloads.
            this.isDowonloading = false;

            if (this.BackgroundWorkerPreCompleted(sender, args))
            {
                // Only the download progress control is hidden.
                this.Control_ProgressControl_DownloadAndDeleteProgress.Visibility = Visibility.Hidden;

                // H264デコード有効中の時、再生ボタンを表示させる。
                this.Control_UserControl_MoviePlayerControl.UpdateH264DownloadedCount();

                this.BackgroundWorkerCompleted(sender, args);
            }
        }

        /// <summary>
        /// 録画映像保存BackgroundWorkerが非同期に実行する内容を記述したイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理に渡したい引数</param>
        private void RecordedFileSaveWorker(object sender, DoWorkEventArgs args)
        {
            // Expects three arguments: the recording, its sorted image list and the target folder.
            // Bad input simply returns, and DownloadWorker then sees a stopped worker.
            object[] workerArguments = args.Argument as object[];
            BackgroundWorker worker = (BackgroundWorker)sender;

            if (workerArguments == null || workerArguments.Length < 3 || worker == null)
            {
                return;
            }

            IndexData indexData = workerArguments[0] as IndexData;
            List<BaseMovieData.ImageId> downloadableList = workerArguments[1] as List<BaseMovieData.ImageId>;
            string savePath = workerArguments[2] as string;

            if (indexData == null || downloadableList == null || string.IsNullOrEmpty(savePath))
            {
                return;
            }

            // キューから取り出したデータを順に保存する
            for (int i = 0; i < downloadableList.Count;)
            {
                if (worker.CancellationPending)
                {
                    return;
                }

                // キューが空ならば待機して次のループに飛ぶ
                if (this.recordedFileDataQueue.Count == 0)
                {
                    // Polls an empty queue every 100 ms.
                    Thread.Sleep(100);
                    continue;
                }

                byte[] recordFileData = null;
                // FIFOですぐに帰ってきます。
                lock (this.lockRecordedFileDataQueue)
                {
                    // Dequeues under the same lock used by GetRecordedFileData, so producer and
                    // consumer never change the queue at the same time.
                    recordFileData = this.recordedFileDataQueue.Dequeue();
                }

                RecordedVideoUtilityMessageBox.MessageCode saveResult = this.SaveRecordData(indexData, downloadableList[i], recordFileData, savePath);
                // The first save error ends the worker with that code.
                // RecordedFileSaveWorkerCompleted stores it for DownloadWorker to read.
                if (saveResult != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    args.Result = saveResult;
                    return;
                }

                ++i;
            }
        }

        /// <summary>
        /// 録画映像保存BackgroundWorkerの完了処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理の結果</param>
        private void RecordedFileSaveWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (args.Result is RecordedVideoUtilityMessageBox.MessageCode)
            {
                // Publishes the save worker's error in the shared field. DownloadWorker reads the
                // field after it sees IsBusy become false.
                this.recordedFileSaveWorkerError = (RecordedVideoUtilityMessageBox.MessageCode)args.Result;
            }
        }

        /// <summary>
        /// ソケットから取得した録画映像データのデリゲート
        /// </summary>
        /// <param name="recordedFileData">録画映像データ</param>
        private void GetRecordedFileData(byte[] recordedFileData)
        {
            // FIFOですぐに戻りますので、backgroundを使わない
            lock (this.lockRecordedFileDataQueue)
            {
                // Called once per file received over the socket. Enqueueing is the only work done
                // here, so the receive loop is not held up by disk writes.
                this.recordedFileDataQueue.Enqueue(recordedFileData);
            }
        }

        /// <summary>
        /// 録画映像データを保存先フォルダに保存する。
        /// </summary>
        /// <param name="indexData">保存対象データのメタ情報</param>
        /// <param name="imageId">保存対象の映像ID</param>
        /// <param name="recordFileData">取得済みの録画映像データ（nullの場合はカメラから取得する）</param>
        /// <param name="targetFolderPath">保存先のフォルダパス</param>
        /// <returns>結果のメッセージコード</returns>
        private RecordedVideoUtilityMessageBox.MessageCode SaveRecordData(IndexData indexData, BaseMovieData.ImageId imageId, byte[] recordFileData, string targetFolderPath)
        {
            try
            {
                // A missing recording or image is reported as a camera connection failure.
                if (indexData == null || imageId == null)
                {
                    return RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed;
                }

                // コピー先のファイルパスを生成する
                // 記録映像データを録画日時指定で取得する
                if (recordFileData == null)
                {
                    // With no buffer given, the file is fetched over HTTP. Result codes other than
                    // the two handled here fall through with whatever data came back.
                    switch ((Application.Current as App).CameraCommunicator.GetRecordFileData(indexData.RecordType, indexData.Codec, imageId.ID, ref recordFileData))
                    {
                        case CameraCommunicator.GetRecordFileDataResult.FileTypeChange:
                            return RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage2;
                        case CameraCommunicator.GetRecordFileDataResult.ConnectingFailed:
                            return RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed;
                    }
                }

                // ファイル名作成に必要な処理
                bool result = true;
                string recordTimeStamp = string.Empty;

                // JPEGの場合は、ヘッダ情報から日付を取得
                if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                {
                    DateTime jpegDateTime = DateTime.MinValue;
                    // Receives the timezone value from the JPEG header. It is added to the header
                    // time in minutes before the comparison below.
                    Int16 timezone = 0;
                    // jpegヘッダから日付情報を取得
                    if (result = JpegInformation.GetImageTime(recordFileData, ref jpegDateTime, ref timezone))
                    {
                        // 録画開始日時との差が有効範囲を超える場合は上書きされた映像とみなす
                        TimeSpan spanTime = jpegDateTime.AddMinutes(timezone) - (indexData.RecStartDate.AddHours(indexData.DateOffset));
                        // Compares the header time plus timezone minutes with the recording start
                        // plus DateOffset hours. A file more than VIDEO_VALID_TIME_RANGE minutes
                        // later is treated as overwritten by newer data.
                        if (spanTime.TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
                        {
                            return RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage2;
                        }

                        // The file name starts with the time taken from the JPEG header, formatted
                        // with the snapshot format resource.
                        recordTimeStamp = UtilFunction.DateTimeToString(jpegDateTime, (String)((App)Application.Current).FindResource("Format_Snapshot"));
                    }
                }
                // H264の場合はMOOVから日付を取得
                else
                {
                    Selnevel.Common.Tools.H264DataExtractor h264Info = new Selnevel.Common.Tools.H264DataExtractor();
                    // MOOVから日付情報を取得
                    if (result = h264Info.AnalyzeMoov(recordFileData))
                    {
                        // For H.264 the clip's end time is compared with the recording start, with
                        // no offset applied.
                        TimeSpan slapTime = h264Info.VideoEndTime - indexData.RecStartDate;
                        if (slapTime.TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
                        {
                            return RecordedVideoUtilityMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage2;
                        }

                        // H.264 file names start with the clip's start time, formatted with the
                        // same snapshot format.
                        recordTimeStamp = UtilFunction.DateTimeToString(h264Info.VideoStartTime, (String)((App)Application.Current).FindResource("Format_Snapshot"));
                    }
                }

                // ファイルが取得できない場合は強制終了
                if (result == false)
                {
                    // Data that cannot be parsed as JPEG or H.264 fails the save.
                    return RecordedVideoUtilityMessageBox.MessageCode.Error_SaveFileFailed;
                }

                // Name layout: stamp, "-", the image time as HHmmss, "-", the image ID, then .jpg
                // or .mov. For example, an image at 12:34:56 with ID M0123456789 ends in
                // "-123456-M0123456789.jpg".
                string saveFilename = recordTimeStamp + "-"
                    + UtilFunction.DateTimeToString(imageId.Date, "HHmmss") + "-"
                    + imageId.ID
                    + ((indexData.Codec == BaseMovieData.CodecType.JPEG) ? ".jpg" : ".mov");
                string saveFilePath = Path.Combine(targetFolderPath, saveFilename);

                // The target folder has to exist already. DownloadWorker creates it before any
                // call.
                if (!Directory.Exists(targetFolderPath))
                {
                    return RecordedVideoUtilityMessageBox.MessageCode.Error_SaveFileFailed;
                }

                // ファイルが存在していたら処理を抜ける
                if (File.Exists(saveFilePath))
                {
                    return RecordedVideoUtilityMessageBox.MessageCode.None;
                }
                else
                {
                    try
                    {
                        using (FileStream filestream = new FileStream(saveFilePath, File.Exists(saveFilePath) ? FileMode.Append : FileMode.Create, FileAccess.Write))
                        using (BinaryWriter bw = new BinaryWriter(filestream))
                        {
                            // クリップファイルをコピー
                            bw.Write(recordFileData);
                        }
                    }
                    catch
                    {
                        // A failed write removes the partial file, and the exception is rethrown
                        // to the outer catch, which returns Error_SaveFileFailed.
                        File.Delete(saveFilePath);
                        throw;
                    }
                }
            }
            catch
            {
                return RecordedVideoUtilityMessageBox.MessageCode.Error_SaveFileFailed;
            }
            finally
            {
                // Every call, successful or not, advances the download progress by one unit while
                // the download worker is running. This covers both the HTTP path and the socket
                // save worker.
                if (this.bgWorker_DownloadAndDelete != null && this.bgWorker_DownloadAndDelete.IsBusy)
                {
                    // 1件分の進捗を上げる
                    this.bgWorker_DownloadAndDelete.ReportProgress(1);
                }
            }

            // 完了
            return RecordedVideoUtilityMessageBox.MessageCode.None;
        }

        /// <summary>
        /// download例外用関数
        /// </summary>
        /// <param name="exp">例外のデータベース</param>
        /// <returns>例外対応したメッセージコードを返す</returns>
        private RecordedVideoUtilityMessageBox.MessageCode DownloadExcept(Exception exp)
        {
            // Maps download exceptions. Compared with DeleteExcept, a web error defaults to
            // Error_ConnectingCameraFailed, and file system errors become Error_SaveFileFailed.
            RecordedVideoUtilityMessageBox.MessageCode messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_Connection;
            if (exp is WebException)
            {
                messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed;
                if (((WebException)exp).Response is HttpWebResponse)
                {
                    switch (((HttpWebResponse)((WebException)exp).Response).StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_PasswordChanged;
                            break;
                        case HttpStatusCode.NotFound:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundSDData;
                            break;
                        case HttpStatusCode.OK:
                            // Same camera status check after an OK response as in DeleteExcept.
                            if (((WebException)exp).Message.StartsWith("Livescope-Status:"))
                            {
                                switch (((WebException)exp).Message.Substring(17, 3))
                                {
                                    case "501":
                                    case "508":
                                        messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                                        break;
                                }
                            }
                            break;
                        default:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed;
                            break;
                    }
                }

                // A timeout overrides the HTTP status mapping.
                if (((WebException)exp).Status == WebExceptionStatus.Timeout)
                {
                    messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                }
                
                // Exact ExMem error messages override the mappings above. A missing file means
                // data gone from the card, and any other ExMem error is a camera failure.
                if (exp.Message == "Exmem : File Not Found")
                {
                    messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundSDData;
                }
                else if (exp.Message == "Exmem : Error Other")
                {
                    messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectingCameraFailed;
                }
            }
            else if (exp is UnauthorizedAccessException || exp is IOException)
            {
                // Errors writing to the download folder are reported as save failures.
                messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_SaveFileFailed;
            }
            else
            {
                messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_Other;
            }
            return messageCode;
        }

        /// <summary>
        /// filterBackgroundWorkerが非同期に行う内容を記述したイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理に渡したい引数</param>
        private void FilteringWorker(object sender, DoWorkEventArgs args)
        {
            // Takes no arguments. It filters and sorts IndexMng's data using the current
            // filterSetting and sort fields, then refills the list on the UI thread.
            BackgroundWorker worker = (BackgroundWorker)sender;

            if (worker == null)
            {
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed;
                return;
            }

            // Disables the list before the filter runs, so the user cannot change the selection
            // while the data changes.
            this.Dispatcher.Invoke((Action)(() =>
            {
                // 無効化する
                this.Control_ListView_MovieList.IsEnabled = false;
            }));

            // 条件に合ったデータを取得する
            List<IndexData> indexDataList = new List<IndexData>();
            (Application.Current as App).IndexMng.GetFilteredDataList(this.filterSetting, ref indexDataList);

            // 一覧を作成する
            indexDataList.Sort(new MovieListSorter(this.sortType, this.sortDirection));

            // Clears and refills the list inside one dispatcher call, then scrolls back to the
            // top. The enable and disable of the list also refresh the count label.
            this.Dispatcher.Invoke((Action)(() =>
            {
                // 表示を無効化する
                this.Control_ListView_MovieList.IsEnabled = false;
                this.Control_ListView_MovieList.Items.Clear();

                // データを入れ込む
                foreach (IndexData item in indexDataList)
                {
                    this.Control_ListView_MovieList.Items.Add(item);
                }

                if (this.Control_ListView_MovieList.Items.Count > 0)
                {
                    this.Control_ListView_MovieList.ScrollIntoView(this.Control_ListView_MovieList.Items[0]);
                }
                // 有効化する
                this.Control_ListView_MovieList.IsEnabled = true;
            }));
        }

        /// <summary>
        /// filterBackgroundWorkerの完了処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理の結果</param>
        private void FilteringWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (this.BackgroundWorkerPreCompleted(sender, args))
            {
                // 正常に処理が行われたなら有効状態にする
                if (!(args.Result is RecordedVideoUtilityMessageBox.MessageCode))
                {
                    // Control_UserControl_Filter_Apply disabled the root panel. It is re-enabled
                    // only when the worker produced no MessageCode.
                    this.Control_StackPanel_Root.IsEnabled = true;
                }

                this.BackgroundWorkerCompleted(sender, args);
            }
        }

        /// <summary>
        /// 本体メモリカードからデータを移動するBackgroundWorkerが非同期に実行する内容を記述したイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理に渡したい引数</param>
        private void MoveLocalImageWorker(object sender, DoWorkEventArgs args)
        {
            // Expects two arguments: the recordings and the chosen target folder. Empty or missing
            // input fails with Error_Other before anything moves.
            object[] workerArguments = args.Argument as object[];
            BackgroundWorker worker = (BackgroundWorker)sender;

            if (workerArguments == null || workerArguments.Length < 2 || worker == null)
            {
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_Other;
                return;
            }

            List<IndexData> indexDataList = workerArguments[0] as List<IndexData>;
            string copyPath = workerArguments[1] as string;
            bool result = false;

            if (indexDataList == null || indexDataList.Count <= 0 || string.IsNullOrEmpty(copyPath))
            {
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_Other;
                return;
            }

            // 移動アイテムを設定する
            try
            {
                List<int> list = new List<int>();
                for (int i = 0; i < indexDataList.Count; i++)
                {
                    if (worker.CancellationPending)
                    {
                        return;
                    }

                    List<String> filePathList = GetFilePathList(indexDataList[i]);
                    // Each file counts twice, once for the copy and once for the delete. For
                    // example, 30 files give 60 units.
                    list.Add(filePathList.Count * 2);
                }
                worker.ReportProgress(0, list);

                DirectoryInfo directoryInfo = new DirectoryInfo((Application.Current as App).HostDownloadFolderPath);
                // The host folder's own name is appended, so files land in target\<host
                // folder>\<recording folder>, the same layout as the source.
                copyPath = Path.Combine(copyPath, directoryInfo.Name);

                // ファイル数分繰り返す
                for (int i = 0; i < indexDataList.Count; i++)
                {
                    if (worker.CancellationPending)
                    {
                        return;
                    }

                    // ファイル移動に使用する情報取得
                    IndexData indexData = indexDataList[i];
                    // Fewer files on disk than the index lists means the download is incomplete.
                    // If no files exist at all, the stale local index entry is removed first. Both
                    // cases end with Warning_NotFoundDownloadData.
                    List<string> sourcePathList = GetFilePathList(indexData);
                    // 記録映像/録音の元フォルダ総数がindexファイルの数と違う場合の処理
                    if (sourcePathList.Count < indexData.LocalIndexData.ImageList.Count)
                    {
                        // 記録映像/録音の元フォルダが無い場合
                        if (sourcePathList.Count <= 0)
                        {
                            (Application.Current as App).IndexMng.RemoveLocalIndexData(indexData);
                        }
                        args.Result = RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData;
                        return;
                    }

                    string destinationPath = Path.Combine(copyPath, UtilFunction.GetMoiveFolderName(indexData));
                    if (!Directory.Exists(destinationPath))
                    {
                        // The recording's folder is created under the target if it does not exist
                        // yet.
                        Directory.CreateDirectory(destinationPath);
                    }

                    // 移動元と移動先が同じ場所かどうか
                    bool? alreadyExists = null;

                    // ファイルのコピー完了後、移動を行う
                    for (int indexFile = 0; indexFile < sourcePathList.Count; indexFile++)
                    {
                        // Checked once, using the first file. All files of a recording share one
                        // folder, so the answer applies to the rest.
                        if (!alreadyExists.HasValue)
                        {
                            string destination;

                            // 指定した保存先が移動元と同じか確認
                            destination = Path.Combine(destinationPath, Path.GetFileName(sourcePathList[indexFile]));

                            alreadyExists = false;
                            // Paths are normalized through GetPathForCompare and compared without
                            // case. A mapped drive letter and the UNC path of the same share
                            // therefore count as the same place.
                            if (GetPathForCompare(destination).Equals(GetPathForCompare(sourcePathList[indexFile]), System.StringComparison.OrdinalIgnoreCase))
                            {
                                alreadyExists = true;
                            }
                        }

                        // When source and target are the same place, nothing is copied or deleted,
                        // but the progress still advances for each file.
                        if (!(bool)alreadyExists)
                        {
                            // Copies every file first and deletes afterwards. A failure during
                            // copying leaves all source files in place.
                            File.Copy(sourcePathList[indexFile], Path.Combine(destinationPath, Path.GetFileName(sourcePathList[indexFile])), true);
                        }

                        worker.ReportProgress(1);
                    }

                    // ファイルの削除
                    for (int indexFile = 0; indexFile < sourcePathList.Count; indexFile++)
                    {
                        // Deletion runs only after every copy has succeeded.
                        if (!(bool)alreadyExists)
                        {
                            File.Delete(sourcePathList[indexFile]);
                        }

                        worker.ReportProgress(1);
                    }

                    // 移動元と移動先が「同じ場所」では無かった場合のフォルダ削除処理
                    if (alreadyExists == false)
                    {
                        // The source folder is removed only when it has no files or subfolders
                        // left, and only when the target is not inside it.
                        string sourceParentPath = Path.Combine((Application.Current as App).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                        string[] fileNames = Directory.GetFiles(sourceParentPath, "*", System.IO.SearchOption.AllDirectories);
                        string[] folderNames = Directory.GetDirectories(sourceParentPath, "*", System.IO.SearchOption.AllDirectories);

                        // ファイルの削除
                        if (fileNames == null || fileNames.Length <= 0)
                        {
                            if (folderNames == null || folderNames.Length <= 0)
                            {
                                // フォルダパスの比較
                                if (!this.GetPathForCompare(destinationPath).StartsWith(this.GetPathForCompare(sourceParentPath)))
                                {
                                    // Directory.Delete without the recursive flag, which the
                                    // emptiness checks above allow.
                                    Directory.Delete(sourceParentPath);
                                }
                            }
                        }

                        // 移動が終わったアイテムは表示から削除する
                        (Application.Current as App).IndexMng.RemoveLocalIndexData(indexData);
                    }
                }

                result = true;
            }
            catch
            {
                // Any exception stops the move with Error_MoveLocalImageFailed. Files that were
                // already moved stay at the target.
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_MoveLocalImageFailed;
            }
            finally
            {
                // 保持しているデータを更新する
                RecordedVideoUtilityMessageBox.MessageCode mergeResult = RecordedVideoUtilityMessageBox.MessageCode.None;
                // Merge, list redraw and index save run on every exit path, as in the other
                // workers.
                if ((mergeResult = (Application.Current as App).IndexMng.Merge(true)) != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    if (result)
                    {
                        args.Result = mergeResult;
                        result = false;
                    }
                }

                // 表示を更新する
                List<IndexData> newList = new List<IndexData>((Application.Current as App).IndexMng.DataList);
                if (this.filterSetting.StartDate != null ||
                    this.filterSetting.EndDate != null ||
                    this.filterSetting.Codec.Count > 0 ||
                    this.filterSetting.RecordType.Count > 0 ||
                    this.filterSetting.ExistInCamera != null ||
                    this.filterSetting.Download.Count > 0)
                {
                    newList = null;
                    (Application.Current as App).IndexMng.GetFilteredDataList(this.filterSetting, ref newList);
                }

                // ダウンロード可否のソートを行う
                newList.Sort(new MovieListSorter(this.sortType, this.sortDirection));

                this.RenewalListView(newList);

                // 保持しているデータを保存する
                if ((mergeResult = (Application.Current as App).IndexMng.SaveIndex((Application.Current as App).HostDownloadFolderPath)) != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    if (result)
                    {
                        args.Result = mergeResult;
                    }
                }
            }
        }

        /// <summary>
        /// パスの比較用に頭文字を短縮名から正規名に変換する
        /// </summary>
        /// <param name="path">変更したいパス</param>
        /// <returns>変更後のパス</returns>
        private string GetPathForCompare(string path)
        {
            // Drive-letter paths are translated only when the drive is mapped to a network share.
            // Local drives return unchanged.
            if (!path.StartsWith(@"\\"))
            {
                // GetPathRoot of "Z:\a" is "Z:\", which becomes "Z:", the form WNetGetConnection
                // expects.
                string rootDrv = Path.GetPathRoot(path).Replace("\\", "");

                // Buffer capacity in characters. WNetGetConnection writes the drive's remote name
                // into it.
                int length = 1024;
                StringBuilder sb = new StringBuilder(length);
                MainWindow.WNetGetConnection(rootDrv, sb, ref length);
                // The return code is not checked. An empty buffer, which is what a local or
                // unmapped drive leaves, skips the translation.
                if (0 < sb.Length)
                {
                    string[] splitedPath = sb.ToString().Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    // Resolves the share's host name and takes the first address returned.
                    IPAddress destIPAddress = Dns.GetHostEntry(splitedPath[0]).AddressList[0];
                    if (destIPAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        path = path.Replace(rootDrv, "\\\\" + destIPAddress.ToString() + "\\" + string.Join("\\", splitedPath, 1, splitedPath.Length - 1));
                    }
                    else
                    {
                        // For other address families, the drive letter is replaced by the UNC name
                        // itself.
                        path = path.Replace(rootDrv, sb.ToString());
                    }
                }
            }
            else
            {
                // UNC input is rewritten to use the IPv4 address of its host, so both forms of one
                // share produce the same text.
                string[] splitedPath = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                IPAddress destIPAddress = Dns.GetHostEntry(splitedPath[0]).AddressList[0];
                if (destIPAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    path = "\\\\" + destIPAddress.ToString() + "\\" + string.Join("\\", splitedPath, 1, splitedPath.Length - 1);
                }
            }
            return path;
        }

        /// <summary>
        /// WNetGetConnection from mpr.dll returns the remote name of a mapped local device. With
        /// CharSet.Auto, the Unicode variant is used on current Windows.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        /// <summary>
        /// 本体メモリカードからデータを移動するBackgroundWorkerの完了処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理の結果</param>
        private void MoveLocalImageWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (this.BackgroundWorkerPreCompleted(sender, args))
            {
                // As in the other local operations, both overlays are hidden only for a run that
                // was not cancelled.
                this.Control_ProgressControl_Progress.Visibility = Visibility.Hidden;
                this.Control_Grid_WindowDisable.Visibility = Visibility.Collapsed;

                // H264デコード有効中の時、再生ボタンを表示させる。
                this.Control_UserControl_MoviePlayerControl.UpdateH264DownloadedCount();

                this.BackgroundWorkerCompleted(sender, args);
            }
        }

        /// <summary>
        /// UpdateBackgroundWorkerが非同期に実行する内容を記述したイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理に渡したい引数</param>
        private void ReloadWorker(object sender, DoWorkEventArgs args)
        {
            object[] workerArguments = args.Argument as object[];
            BackgroundWorker worker = (BackgroundWorker)sender;

            // Expects isSD, isLocal and an optional MessageCode. Malformed input reports the given
            // code if there is one, otherwise Error_ConvertMovFailed.
            if (workerArguments == null || workerArguments.Length < 2 || worker == null)
            {
                if (workerArguments != null && workerArguments.Length >= 3 && workerArguments[2] is RecordedVideoUtilityMessageBox.MessageCode)
                {
                    args.Result = (RecordedVideoUtilityMessageBox.MessageCode)workerArguments[2];
                }
                else
                {
                    args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_ConvertMovFailed;
                }
                return;
            }

            // isSD rebuilds the memory card list, and isLocal rescans the download folders.
            bool isSD = (bool)workerArguments[0];
            bool isLocal = (bool)workerArguments[1];
            string rootPath = (Application.Current as App).HostDownloadFolderPath;

            // Becomes false as soon as any step fails. mainError holds the code from the most
            // recent failing step.
            bool result = true;     //サムネイル情報取得を継続するならtrue

            // 進捗の1単位（100を15分割して四捨五入した値）
            int DISPLAY_ON_PROGRESS_UNIT = (int)Math.Round(100.0 / 15);

            // 100 / 15 rounds to 7. This first call sets the bar maximum to 100 and adds 7. Each
            // later step adds another 7.
            worker.ReportProgress(DISPLAY_ON_PROGRESS_UNIT, 100);
            if (worker.CancellationPending)
            {
                return;
            }

            // ローカルデータのインデックスを取る
            result = this.LoadRVListIndex(rootPath);
            // The saved index file is read on every reload. A failure only clears result, and
            // mainError keeps its default code.
            worker.ReportProgress(DISPLAY_ON_PROGRESS_UNIT);
            if (worker.CancellationPending)
            {
                return;
            }

            RecordedVideoUtilityMessageBox.MessageCode mainError;
            // The caller's code, for example Error_UpdateDownloadFailed for the download-status
            // button, is the default message for a failed reload.
            if (workerArguments.Length >= 3 && workerArguments[2] is RecordedVideoUtilityMessageBox.MessageCode)
            {
                mainError = (RecordedVideoUtilityMessageBox.MessageCode)workerArguments[2];
            }
            else
            {
                mainError = RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed;
            }

            // SDデータの一覧取得
            if (isSD)
            {
                RecordedVideoUtilityMessageBox.MessageCode localError = RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed;
                // LoadSD reports its own progress steps. Its error code replaces mainError.
                if (this.LoadSD(worker, ref localError, DISPLAY_ON_PROGRESS_UNIT) == false)
                {
                    mainError = localError;
                    result = false;
                }
            }

            // 本体メモリカードからダウンロード済みデータの一覧を取得する
            worker.ReportProgress(DISPLAY_ON_PROGRESS_UNIT);
            // Cancelling after the card step skips the local scan, but merge, redraw and save
            // still run below.
            if (worker.CancellationPending)
            {
                isLocal = false;
            }

            if (isLocal)
            {
                RecordedVideoUtilityMessageBox.MessageCode localError = RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed;
                // A local scan failure replaces mainError as well, so it wins over an earlier card
                // failure.
                if (this.LoadLocal(rootPath, worker, ref localError) == false)
                {
                    mainError = localError;
                    result = false;
                }
            }
            worker.ReportProgress(DISPLAY_ON_PROGRESS_UNIT);

            // 保存データのマージ
            RecordedVideoUtilityMessageBox.MessageCode mergeResult = RecordedVideoUtilityMessageBox.MessageCode.None;
            // Merging combines card and local data into IndexMng.DataList. Its error counts only
            // when the earlier steps succeeded.
            if ((mergeResult = (Application.Current as App).IndexMng.Merge(true)) != RecordedVideoUtilityMessageBox.MessageCode.None)
            {
                if (result)
                {
                    mainError = mergeResult;
                    result = false;
                }
            }
            worker.ReportProgress(DISPLAY_ON_PROGRESS_UNIT);

            // 表示を更新する
            List<IndexData> newList = new List<IndexData>((Application.Current as App).IndexMng.DataList);
            // Unlike the other workers, the list is drawn here without a sort call, and the redraw
            // keeps the current selection.
            if (this.filterSetting.StartDate != null ||
                this.filterSetting.EndDate != null ||
                this.filterSetting.Codec.Count > 0 ||
                this.filterSetting.RecordType.Count > 0 ||
                this.filterSetting.ExistInCamera != null ||
                this.filterSetting.Download.Count > 0)
            {
                newList = null;
                (Application.Current as App).IndexMng.GetFilteredDataList(this.filterSetting, ref newList);
            }

            this.RenewalListView(newList);
            worker.ReportProgress(DISPLAY_ON_PROGRESS_UNIT);

            // infoファイルの保存指示
            if (result || (!result && mainError == RecordedVideoUtilityMessageBox.MessageCode.Warning_DownloadLimit))
            {
                // The index file is saved after a full success, or when the only failure was
                // Warning_DownloadLimit. A save failure on a local-only reload becomes
                // Error_UpdateDownloadFailed, unless it is already
                // Error_DownloadFolderCreateFailed.
                if ((mergeResult = (Application.Current as App).IndexMng.SaveIndex((Application.Current as App).HostDownloadFolderPath)) != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    if (result)
                    {
                        mainError = mergeResult;
                        if (!isSD)
                        {
                            if (isLocal)
                            {
                                if (mainError != RecordedVideoUtilityMessageBox.MessageCode.Error_DownloadFolderCreateFailed)
                                {
                                    // Infoファイルの保存に失敗するとindexの情報が壊れるのでMessageCode修正
                                    mainError = RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateDownloadFailed;
                                }
                            }
                        }
                        result = false;
                    }
                }
            }

            if (!result)
            {
                // A null Result tells BackgroundWorkerCompleted that the reload succeeded.
                args.Result = mainError;
            }
        }

        /// <summary>
        /// UpdateBackgroundWorkerの完了処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理の結果</param>
        private void ReloadWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (this.BackgroundWorkerPreCompleted(sender, args))
            {
                // Hides both overlays that ReloadFunction showed, then recomputes the player's
                // H.264 state and reports errors.
                this.Control_ProgressControl_Progress.Visibility = Visibility.Hidden;
                this.Control_Grid_WindowDisable.Visibility = Visibility.Collapsed;

                // H264デコード有効中の時、再生ボタンを表示させる。
                this.Control_UserControl_MoviePlayerControl.UpdateH264DownloadedCount();

                this.BackgroundWorkerCompleted(sender, args);
            }
        }

        /// <summary>
        /// SDカードからインデックス情報を取得する
        /// </summary>
        /// <param name="worker">使用しているBackgroundWorker</param>
        /// <param name="errorMessageCode">エラーの場合は、エラーコードが入る</param>
        /// <param name="progressUnit">進捗１単位</param>
        private bool LoadSD(BackgroundWorker worker, ref RecordedVideoUtilityMessageBox.MessageCode errorMessageCode, int progressUnit)
        {
            // tmpErrorMessageCode is set before every return false. The finally block uses it to
            // decide whether the collected lists are stored in IndexMng.
            RecordedVideoUtilityMessageBox.MessageCode tmpErrorMessageCode = RecordedVideoUtilityMessageBox.MessageCode.None;

            if (worker == null)
            {
                tmpErrorMessageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed;
                errorMessageCode = tmpErrorMessageCode;
                return false;
            }

            OverwriteCheckerManager manager = OverwriteCheckerManager.GetInstance();

            // Every RecType and CodecType value is listed. The finally block walks both lists to
            // build the card records.
            Array recTypeList = Enum.GetValues(typeof(BaseMovieData.RecType));
            Array codecList = Enum.GetValues(typeof(BaseMovieData.CodecType));

            // Collected time units per record type, one dictionary for each codec. The finally
            // block turns them into SDMoiveData records.
            Dictionary<BaseMovieData.RecType, List<TimeUnitObject>> jpegDictionary = new Dictionary<BaseMovieData.RecType, List<TimeUnitObject>>();
            Dictionary<BaseMovieData.RecType, List<TimeUnitObject>> h264Dictionary = new Dictionary<BaseMovieData.RecType, List<TimeUnitObject>>();

            try
            {
                // SessionIDを取得する
                if (!(Application.Current as App).CameraCommunicator.CheckSession())
                {
                    tmpErrorMessageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                    errorMessageCode = tmpErrorMessageCode;
                    return false;
                }

                // Each step below reports one progress unit, matching ReloadWorker's fixed 7-point
                // steps.
                worker.ReportProgress(progressUnit);

                (Application.Current as App).IndexMng.ClearSDIndexData();
                // Old card data is dropped and the overwrite checker is reset before the new lists
                // are read.
                manager.initialize();

                worker.ReportProgress(progressUnit);

                // SDカードの状態をチェックする
                RecordedVideoUtilityMessageBox.MessageCode code = (Application.Current as App).CameraCommunicator.CheckSDCardStatus(false);
                if (code != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    tmpErrorMessageCode = code;
                    errorMessageCode = tmpErrorMessageCode;
                    return false;
                }

                worker.ReportProgress(progressUnit);
                // An early return on cancellation still runs the finally block. Units collected so
                // far are stored, but StartOverwriteChecker at the end is skipped.
                if (worker.CancellationPending)
                {
                    // トータルの進捗バーの進み方が通常と異なるのは、すでに進捗バーを進める値が途中の加算項目としてあった為のエスケープ処理です。
                    return true;
                }

                // 通常録音データ
                List<string> responseList = new List<string>();
                // Null dates request the full STRM list from ExMem.
                Network.WVHttp.Exmem.ErrorCode result = (Application.Current as App).CameraCommunicator.GetFileListExMem(out responseList, null, null, worker);

                // Code 301 means no memory card is present.
                if (result == Selnevel.RecordedVideoUtility.Network.WVHttp.Exmem.ErrorCode.CODE_ERROR_301)
                {
                    tmpErrorMessageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_NoSD;
                    errorMessageCode = tmpErrorMessageCode;
                    return false;
                }

                // Code 204 asks for a restart.
                if (result == Selnevel.RecordedVideoUtility.Network.WVHttp.Exmem.ErrorCode.CODE_ERROR_204)
                {
                    tmpErrorMessageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                    errorMessageCode = tmpErrorMessageCode;
                    return false;
                }

                if (responseList != null)
                {
                    Dictionary<BaseMovieData.CodecType, List<TimeUnitObject>> timeUnitDic = GetTimeUnitObjectList(responseList, worker);
                    // Everything from the ExMem list is filed under STRM.
                    jpegDictionary.Add(BaseMovieData.RecType.STRM, new List<TimeUnitObject>(timeUnitDic[BaseMovieData.CodecType.JPEG]));
                    h264Dictionary.Add(BaseMovieData.RecType.STRM, new List<TimeUnitObject>(timeUnitDic[BaseMovieData.CodecType.H264]));
                }
                worker.ReportProgress(progressUnit);

                if (worker.CancellationPending)
                {
                    // トータルの進捗バーの進み方が通常と異なるのは、すでに進捗バーを進める値が途中の加算項目としてあった為のエスケープ処理です。
                    return true;
                }

                // 録画映像データ
                for (int fileType = (int)Network.WVData.ExFileParameter.ExFileType.U; fileType <= (int)Network.WVData.ExFileParameter.ExFileType.O; fileType++)
                {
                    // Fetches each file type from U to O by its enum value, one request per type,
                    // and reports progress after each.
                    List<string> responseLines = (Application.Current as App).CameraCommunicator.GetExFileList(
                        new Network.WVData.ExFileParameter() { type = (Network.WVData.ExFileParameter.ExFileType)fileType },
                        worker);

                    if (responseLines != null)
                    {
                        Dictionary<BaseMovieData.CodecType, List<TimeUnitObject>> timeUnitDic = GetTimeUnitObjectList(responseLines, worker);

                        // タイプをコードから記録形式パラメータに変換
                        BaseMovieData.RecType recType;
                        // Maps each file type letter to its record type. Anything else becomes
                        // OTHR, which the finally block skips.
                        switch ((Network.WVData.ExFileParameter.ExFileType)fileType)
                        {
                            case Network.WVData.ExFileParameter.ExFileType.U:
                                recType = BaseMovieData.RecType.UPLD;
                                break;
                            case Network.WVData.ExFileParameter.ExFileType.E:
                                recType = BaseMovieData.RecType.EVNT;
                                break;
                            case Network.WVData.ExFileParameter.ExFileType.M:
                                recType = BaseMovieData.RecType.MANL;
                                break;
                            case Network.WVData.ExFileParameter.ExFileType.T:
                                recType = BaseMovieData.RecType.TIMR;
                                break;
                            case Network.WVData.ExFileParameter.ExFileType.O:
                                recType = BaseMovieData.RecType.ONVF;
                                break;
                            default:
                                recType = BaseMovieData.RecType.OTHR;
                                break;
                        }

                        // Copies each codec's units under that record type.
                        jpegDictionary.Add(recType, new List<TimeUnitObject>(timeUnitDic[BaseMovieData.CodecType.JPEG]));
                        h264Dictionary.Add(recType, new List<TimeUnitObject>(timeUnitDic[BaseMovieData.CodecType.H264]));
                    }

                    worker.ReportProgress(progressUnit);

                    if (worker.CancellationPending)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are mapped by ReloadExcept. The code is set before the finally block
                // runs, so nothing collected is stored.
                tmpErrorMessageCode = this.ReloadExcept(ex);
                errorMessageCode = tmpErrorMessageCode;
                return false;
            }
            finally
            {
                if (tmpErrorMessageCode != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    errorMessageCode = tmpErrorMessageCode;
                }
                else
                {
                    // コーデック・記録形式毎に配列を取得し、それぞれをマネージャーに保存する。
                    foreach (BaseMovieData.CodecType codec in codecList)
                    {
                        // Codecs other than JPEG and H264 would leave this null.
                        Dictionary<BaseMovieData.RecType, List<TimeUnitObject>> unitsByRecType = null;
                        if (codec == BaseMovieData.CodecType.JPEG)
                        {
                            unitsByRecType = jpegDictionary;
                        }
                        else if (codec == BaseMovieData.CodecType.H264)
                        {
                            unitsByRecType = h264Dictionary;
                        }


                        foreach (BaseMovieData.RecType recType in recTypeList)
                        {
                            // ムービーリストに表示しない記録形式の場合
                            if (recType == BaseMovieData.RecType.OTHR)
                            {
                                // OTHR recordings are never shown in the movie list.
                                continue;
                            }

                            List<TimeUnitObject> units = null;
                            // unitsByRecType is null for any codec other than JPEG or H264.
                            if (unitsByRecType.TryGetValue(recType, out units))
                            {
                                foreach (TimeUnitObject item in units)
                                {
                                    #region SDMovieデータ作成

                                    // Each hourly time unit becomes one card recording, with every
                                    // image's ID, saved time and an offset of 0.
                                    SDMoiveData movie = new SDMoiveData();
                                    movie.Codec = codec;
                                    movie.RecordType = recType;

                                    for (int j = 0; j < item.ImageInfoList.Count; j++)
                                    {
                                        movie.ImageList.Add(new BaseMovieData.ImageId(item.ImageInfoList[j].ImageID, item.ImageInfoList[j].SavedDateTime, 0));
                                    }

                                    movie.SummerTimeOffset = item.SummerTimeOffset;

                                    // CalculateSpan runs before the images are sorted by ID.
                                    movie.CalculateSpan();
                                    movie.ImageList.Sort(delegate(BaseMovieData.ImageId x, BaseMovieData.ImageId y)
                                    {
                                        return x.ID.CompareTo(y.ID);
                                    });
                                    (Application.Current as App).IndexMng.SetSDIndexData(movie);
                                    // The overwrite checker receives each recording's image list,
                                    // grouped by record type.
                                    manager.UpdateImageInfo(recType, movie.ImageList);

                                    #endregion
                                }
                            }
                        }
                    }
                }
            }

            // Reached only when the method did not return from inside the try. A cancelled or
            // failed load never restarts the overwrite checker.
            manager.StartOverwriteChecker();

            return true;
        }

        /// <summary>
        /// ローカルからインデックス情報を取得する
        /// </summary>
        /// <param name="target">動画保存場所</param>
        /// <param name="worker">使用しているBackgroundWorker</param>
        /// <param name="errorMessageCode">エラーの場合は、エラーコードが入る</param>
        private bool LoadLocal(string target, BackgroundWorker worker, ref RecordedVideoUtilityMessageBox.MessageCode errorMessageCode)
        {
            if (worker == null)
            {
                errorMessageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed;
                return false;
            }

            try
            {
                (Application.Current as App).IndexMng.ClearLocalIndexData();

                // An empty download root counts as success with no local data. The local index is
                // still cleared first.
                if (string.IsNullOrEmpty(target))
                {
                    return true;
                }

                if (!Directory.Exists(target))
                {
                    // A missing root is created, so later scans and saves can rely on it.
                    Directory.CreateDirectory(target);
                }

                // ローカルの録画データ
                DirectoryInfo parentDirectory = new DirectoryInfo(target);
                DirectoryInfo[] directories = parentDirectory.GetDirectories();

                // Reverse lookups from folder names to codec and record type. Folder names that
                // are not listed here are ignored.
                Dictionary<string, BaseMovieData.CodecType> codecDictionary = new Dictionary<string, BaseMovieData.CodecType>();
                Dictionary<string, BaseMovieData.RecType> typeDictionary = new Dictionary<string, BaseMovieData.RecType>();
                codecDictionary.Add(UtilFunction.GetCodecFolderName(BaseMovieData.CodecType.JPEG), BaseMovieData.CodecType.JPEG);
                codecDictionary.Add(UtilFunction.GetCodecFolderName(BaseMovieData.CodecType.H264), BaseMovieData.CodecType.H264);
                typeDictionary.Add(UtilFunction.GetTypeFolderName(BaseMovieData.RecType.EVNT), BaseMovieData.RecType.EVNT);
                typeDictionary.Add(UtilFunction.GetTypeFolderName(BaseMovieData.RecType.MANL), BaseMovieData.RecType.MANL);
                typeDictionary.Add(UtilFunction.GetTypeFolderName(BaseMovieData.RecType.UPLD), BaseMovieData.RecType.UPLD);
                typeDictionary.Add(UtilFunction.GetTypeFolderName(BaseMovieData.RecType.TIMR), BaseMovieData.RecType.TIMR);
                typeDictionary.Add(UtilFunction.GetTypeFolderName(BaseMovieData.RecType.STRM), BaseMovieData.RecType.STRM);
                typeDictionary.Add(UtilFunction.GetTypeFolderName(BaseMovieData.RecType.ONVF), BaseMovieData.RecType.ONVF);

                // Two levels are scanned: date folders under the root, then recording folders
                // inside each one. Cancelling returns true with whatever was registered so far.
                foreach (DirectoryInfo dateDirectory in directories)
                {
                    if (worker.CancellationPending)
                    {
                        return true;
                    }

                    DirectoryInfo[] pictureDirectories = dateDirectory.GetDirectories();

                    foreach (DirectoryInfo pictureDiretory in pictureDirectories)
                    {
                        // フォルダ名を「_」で分割する
                        string[] strSeparated = pictureDiretory.Name.Split(new char[] { '_' });
                        // A recording folder name needs at least five parts separated by '_'. Part
                        // 2 is the date offset, part 3 the record type and part 4 the codec, for
                        // example p0_p1_9_TYPE_CODEC.
                        if (strSeparated.Length < 5)
                        {
                            continue;
                        }

                        FileInfo[] files = pictureDiretory.GetFiles();

                        // DLデータ無し場合
                        if (files == null || files.Length <= 0)
                        {
                            // Empty folders are not registered, so a recording with no downloaded
                            // files does not show as downloaded.
                            continue;
                        }

                        string operatingOffTime = strSeparated[2];
                        string recType = strSeparated[3].ToUpper();
                        string codecType = strSeparated[4].ToUpper();

                        #region ローカルの録画データを格納する

                        LocalMovieData movie = new LocalMovieData();
                        movie.DownloadFolderPath = pictureDiretory.FullName;
                        // Only folders with a known codec and a known record type are registered.
                        // An offset that does not parse leaves DateOffset at 0.
                        if (codecDictionary.ContainsKey(codecType))
                        {
                            movie.Codec = codecDictionary[codecType];
                            if (typeDictionary.ContainsKey(recType))
                            {
                                movie.RecordType = typeDictionary[recType];
                                double dblOffset = 0;
                                if (Double.TryParse(operatingOffTime, out dblOffset))
                                {
                                    movie.DateOffset = dblOffset;
                                }
                                (Application.Current as App).IndexMng.SetLocalIndexData(movie);
                            }
                        }

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessageCode = this.ReloadExcept(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// RVUtility内で作成したindexファイルを配置ディレクトリから取得する。
        /// </summary>
        /// <param name="target">目的地のフルパス</param>
        private bool LoadRVListIndex(string target)
        {
            // A host folder that does not exist means nothing was ever downloaded, which is a
            // valid empty state.
            if (!Directory.Exists(target))
            {
                // ないということは、録画映像/録音を１件もダウンロードしていないので正常
                return true;
            }

            // The result of IndexMng.LoadIndex becomes the first result value in ReloadWorker.
            return (Application.Current as App).IndexMng.LoadIndex(target);
        }

        /// <summary>
        /// コーデック・記録形式毎に配列を取得する。
        /// </summary>
        /// <param name="responseLines">サーバーレスポンス</param>
        /// <returns>コーデック・記録形式毎に配列</returns>
        private Dictionary<BaseMovieData.CodecType, List<TimeUnitObject>> GetTimeUnitObjectList(List<string> responseLines, BackgroundWorker worker)
        {
            // Groups listing lines into hourly units per codec. Both codec keys always exist, so
            // the callers can index them directly.
            Dictionary<BaseMovieData.CodecType, List<TimeUnitObject>> retDictionary = new Dictionary<BaseMovieData.CodecType, List<TimeUnitObject>>();
            retDictionary.Add(BaseMovieData.CodecType.JPEG, new List<TimeUnitObject>());
            retDictionary.Add(BaseMovieData.CodecType.H264, new List<TimeUnitObject>());

            Regex mainRegex = new Regex("^[E|M|U|T|O|R][0-9]{10} JPEG|H264 [0-9]{14} 0|1$");
            // The image ID is one letter from the set followed by 10 digits, and the date is 14
            // digits.
            Regex imageRegex = new Regex(@"[E|M|U|T|O|R][0-9]{10}");
            Regex codecRegex = new Regex("JPEG|H264");
            Regex dateRegex = new Regex("[0-9]{14}");

            Match imageMatch = null;
            Match codecMatch = null;
            Match dateMatch = null;

            string summerTimeOffset = string.Empty;
            // 以前のIndexの取得
            double preOffset = (Application.Current as App).IndexMng.GMTOffset;

            DateTime dateTime = DateTime.MinValue;
            TimeUnitObject unitObj = null;
            string currentCodec = string.Empty;

            foreach (string line in responseLines)
            {
                // Lines that do not match mainRegex are skipped.
                if (!mainRegex.IsMatch(line))
                {
                    continue;
                }

                imageMatch = imageRegex.Match(line.ToUpper());
                codecMatch = codecRegex.Match(line.ToUpper());
                dateMatch = dateRegex.Match(line.ToUpper());
                // The character at index 32 is the summer-time flag. That position follows an
                // 11-character ID, a space, the 4-character codec, a space, the 14-digit date and
                // a space.
                summerTimeOffset = line.Substring(32, 1);

                // The parse only validates the digits. The DateTime below is rebuilt from the same
                // digits.
                if (UtilFunction.DateTimeTryParseExact(dateMatch.Value, "yyyyMMddHHmmss", DateTimeStyles.None, out dateTime))
                {
                    // 西暦へ
                    DateTime serverTime = new DateTime(int.Parse(dateMatch.Value.Substring(0, 4)),
                                            int.Parse(dateMatch.Value.Substring(4, 2)),
                                            int.Parse(dateMatch.Value.Substring(6, 2)),
                                            int.Parse(dateMatch.Value.Substring(8, 2)),
                                            int.Parse(dateMatch.Value.Substring(10, 2)),
                                            int.Parse(dateMatch.Value.Substring(12, 2)));

                    // Example: a camera time of 23:10 with an offset of 9 becomes 08:10 on the
                    // next day. The hourly key is that local date and hour as yyyyMMddHH, followed
                    // by the summer-time flag.
                    DateTime localTime = serverTime.AddHours(preOffset);
                    string currentTime = UtilFunction.DateTimeToString(localTime, "yyyyMMddHH") + summerTimeOffset;

                    // 1h単位のオブジェクト検索
                    if ((unitObj == null) || (unitObj.CompareTo(currentTime) != 0) || (codecMatch.Value != currentCodec))
                    {
                        // A new codec or a new hour ends the current unit. An existing unit with
                        // the same key is reused before a new one is created.
                        unitObj = null;
                        currentCodec = codecMatch.Value;

                        BaseMovieData.CodecType codecType = 0;
                        if (currentCodec == "JPEG")
                        {
                            codecType = BaseMovieData.CodecType.JPEG;
                        }
                        else if (currentCodec == "H264")
                        {
                            codecType = BaseMovieData.CodecType.H264;
                        }

                        foreach (TimeUnitObject unit in retDictionary[codecType])
                        {
                            if (unit.CompareTo(currentTime) == 0)
                            {
                                unitObj = unit;
                                break;
                            }
                        }

                        // 1h単位のオブジェクトがないため、作成
                        if (unitObj == null)
                        {
                            int tmpSummerTime = 0;
                            // A flag that is not a digit gives a summer-time value of 0.
                            int.TryParse(summerTimeOffset, out tmpSummerTime);

                            unitObj = new TimeUnitObject(UtilFunction.DateTimeToString(localTime, "yyyyMMddHH"), tmpSummerTime);
                            int index = retDictionary[codecType].Count;
                            // Inserts the new unit so the list stays sorted by key. With units for
                            // hours 10 and 12 and a new 11, the scan steps back past 12, stops at
                            // 10, and inserts at position 1.
                            while (0 < index)
                            {
                                TimeUnitObject previousUnit = retDictionary[codecType][index - 1];
                                if (previousUnit.CompareTo(currentTime) < 0)
                                {
                                    break;
                                }
                                --index;
                            }
                            retDictionary[codecType].Insert(index, unitObj);
                        }
                    }

                    RecFileInformation recFile = new RecFileInformation(imageMatch.Value, dateMatch.Value);

                    // 映像数
                    if (0 < unitObj.ImageInfoList.Count)
                    {
                        // Only a duplicate of the last added file is skipped, so repeated
                        // consecutive lines add one entry.
                        if (!unitObj.ImageInfoList[unitObj.ImageInfoList.Count - 1].Equals(recFile))
                        {
                            unitObj.ImageInfoList.Add(recFile);
                        }
                    }
                    else
                    {
                        unitObj.ImageInfoList.Add(recFile);
                    }
                }
            }

            return retDictionary;
        }

        /// <summary>
        /// Load例外用関数
        /// </summary>
        /// <param name="exp">例外のデータベース</param>
        /// <returns>例外対応したメッセージコードを返す</returns>
        private RecordedVideoUtilityMessageBox.MessageCode ReloadExcept(Exception exp)
        {
            // Maps reload exceptions. Statuses other than 401, 407 and OK mean the camera update
            // failed, and file system errors mean the download-state update failed.
            RecordedVideoUtilityMessageBox.MessageCode messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_Connection;
            if (exp is WebException)
            {
                if (((WebException)exp).Response is HttpWebResponse)
                {
                    switch (((HttpWebResponse)((WebException)exp).Response).StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_PasswordChanged;
                            break;
                        case HttpStatusCode.OK:
                            // Same camera status check after an OK response as in DownloadExcept.
                            if (((WebException)exp).Message.StartsWith("Livescope-Status:"))
                            {
                                switch (((WebException)exp).Message.Substring(17, 3))
                                {
                                    case "501":
                                    case "508":
                                        messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                                        break;
                                }
                            }
                            break;
                        default:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateCameraFailed;
                            break;
                    }
                }

                // A timeout always becomes a restart request.
                if (((WebException)exp).Status == WebExceptionStatus.Timeout)
                {
                    messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                }
            }
            else if (exp is UnauthorizedAccessException || exp is IOException)
            {
                messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateDownloadFailed;
            }
            else
            {
                messageCode = RecordedVideoUtilityMessageBox.MessageCode.Error_Other;
            }
            return messageCode;
        }

        /// <summary>
        /// 本体メモリカードからデータを削除するBackgroundWorkerが非同期に実行する内容を記述したイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理に渡したい引数</param>
        private void RemoveLocalImageWorker(object sender, DoWorkEventArgs args)
        {
            object[] workerArguments = args.Argument as object[];
            BackgroundWorker worker = (BackgroundWorker)sender;

            // Expects one argument: the recordings whose local files are removed. The camera's
            // memory card is not touched.
            if (workerArguments == null || workerArguments.Length < 1 || worker == null)
            {
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_Other;
                return;
            }

            List<IndexData> indexDataList = workerArguments[0] as List<IndexData>;
            bool result = false;

            try
            {
                // 削除アイテムを設定する
                {
                    List<int> list = new List<int>();
                    // One progress unit per file. Cancelling while counting returns before
                    // anything is deleted.
                    for (int i = 0; i < indexDataList.Count; i++)
                    {
                        if (worker.CancellationPending)
                        {
                            return;
                        }

                        List<String> filePathList = GetFilePathList(indexDataList[i]);
                        list.Add(filePathList.Count);
                    }
                    worker.ReportProgress(0, list);
                }

                // ファイル数分繰り返す
                for (int i = 0; i < indexDataList.Count; i++)
                {
                    if (worker.CancellationPending)
                    {
                        return;
                    }

                    // ファイル削除に使用する情報取得
                    IndexData indexData = indexDataList[i];
                    // The file check and the stale index removal work as in MoveLocalImageWorker.
                    List<String> filePathList = GetFilePathList(indexData);
                    // 記録映像の元フォルダ総数がindexファイルの数と違う場合の処理
                    if (filePathList.Count < indexData.LocalIndexData.ImageList.Count)
                    {
                        // 記録映像の元フォルダが無い場合
                        if (filePathList.Count <= 0)
                        {
                            (Application.Current as App).IndexMng.RemoveLocalIndexData(indexData);
                        }
                        args.Result = RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundDownloadData;
                        return;
                    }

                    // Files are deleted one at a time. A cancellation between files leaves the
                    // rest, and the finally block still re-syncs the index.
                    for (int j = 0; j < filePathList.Count; j++)
                    {
                        if (worker.CancellationPending)
                        {
                            return;
                        }
                        // 記録映像元フォルダがある場合
                        File.Delete(filePathList[j]);

                        // ファイルの削除の進捗
                        worker.ReportProgress(1);
                    }

                    // The recording folder is removed only if nothing remains in it, including
                    // subfolders.
                    string sourceParentPath = Path.Combine((Application.Current as App).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                    string[] fileNames = Directory.GetFiles(sourceParentPath, "*", System.IO.SearchOption.AllDirectories);
                    string[] folderNames = Directory.GetDirectories(sourceParentPath, "*", System.IO.SearchOption.AllDirectories);

                    // フォルダの削除
                    if (fileNames == null || fileNames.Length <= 0)
                    {
                        if (folderNames == null || folderNames.Length <= 0)
                        {
                            Directory.Delete(sourceParentPath);
                        }
                    }

                    // 削除が終わったアイテムは削除する
                    (Application.Current as App).IndexMng.RemoveLocalIndexData(indexData);
                }

                result = true;
            }
            catch
            {
                // Any exception, such as a locked file, ends with Error_RemoveLocalImageFailed.
                args.Result = RecordedVideoUtilityMessageBox.MessageCode.Error_RemoveLocalImageFailed;
            }
            finally
            {
                // 保有しているデータを更新する
                RecordedVideoUtilityMessageBox.MessageCode mergeResult = RecordedVideoUtilityMessageBox.MessageCode.None;
                // As in the other workers, the merge, redraw and save run on every exit path.
                if ((mergeResult = (Application.Current as App).IndexMng.Merge(true)) != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    if (result)
                    {
                        args.Result = mergeResult;
                        result = false;
                    }
                }

                // 表示を更新する
                List<IndexData> newList = new List<IndexData>((Application.Current as App).IndexMng.DataList);
                if (this.filterSetting.StartDate != null ||
                    this.filterSetting.EndDate != null ||
                    this.filterSetting.Codec.Count > 0 ||
                    this.filterSetting.RecordType.Count > 0 ||
                    this.filterSetting.ExistInCamera != null ||
                    this.filterSetting.Download.Count > 0)
                {
                    newList = null;
                    (Application.Current as App).IndexMng.GetFilteredDataList(this.filterSetting, ref newList);
                }

                // ダウンロード可否のソートを行う
                newList.Sort(new MovieListSorter(this.sortType, this.sortDirection));

                this.RenewalListView(newList);

                // 保有しているデータを保存する
                if ((mergeResult = (Application.Current as App).IndexMng.SaveIndex((Application.Current as App).HostDownloadFolderPath)) != RecordedVideoUtilityMessageBox.MessageCode.None)
                {
                    if (result)
                    {
                        args.Result = mergeResult;
                    }
                }
            }
        }

        /// <summary>
        /// 本体メモリカードからデータを削除するBackgroundWorkerの完了処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">非同期処理の結果</param>
        private void RemoveLocalImageWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (this.BackgroundWorkerPreCompleted(sender, args))
            {
                // Hides both overlays the remove button showed, for a run that was not cancelled.
                this.Control_ProgressControl_Progress.Visibility = Visibility.Hidden;
                this.Control_Grid_WindowDisable.Visibility = Visibility.Collapsed;

                // H264デコード有効中の時、再生ボタンを表示させる。
                this.Control_UserControl_MoviePlayerControl.UpdateH264DownloadedCount();

                this.BackgroundWorkerCompleted(sender, args);
            }
        }

        #region Control file

        /// <summary>
        /// FilterControl file of FilterButton click function.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_Reload_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the memory card list only. A failure without a more specific code is
            // reported as Error_UpdateFailed.
            this.ReloadFunction(ProgressControl.Type.UpdateMovieList, true, false, true, RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed);
        }

        /// <summary>
        /// FilterControl file of DownLoadButton click function.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_UpdateDownloadState_Click(object sender, RoutedEventArgs e)
        {
            // Rescans only the local folders. A failure defaults to Error_UpdateDownloadFailed,
            // which ReloadWorker also uses when the index save fails.
            this.ReloadFunction(ProgressControl.Type.UpdateDownloadStatus, false, true, true, RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateDownloadFailed);
        }

        /// <summary>
        /// FilterControl fileSDカードの管理情報表示ボタン用の関数
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_ShowSDStatus_Click(object sender, RoutedEventArgs e)
        {
            // An expired session shows the restart message and shuts the application down.
            try
            {
                // SessionIDを取得する
                if (!(Application.Current as App).CameraCommunicator.CheckSession())
                {
                    (Application.Current as App).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart);
                    return;
                }

                // Loads the card status before the panel is shown. Exceptions go to NetworkExcept,
                // which may also shut down.
                this.Control_SDCardStatus.Initialize();
            }
            catch (Exception ex)
            {
                this.NetworkExcept(ex);
                return;
            }

            // 本体メモリカードのステータス情報を書く
            this.Control_MenuItem_Connect.IsEnabled = false;
            // Both connection menus stay disabled while the status panel is open.
            // SDCardStatusClosed re-enables them.
            this.Control_MenuItem_Disconnect.IsEnabled = false;

            this.Control_SDCardStatus.Visibility = Visibility.Visible;
            // Showing the grid also disables the root panel through
            // Control_Grid_WindowDisable_IsVisibleChanged.
            this.Control_Grid_WindowDisable.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// SDカードの管理情報表示ボタンを閉じた場合の処理
        /// </summary>
        private void SDCardStatusClosed()
        {
            // Re-enables both menus, even if they were in a different state before the panel
            // opened.
            this.Control_MenuItem_Connect.IsEnabled = true;
            this.Control_MenuItem_Disconnect.IsEnabled = true;

            // Hiding the grid re-enables the root panel.
            this.Control_Grid_WindowDisable.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// FilterControl file of DownLoad Buttton click function.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_Donwload_Click(object sender, RoutedEventArgs e)
        {
            // Playback stops first, so the player is not reading files that are about to change.
            this.Control_UserControl_MoviePlayerControl.Stop();
            List<IndexData> selectedIndexDataList = new List<IndexData>();

            for (int countIndex = 0; countIndex < this.Control_ListView_MovieList.Items.Count; countIndex++)
            {
                // Only selected rows that are not fully downloaded are sent. Rows are walked in
                // list order.
                IndexData seldata = this.Control_ListView_MovieList.Items[countIndex] as IndexData;

                // 選択されたデータを操作
                if ((this.Control_ListView_MovieList.SelectedItems.Contains(seldata)) && (seldata.LocalExist != IndexData.DownloadedType.COMPLETE))
                {
                    // ダウンロードすべきデータを格納
                    selectedIndexDataList.Add(seldata);

                    // The operation state is set on IndexMng's entry with the same date, type,
                    // codec and offset, since the list row may be a different instance.
                    IndexData indexData = (Application.Current as App).IndexMng.DataList.Find(delegate(IndexData x)
                    {
                        return (x.RecStartDate.CompareTo(seldata.RecStartDate) == 0
                            && x.RecordType.CompareTo(seldata.RecordType) == 0
                            && x.Codec.CompareTo(seldata.Codec) == 0
                            && x.DateOffset.CompareTo(seldata.DateOffset) == 0);
                    });

                    if (indexData != null)
                    {
                        indexData.CurrentOperateState = IndexData.OperateState.Downloading;
                    }
                }
            }

            // 監視すべきダウンロードリストを格納
            this.Control_UserControl_MoviePlayerControl.DownloadingIndexDataList = selectedIndexDataList;

            // ダウンロードフラグと編集不可フラグを立てる
            this.isDowonloading = true;
            // Disables the operation buttons before the worker starts.
            this.OperateButtonEnable();

            // 表示には上書き区間判定のアイコンを出したいので、マネージャから情報を取得する。
            // 切断した場合には、マネージャの情報が無くなっているはずなので、保持していたデータを使用する
            List<IndexData> newList = new List<IndexData>((Application.Current as App).IndexMng.DataList);
            if (this.filterSetting.StartDate != null ||
                this.filterSetting.EndDate != null ||
                this.filterSetting.Codec.Count > 0 ||
                this.filterSetting.RecordType.Count > 0 ||
                this.filterSetting.ExistInCamera != null ||
                this.filterSetting.Download.Count > 0)
            {
                newList = null;
                (Application.Current as App).IndexMng.GetFilteredDataList(this.filterSetting, ref newList);
            }

            // ダウンロード可否のソートを行う
            newList.Sort(new MovieListSorter(this.sortType, this.sortDirection));

            // Redraws without raising SelectionChanged, so the player is not restarted while the
            // download begins.
            this.RenewalListView(newList, false);

            // Only the download progress control is shown. The window-disable grid is not, so the
            // list stays usable.
            this.Control_ProgressControl_DownloadAndDeleteProgress.ProgressType = ProgressControl.Type.DownloadMovie;
            this.Control_ProgressControl_DownloadAndDeleteProgress.Visibility = Visibility.Visible;

            // 進捗状態を報告し、キャンセル可能なBackgroundWorkerのセットを作る
            this.bgWorker_DownloadAndDelete = new BackgroundWorker();
            this.bgWorker_DownloadAndDelete.WorkerReportsProgress = true;
            this.bgWorker_DownloadAndDelete.WorkerSupportsCancellation = true;

            this.bgWorker_DownloadAndDelete.DoWork += this.DownloadWorker;
            this.bgWorker_DownloadAndDelete.ProgressChanged += this.BackgroundWorkerProgressChanged;
            this.bgWorker_DownloadAndDelete.RunWorkerCompleted += this.DownloadWorkerCompleted;

            // Starts DownloadWorker with the selected rows.
            this.bgWorker_DownloadAndDelete.RunWorkerAsync(new object[] { selectedIndexDataList });
        }

        /// <summary>
        /// FilterControl file of Delete Buttton click function.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            this.Control_UserControl_MoviePlayerControl.Stop();
            List<IndexData> selectedIndexDataList = new List<IndexData>();

            for (int countIndex = 0; countIndex < this.Control_ListView_MovieList.Items.Count; countIndex++)
            {
                // Only selected rows still on the memory card are deleted.
                IndexData seldata = this.Control_ListView_MovieList.Items[countIndex] as IndexData;

                // 選択されたデータを操作
                if ((this.Control_ListView_MovieList.SelectedItems.Contains(seldata))
                    && (seldata.SDCardExist))
                {
                    // 削除すべきデータを格納
                    selectedIndexDataList.Add(seldata);

                    IndexData indexData = (Application.Current as App).IndexMng.DataList.Find(delegate(IndexData x)
                    {
                        return (x.RecStartDate.CompareTo(seldata.RecStartDate) == 0
                            && x.RecordType.CompareTo(seldata.RecordType) == 0
                            && x.Codec.CompareTo(seldata.Codec) == 0
                            && x.DateOffset.CompareTo(seldata.DateOffset) == 0);
                    });

                    if (indexData != null)
                    {
                        indexData.CurrentOperateState = IndexData.OperateState.Deleting;
                    }
                }
            }

            // ダウンロード済みかどうかを調べる
            if ((selectedIndexDataList.FindAll(delegate(IndexData x)
                {
                    // Rows not fully downloaded would be lost, so the user confirms first. Cancel
                    // returns without starting the worker.
                    return !(x.LocalExist == IndexData.DownloadedType.COMPLETE);
                })).Count > 0)
            {
                // ダウンロードされてないものがあるので、警告を出す
                if (RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Information_ConfirmDeleteSDData) == MessageBoxResult.Cancel)
                {
                    // 「キャンセル」ボタンならば、処理無し
                    return;
                }
            }

            // 削除フラグと編集不可フラグを立てる
            this.isDeleting = true;
            // Disables the operation buttons for the duration of the delete.
            this.OperateButtonEnable();

            this.Control_ProgressControl_DownloadAndDeleteProgress.ProgressType = ProgressControl.Type.DeleteMovie;
            this.Control_ProgressControl_DownloadAndDeleteProgress.Visibility = Visibility.Visible;
            // Unlike download, delete also shows the window-disable grid, which blocks the whole
            // window.
            this.Control_Grid_WindowDisable.Visibility = Visibility.Visible;

            // 進捗状態を報告し、キャンセル可能なBackgroundWorkerのセットを作る
            this.bgWorker_DownloadAndDelete = new BackgroundWorker();

            this.bgWorker_DownloadAndDelete.WorkerReportsProgress = true;
            this.bgWorker_DownloadAndDelete.WorkerSupportsCancellation = true;

            this.bgWorker_DownloadAndDelete.DoWork += this.DeleteWorker;
            this.bgWorker_DownloadAndDelete.ProgressChanged += this.BackgroundWorkerProgressChanged;
            this.bgWorker_DownloadAndDelete.RunWorkerCompleted += this.DeleteWorkerCompleted;

            // Starts DeleteWorker with the selected rows.
            this.bgWorker_DownloadAndDelete.RunWorkerAsync(new object[] { selectedIndexDataList });
        }

        /// <summary>
        /// FilterControl file of RemoveLocalImageButton click function.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_RemoveLocalImage_Click(object sender, RoutedEventArgs e)
        {
            this.Control_UserControl_MoviePlayerControl.Stop();
            List<IndexData> selectedIndexDataList = new List<IndexData>();

            for (int countIndex = 0; countIndex < this.Control_ListView_MovieList.Items.Count; countIndex++)
            {
                IndexData seldata = this.Control_ListView_MovieList.Items[countIndex] as IndexData;

                // 選択されたデータを操作
                if ((this.Control_ListView_MovieList.SelectedItems.Contains(seldata))
                    && (seldata.LocalExist != IndexData.DownloadedType.NOTDOWNLOAD))
                {
                    // 削除すべきデータを格納
                    selectedIndexDataList.Add(seldata);

                    IndexData indexData = (Application.Current as App).IndexMng.DataList.Find(delegate(IndexData x)
                    {
                        return (x.RecStartDate.CompareTo(seldata.RecStartDate) == 0
                            && x.RecordType.CompareTo(seldata.RecordType) == 0
                            && x.Codec.CompareTo(seldata.Codec) == 0
                            && x.DateOffset.CompareTo(seldata.DateOffset) == 0);
                    });

                    if (indexData != null)
                    {
                        indexData.CurrentOperateState = IndexData.OperateState.RemovingLocalImage;
                    }
                }
            }

            // 本体メモリカードにデータが存在するかどうかを調べる
            if ((selectedIndexDataList.FindAll(delegate(IndexData x)
            {
                // Removing local data of a recording that is no longer on the card deletes the
                // only remaining copy, so the user confirms first.
                return !x.SDCardExist;
            })).Count > 0)
            {
                // 本体メモリカードに無いものがあるので、警告を出す
                if (RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Information_ConfirmDeleteLocalData) == MessageBoxResult.Cancel)
                {
                    // 「キャンセル」ボタンならば、処理無し
                    return;
                }
            }

            this.Control_ProgressControl_Progress.ProgressType = ProgressControl.Type.DeleteLocalImage;
            this.Control_ProgressControl_Progress.Visibility = Visibility.Visible;
            this.Control_Grid_WindowDisable.Visibility = Visibility.Visible;

            // 進捗状態を報告し、キャンセル可能なBackgroundWorkerのセットを作る
            this.bgWorker = new BackgroundWorker();

            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;

            this.bgWorker.DoWork += this.RemoveLocalImageWorker;
            this.bgWorker.ProgressChanged += this.BackgroundWorkerProgressChanged;
            this.bgWorker.RunWorkerCompleted += this.RemoveLocalImageWorkerCompleted;

            // Starts RemoveLocalImageWorker with the selected rows.
            this.bgWorker.RunWorkerAsync(new object[] { selectedIndexDataList });
        }

        /// <summary>
        /// FilterControl file of MoveLocalImageButton click function.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_MoveLocalImage_Click(object sender, RoutedEventArgs e)
        {
            this.Control_UserControl_MoviePlayerControl.Stop();
            List<IndexData> selectedIndexDataList = new List<IndexData>();

            for (int countIndex = 0; countIndex < this.Control_ListView_MovieList.Items.Count; countIndex++)
            {
                IndexData seldata = this.Control_ListView_MovieList.Items[countIndex] as IndexData;

                // 選択されたデータを操作
                if ((this.Control_ListView_MovieList.SelectedItems.Contains(seldata))
                    && (seldata.LocalExist != IndexData.DownloadedType.NOTDOWNLOAD))
                {
                    // 移動すべきデータを格納
                    selectedIndexDataList.Add(seldata);

                    IndexData indexData = (Application.Current as App).IndexMng.DataList.Find(delegate(IndexData x)
                    {
                        return (x.RecStartDate.CompareTo(seldata.RecStartDate) == 0
                            && x.RecordType.CompareTo(seldata.RecordType) == 0
                            && x.Codec.CompareTo(seldata.Codec) == 0
                            && x.DateOffset.CompareTo(seldata.DateOffset) == 0);
                    });

                    if (indexData != null)
                    {
                        indexData.CurrentOperateState = IndexData.OperateState.RemovingLocalImage;
                    }
                }
            }

            Forms.FolderBrowserDialog folderBrowserDialog = new Forms.FolderBrowserDialog();
            // The dialog opens at the first selected recording's current folder.
            folderBrowserDialog.SelectedPath = Path.Combine((Application.Current as App).HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(selectedIndexDataList[0]));
            folderBrowserDialog.Description = (String)((App)Application.Current).FindResource("Warning_MoveFolder");

            string savePath = string.Empty;
            try
            {
                if (folderBrowserDialog.ShowDialog() != Forms.DialogResult.OK)
                {
                    return;
                }

                // パスを格納
                savePath = folderBrowserDialog.SelectedPath;
            }
            catch
            {
                // Any exception from the dialog leaves savePath empty, which the check below
                // reports as a move failure.
                ;
            }

            // パスの取得失敗もしくは、validな値では無いならば終了する
            if (string.IsNullOrEmpty(savePath) || savePath.Length >= 248 || !UtilFunction.IsValidFolder(Path.Combine(savePath, "00000000000000.mov")))
            {
                RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_MoveLocalImageFailed);
                return;
            }

            this.Control_ProgressControl_Progress.ProgressType = ProgressControl.Type.MoveLocalImage;
            this.Control_ProgressControl_Progress.Visibility = Visibility.Visible;
            this.Control_Grid_WindowDisable.Visibility = Visibility.Visible;

            // 進捗状態を報告し、キャンセル可能なBackgroundWorkerのセットを作る
            this.bgWorker = new BackgroundWorker();

            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;

            this.bgWorker.DoWork += this.MoveLocalImageWorker;
            this.bgWorker.ProgressChanged += this.BackgroundWorkerProgressChanged;
            this.bgWorker.RunWorkerCompleted += this.MoveLocalImageWorkerCompleted;

            // Starts MoveLocalImageWorker with the rows and the chosen folder.
            this.bgWorker.RunWorkerAsync(new object[] { selectedIndexDataList, savePath });
        }

        /// <summary>
        /// FilterControl file of ConvertMovButton click function.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_ConvertMov_Click(object sender, RoutedEventArgs e)
        {
            Forms.FolderBrowserDialog folderBrowserDialog = new Forms.FolderBrowserDialog();

            // 前回のダイアログで選択したフォルダが存在していたら、初期フォルダを前回選択したフォルダに設定する
            if ((!String.IsNullOrEmpty(this.exportFolderPath)) && (System.IO.Directory.Exists(this.exportFolderPath)))
            {
                folderBrowserDialog.SelectedPath = exportFolderPath;
            }
            folderBrowserDialog.Description = (String)((App)Application.Current).FindResource("Warning_ExportFolder");

            string savePath = String.Empty;
            try
            {
                if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // パスを格納
                savePath = folderBrowserDialog.SelectedPath;
            }
            catch (Exception)
            {
            }

            // パスの取得失敗もしくは、validな値では無いならば終了する
            if (String.IsNullOrEmpty(savePath) || savePath.Length >= 248 || !UtilFunction.IsValidFolder(Path.Combine(savePath, "00000000000000.mov")))
            {
                RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_ConvertMovFailed);
                return;
            }

            // 現在選択しているフォルダを保存しておく
            this.exportFolderPath = savePath;

            this.Control_ProgressControl_Progress.ProgressType = ProgressControl.Type.ConvertToMov;
            this.Control_ProgressControl_Progress.Visibility = Visibility.Visible;
            this.Control_Grid_WindowDisable.Visibility = Visibility.Visible;

            List<IndexData> selectedIndexDataList = new List<IndexData>();

            // 選択個数が1つであれば、mov作成
            if (this.Control_ListView_MovieList.SelectedItems.Count == 1)
            {
                selectedIndexDataList.Add(this.Control_ListView_MovieList.SelectedItem as IndexData);
            }
            // 複数個であれば、一覧の並び順で選択データを集める
            else
            {
                for (int countIndex = 0; countIndex < this.Control_ListView_MovieList.Items.Count; countIndex++)
                {
                    // 選択されたデータを操作
                    if (this.Control_ListView_MovieList.SelectedItems.Contains(this.Control_ListView_MovieList.Items[countIndex]))
                    {
                        IndexData indexData = this.Control_ListView_MovieList.Items[countIndex] as IndexData;

                        selectedIndexDataList.Add(indexData);
                    }
                }
            }

            // 進捗状態を報告し、キャンセル可能なBackgroundWorkerのセットを作る
            this.bgWorker = new BackgroundWorker();

            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;

            this.bgWorker.DoWork += this.ConvertMovWorker;
            this.bgWorker.ProgressChanged += this.BackgroundWorkerProgressChanged;
            this.bgWorker.RunWorkerCompleted += this.ConvertMovWorkerCompleted;

            // Starts ConvertMovWorker with the rows and the folder.
            this.bgWorker.RunWorkerAsync(new object[] { selectedIndexDataList, savePath });
        }

        /// <summary>
        /// ダウンロードフォルダ選択ボタンのクリック処理
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_SelectFolder_Click(object sender, RoutedEventArgs e)
        {
            this.SelectDownloadFolder();
        }

        /// <summary>
        /// H264ムービー再生の有効・無効を切り替える関数
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_CheckBox_PlayH264_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result;

            //連続Click抑止
            if ((DateTime.Now - lastClickDateTime).TotalMilliseconds < 600)
            {
                this.Control_CheckBox_PlayH264.IsChecked = !this.Control_CheckBox_PlayH264.IsChecked;
                return;
            }
            lastClickDateTime = DateTime.Now;

            // The checkbox stays disabled until something re-enables it, which
            // OperatePlayH264CheckBoxEnable is called for at the end of H264EnableEulaClosed.
            this.Control_CheckBox_PlayH264.IsEnabled = false;

            {
                if (UtilFunction.IsTrue(this.Control_CheckBox_PlayH264.IsChecked))
                {
                    // The grid blocks the window while the EULA dialog is open.
                    // H264EnableEulaClosed hides it again.
                    this.Control_Grid_WindowDisable.Visibility = Visibility.Visible;

                    result = RecordedVideoUtilityMessageBox.ShowH264EULA((Application.Current as App).MsgBoxEx);
                    // Only an explicit No counts as cancel. Any other dialog result enables H.264.
                    if (result == MessageBoxResult.No)
                    {
                        this.H264EnableEulaClosed(EulaConfResult.Cancel);

                    }
                    else
                    {
                        this.H264EnableEulaClosed(EulaConfResult.Success);
                    }
                }
                else
                {
                    // Unchecking unloads the decoder at once and then takes the success path,
                    // which stores 0.
                    H264DeoderUtility.FreeDecLib();
                    this.H264EnableEulaClosed(EulaConfResult.Success);
                }
            }

        }

        /// <summary>
        /// H264EULA画面クローズ指示
        /// </summary>
        /// <param name="eulaConfResult">EULA設定結果</param>
        public void H264EnableEulaClosed(EulaConfResult eulaConfResult)
        {
            // H264ムービー再生オプション設定ボタン押下後のキャンセル押下処理
            if (eulaConfResult == EulaConfResult.Cancel)
            {
                // Cancel unchecks the box, so the code below stores 0.
                this.Control_CheckBox_PlayH264.IsChecked = false;
            }

            if (UtilFunction.IsTrue(this.Control_CheckBox_PlayH264.IsChecked))
            {
                // Accepting the EULA still fails if the decoder library does not load. In that
                // case the box is unchecked and an error is shown.
                if (!H264DeoderUtility.LoadDecLib())
                {
                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_PlayH264);
                    this.Control_CheckBox_PlayH264.IsChecked = false;
                }
            }

            // The registry always ends up matching the final checkbox state, so the next start
            // reloads the decoder only when it is on now.
            if (UtilFunction.IsTrue(this.Control_CheckBox_PlayH264.IsChecked))
            {
                RegistryControlForVBAdminTools.WriteRegistryValue(H264DECEULA_KEY, 0x00000001, RegistryValueKind.DWord);
            }
            else
            {
                RegistryControlForVBAdminTools.WriteRegistryValue(H264DECEULA_KEY, 0x00000000, RegistryValueKind.DWord);
            }

            this.Control_Grid_WindowDisable.Visibility = Visibility.Collapsed;

            // 選択中のムービーがH264ならば、選択状態を再評価する
            if (this.Control_ListView_MovieList.SelectedItems.Count > 0)
            {
                int index = 0;
                // Finds the first selected row in display order.
                for (; index < this.Control_ListView_MovieList.Items.Count; index++)
                {
                    if (this.Control_ListView_MovieList.SelectedItems.Contains(this.Control_ListView_MovieList.Items[index]))
                    {
                        break;
                    }
                }
                IndexData indexData = this.Control_ListView_MovieList.Items[index] as IndexData;

                // Only H.264 selections are reprocessed. lastMovieListSelectIndex is reset so
                // SelectionChanged does not skip, and the player restarts under the new decoder
                // setting.
                if (indexData.Codec == BaseMovieData.CodecType.H264)
                {
                    this.lastMovieListSelectIndex = -1;
                    this.isMovieListChanging_Mouse = false;
                    this.isMovieListChanging_Key = false;
                    this.Control_ListView_MovieList_SelectionChanged(null, null);
                }
            }

            this.Control_UserControl_MoviePlayerControl.OperatePlayH264CheckBoxEnable();
        }

        /// <summary>
        /// FilterControl file of FilterControlButton click function.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_UserControl_Filter_Apply(object sender, RoutedEventArgs e)
        {
            // 絞込みの期間で不正な内容がある場合は、警告メッセージを表示して終了する。
            if (!this.Control_UserControl_Filter.GetFilterSetting(out this.filterSetting))
            {
                RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_TooEarlierDate);
                return;
            }

            // 無効化して、絞り込みワーカーを作り動かす
            this.Control_StackPanel_Root.IsEnabled = false;

            // 絞込み操作を行なうと、ムービーリストの選択状態が解消される
            this.Control_ListView_MovieList.SelectedItems.Clear();

            this.bgWorker = new BackgroundWorker();
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;

            this.bgWorker.DoWork += this.FilteringWorker;
            this.bgWorker.ProgressChanged += this.BackgroundWorkerProgressChanged;
            this.bgWorker.RunWorkerCompleted += this.FilteringWorkerCompleted;

            // FilteringWorker takes no argument and reads filterSetting directly.
            this.bgWorker.RunWorkerAsync();
        }

        #endregion Control file

        /// <summary>
        /// Control_Grid_WindowDisableが表示・非表示の切り替えの時に
        /// 表示にする場合は、Control_StackPanel_Rootを無効する
        /// 非表示にする場合は、Control_StackPanel_Rootを有効する
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">System.Windows.DependencyPropertyChangedEventArgs</param>
        private void Control_Grid_WindowDisable_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The root panel is enabled exactly when the grid is not visible, so every operation
            // that shows the grid also blocks the controls under it.
            this.Control_StackPanel_Root.IsEnabled = (this.Control_Grid_WindowDisable.Visibility != Visibility.Visible) ? true : false;
        }

        #endregion Operate Control

        #region Function

        /// <summary>
        /// 各操作ボタンの有効可否を設定する
        /// </summary>
        private void OperateButtonEnable()
        {
            // These buttons depend only on whether a download or delete is running. The action
            // buttons below start disabled and are enabled according to the selection.
            this.Control_Button_Reload.IsEnabled = !this.isDowonloading && !this.isDeleting;
            this.Control_Button_SelectFolder.IsEnabled = !this.isDowonloading && !this.isDeleting;
            this.Control_Button_ShowSDStatus.IsEnabled = !this.isDowonloading && !this.isDeleting;

            this.Control_Button_UpdateDownloadState.IsEnabled = false;
            this.Control_Button_SelectAll.IsEnabled = true;
            this.Control_Button_ConvertMov.IsEnabled = false;
            this.Control_Button_Donwload.IsEnabled = false;
            this.Control_Button_Delete.IsEnabled = false;
            this.Control_Button_RemoveLocalImage.IsEnabled = false;
            this.Control_Button_MoveLocalImage.IsEnabled = false;
            this.Control_UserControl_Filter.IsEnabled = !this.isDowonloading && !this.isDeleting;
            this.Control_CheckBox_PlayH264.IsEnabled = !this.isDowonloading && !this.isDeleting;

            // With one row selected, buttons depend on where the data is. On the card enables
            // Delete, and Download too if it is not complete. Complete enables ConvertMov. Any
            // local data enables Remove and Move.
            if (this.Control_ListView_MovieList.SelectedItems.Count == 1) 
            {
                IndexData seldata = this.Control_ListView_MovieList.SelectedItem as IndexData;

                // The branch for H.264 while playback is off and the other branch are followed by
                // the codec-independent checks below, which apply the card and local rules to
                // every single selection.
                if (!UtilFunction.IsTrue(this.Control_CheckBox_PlayH264.IsChecked) && 
                    seldata.Codec == BaseMovieData.CodecType.H264)
                {
                    if (seldata.SDCardExist)
                    {
                        this.Control_Button_Delete.IsEnabled =
                            !this.isDowonloading && !this.isDeleting;
                    }

                    if (seldata.LocalExist == IndexData.DownloadedType.COMPLETE)
                    {
                        this.Control_Button_ConvertMov.IsEnabled = true;
                    }
                    else if (seldata.SDCardExist)
                    {
                        this.Control_Button_Donwload.IsEnabled =
                           !this.isDowonloading && !this.isDeleting;
                    }
                }
                else
                {
                    if (seldata.SDCardExist)
                    {
                        if (seldata.LocalExist != IndexData.DownloadedType.COMPLETE)
                        {
                            this.Control_Button_Donwload.IsEnabled =
                                !this.isDowonloading && !this.isDeleting;
                        }
                        this.Control_Button_Delete.IsEnabled =
                            !this.isDowonloading && !this.isDeleting;
                    }
                    
                    if (seldata.LocalExist == IndexData.DownloadedType.COMPLETE)
                    {
                        this.Control_Button_ConvertMov.IsEnabled = true;
                    }
                }

                // Codec-independent: a recording on the card can always be deleted, and downloaded
                // if it is not complete, unless an operation is running.
                if (seldata.SDCardExist)
                {
                    if (seldata.LocalExist != IndexData.DownloadedType.COMPLETE)
                    {
                        this.Control_Button_Donwload.IsEnabled =
                            !this.isDowonloading && !this.isDeleting;
                    }
                    this.Control_Button_Delete.IsEnabled =
                        !this.isDowonloading && !this.isDeleting;
                }

                // A partial download allows Remove and Move but not ConvertMov. Conversion needs
                // COMPLETE.
                if (seldata.LocalExist == IndexData.DownloadedType.COMPLETE)
                {
                    this.Control_Button_ConvertMov.IsEnabled = true;
                    this.Control_Button_RemoveLocalImage.IsEnabled =
                        !this.isDowonloading && !this.isDeleting;
                    this.Control_Button_MoveLocalImage.IsEnabled =
                        !this.isDowonloading && !this.isDeleting;
                }
                else if (seldata.LocalExist == IndexData.DownloadedType.DOWNLOADPARTLY)
                {
                    this.Control_Button_RemoveLocalImage.IsEnabled =
                        !this.isDowonloading && !this.isDeleting;
                    this.Control_Button_MoveLocalImage.IsEnabled =
                        !this.isDowonloading && !this.isDeleting;
                }
            }
            else if (this.Control_ListView_MovieList.SelectedItems.Count > 1)
            {
                int selectedIndex = 0;

                selectedIndex = 0;
                for (; selectedIndex < this.Control_ListView_MovieList.Items.Count; selectedIndex++)
                {
                    if (this.Control_ListView_MovieList.SelectedItems.Contains(this.Control_ListView_MovieList.Items[selectedIndex]))
                    {
                        break;
                    }
                }

                List<IndexData> list = new List<IndexData>();
                foreach (IndexData item in this.Control_ListView_MovieList.SelectedItems)
                {
                    list.Add(item);
                }

                // With several rows: Delete when any is on the card, Download when any on the card
                // is incomplete, ConvertMov only when every row is complete, Remove and Move when
                // any has local data.
                if (list.Find(delegate(IndexData x)
                {
                    return x.SDCardExist;
                }) != null)
                {
                    this.Control_Button_Delete.IsEnabled = !this.isDowonloading && !this.isDeleting;
                }

                if (list.Find(delegate(IndexData x)
                {
                    return x.SDCardExist && !(x.LocalExist == IndexData.DownloadedType.COMPLETE);
                }) != null)
                {
                    this.Control_Button_Donwload.IsEnabled = !this.isDowonloading && !this.isDeleting;
                }

                List<IndexData> cpmpleSaved = list.FindAll(delegate(IndexData x)
                {
                    return (x.LocalExist == IndexData.DownloadedType.COMPLETE);
                });

                if (cpmpleSaved != null && cpmpleSaved.Count == list.Count)
                {
                    this.Control_Button_ConvertMov.IsEnabled = true;
                }

                if (list.Find(delegate(IndexData x)
                {
                    return !(x.LocalExist == IndexData.DownloadedType.NOTDOWNLOAD);
                }) != null)
                {
                    this.Control_Button_RemoveLocalImage.IsEnabled = !this.isDowonloading && !this.isDeleting;
                    this.Control_Button_MoveLocalImage.IsEnabled = !this.isDowonloading && !this.isDeleting;
                }
            }

            // Without a download root, Download stays off whatever the selection is, and the
            // download-state refresh is enabled only when a root is set.
            if (!string.IsNullOrEmpty((Application.Current as App).DownloadRootFolderPath))
            {
                this.Control_Button_UpdateDownloadState.IsEnabled = !isDowonloading && !isDeleting;
            }
            else
            {
                this.Control_Button_Donwload.IsEnabled = false;
            }

            // The player updates its own buttons last, from the state computed here.
            this.Control_UserControl_MoviePlayerControl.OperateButtonEnable();
        }

        #endregion Function

        #region MovieList

        /// <summary>
        /// ListViewのタッチパネル対応
        /// </summary>
        private void Control_ListView_MovieList_MouseButtonClick(object sender, MouseButtonEventArgs e)
        {
            // A press marks a mouse selection in progress. The release clears the flag and
            // processes the final selection once.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.isMovieListChanging_Mouse = true;
                return;
            }

            this.isMovieListChanging_Mouse = false;
            this.Control_ListView_MovieList_SelectionChanged(null, null);
        }

        /// <summary>
        /// ListViewのTabキーとShiftTabキーとCtrlAキーと上下キーを使用できないようにしました
        /// </summary>
        private void Control_ListView_MovieList_PreviewKeyClick(object sender, KeyEventArgs e)
        {
            // Tab is blocked only during a mouse selection and otherwise moves focus as usual.
            if (e.Key == Key.Tab)
            {
                if (this.isMovieListChanging_Mouse)
                {
                    e.Handled = true;
                }
                return;
            }

            if (e.Key == Key.A)
            {
                // Ctrl+A is blocked while a mouse or key selection is in progress. Without Ctrl, A
                // falls through and is swallowed below.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (this.isMovieListChanging_Mouse || this.isMovieListChanging_Key)
                    {
                        e.Handled = true;
                    }
                    return;
                }
            }

            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // Key down sets the flag unless a mouse selection is active, in which case the key
                // is swallowed. Key up clears the flag and processes the selection once.
                if (e.IsDown) 
                {
                    if (this.isMovieListChanging_Mouse) 
                    {
                        e.Handled = true;
                        return;
                    }
                    this.isMovieListChanging_Key = true;
                    return;
                }
                this.isMovieListChanging_Key = false;
                this.Control_ListView_MovieList_SelectionChanged(null, null);

                return;
            }

            // Every other key is marked handled, so the list ignores it.
            e.Handled = true;
        }

        /// <summary>
        /// ListViewフォーカスが外れたら押されてたキーは押されていないと扱う
        /// </summary>
        private void Control_ListView_MovieList_FocusChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Losing keyboard focus ends any selection gesture in progress, so a release that
            // happens elsewhere still processes the selection.
            if (!this.Control_ListView_MovieList.IsKeyboardFocusWithin)
            {
                if (this.isMovieListChanging_Mouse || this.isMovieListChanging_Key)
                {
                    this.isMovieListChanging_Mouse = false;
                    this.isMovieListChanging_Key = false;
                    this.Control_ListView_MovieList_SelectionChanged(null, null);
                }
            }
        }

        /// <summary>
        /// ムービーリストが切り替わった場合に発生するイベント
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_ListView_MovieList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections that are still changing are deferred. The mouse, key and focus handlers
            // call this method again when the gesture ends.
            if (this.isMovieListChanging_Mouse || this.isMovieListChanging_Key) 
            {
                return;
            }

            // 1件選択した状態でこの関数が呼ばれた場合は、最終選択アイテムと現在選択アイテムが一緒なら処理をスキップ
            if ((this.Control_ListView_MovieList.SelectedItems.Count == 1) && (this.lastMovieListSelectIndex == this.Control_ListView_MovieList.SelectedIndex))
            {
                return;
            }

            // 再生を停止して、プレイヤーコントロールを初期化
            this.Control_UserControl_MoviePlayerControl.Stop();
            // The player is stopped and reset before it gets the new selection.
            this.Control_UserControl_MoviePlayerControl.Initialize();

            // プレイヤーコントロールを初期化してから、状態情報を作成する
            MoviePlayerControl.SelsectedIndexData data = new MoviePlayerControl.SelsectedIndexData();
            data.SelectedCount = this.Control_ListView_MovieList.SelectedItems.Count;

            // ムービーリストが１件以外選択されていればボタンを無効化し、コントローラーにNULLを渡す
            if (this.Control_ListView_MovieList.SelectedItems.Count != 1)
            {
                // 最終選択アイテムと現在選択アイテム数初期化
                this.lastMovieListSelectIndex = -1;

                if (this.Control_ListView_MovieList.SelectedItems.Count > 1)
                {
                    int index = 0;
                    for (; index < this.Control_ListView_MovieList.Items.Count; index++)
                    {
                        if (this.Control_ListView_MovieList.SelectedItems.Contains(this.Control_ListView_MovieList.Items[index]))
                        {
                            break;
                        }
                    }
                    data.IndexData = this.Control_ListView_MovieList.Items[index] as IndexData;
                }
                else
                {
                    data.IndexData = null;
                }

                this.Control_UserControl_MoviePlayerControl.CurrentIndexData = data;
                this.OperateButtonEnable();
                // Recomputes sizes because the player's content can change with the selection.
                this.Window_Main_SizeChanged(null, null);

                return;
            }

            // 最終選択アイテムと現在選択アイテムを再設定
            this.lastMovieListSelectIndex = this.Control_ListView_MovieList.SelectedIndex;

            data.IndexData = this.Control_ListView_MovieList.SelectedItem as IndexData;
            this.Control_UserControl_MoviePlayerControl.CurrentIndexData = data;
            
            this.OperateButtonEnable();
            this.Window_Main_SizeChanged(null, null);

            // 一件選択されてきた時に、Playerの状態を考える
            if (!(bool)this.Control_CheckBox_PlayH264.IsChecked && data.IndexData.Codec == BaseMovieData.CodecType.H264)
            {
                return;
            }

            // For the other recordings, these assignments run after OperateButtonEnable and turn
            // off two buttons according to the local download state.
            if (data.IndexData.LocalExist == IndexData.DownloadedType.COMPLETE)
            {
                this.Control_Button_ConvertMov.IsEnabled = false;
                this.Control_Button_Delete.IsEnabled = false;
                return;
            }
            else if (data.IndexData.LocalExist == IndexData.DownloadedType.DOWNLOADPARTLY)
            {
                this.Control_Button_Donwload.IsEnabled = false;
                this.Control_Button_Delete.IsEnabled = false;
                return;
            }
            else
            {
                this.Control_Button_Donwload.IsEnabled = false;
                this.Control_Button_Delete.IsEnabled = false;
                return;
            }
        }


        /// <summary>
        /// 録画映像タイムスタンプの上書き(より古い映像の発生)を通知するデリゲートの実態
        /// </summary>
        /// <param name="imageIdList">上書きが発生した可能性のある動画のImageIdのリスト</param>
        public void OverwriteHandler(List<BaseMovieData.ImageId> imageIdList)
        {
            // Marks list rows whose card images appear in the reported ID list. Each matched ID is
            // removed, so one reported ID marks at most one row, and the scan stops early once all
            // IDs are used.
            if ((imageIdList == null) || (imageIdList.Count <= 0))
            {
                return;
            }

            for (int rowIndex = 0; rowIndex < this.Control_ListView_MovieList.Items.Count; rowIndex++)
            {
                if (imageIdList.Count <= 0)
                {
                    break;
                }

                IndexData rowData = (IndexData)this.Control_ListView_MovieList.Items[rowIndex];

                if ((rowData.SDIndexData != null) && (rowData.SDIndexData.ImageList != null) && (rowData.SDIndexData.ImageList.Count > 0))
                {
                    for (int imageIndex = 0; imageIndex < rowData.SDIndexData.ImageList.Count; imageIndex++)
                    {
                        // RemoveAll returns how many entries were removed. Any removal marks this
                        // row as overwritten.
                        if (imageIdList.RemoveAll(x => (x.ID == rowData.SDIndexData.ImageList[imageIndex].ID)) > 0) 
                        {
                            rowData.IsOverwrite = true;
                        }
                    }
                }
            }

            // IsOverwrite is changed on existing items, so Items.Refresh redraws the rows to show
            // the marker.
            this.Control_ListView_MovieList.Items.Refresh();
        }

        /// <summary>
        /// カラムのクリックイベント
        /// </summary>
        /// <param name="sender">選択された列のヘッダ</param>
        /// <param name="e">RoutedEventArgs</param>
        private void MovieListViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            MovieListViewColumn selectedColumn;
            List<IndexData> sortedList;

            try
            {
                GridViewColumnHeader selectedColumnHeader = sender as GridViewColumnHeader;
                // Finds the column whose header was clicked. Any exception here, or in the sort
                // below, is swallowed by the empty catch.
                selectedColumn = (MovieListViewColumn)((GridView)Control_ListView_MovieList.View).Columns.First(x => x.Header == selectedColumnHeader);

                this.sortType = selectedColumn.DataType;

                // An ascending column switches to descending. A descending column, or one not yet
                // sorted, becomes ascending.
                switch (selectedColumn.SortDirection)
                {
                    case MovieListSorter.SortDirection.Ascend:
                        this.sortDirection = MovieListSorter.SortDirection.Descend;
                        break;
                    //  降順の場合か、Noneの場合
                    case MovieListSorter.SortDirection.Descend:
                    default:
                        this.sortDirection = MovieListSorter.SortDirection.Ascend;
                        break;
                }

                this.Control_ListView_MovieList.IsEnabled = false;

                // ListViewの中のアイテムをリスト化
                sortedList = new List<IndexData>();
                // Sorts only the rows currently shown, so the active filter is kept.
                foreach (IndexData imageData in this.Control_ListView_MovieList.Items)
                {
                    sortedList.Add(imageData);
                }
                // ソート処理
                sortedList.Sort(new MovieListSorter(this.sortType, this.sortDirection));

                // アイテムのクリア
                this.Control_ListView_MovieList.Items.Clear();

                // ソートされた結果をListViewに格納
                foreach (IndexData imageData in sortedList)
                {
                    this.Control_ListView_MovieList.Items.Add(imageData);
                }

                // ListViewの中の矢印の設定
                foreach (MovieListViewColumn column in ((GridView)Control_ListView_MovieList.View).Columns)
                {
                    // Only the clicked column shows an arrow. The others are reset to null.
                    if (column == selectedColumn)
                    {
                        column.SortDirection = this.sortDirection;
                    }
                    else
                    {
                        column.SortDirection = null;
                    }
                }

                if (this.Control_ListView_MovieList.Items.Count > 0)
                {
                    // After sorting, the view returns to the first row.
                    this.Control_ListView_MovieList.ScrollIntoView(this.Control_ListView_MovieList.Items[0]);
                }

                this.Control_ListView_MovieList.IsEnabled = true;
            }
            catch { }
        }

        /// <summary>
        /// ListViewの表示物数の処理
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private void Control_ListView_MovieList_IsEnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Every refill disables and re-enables the list, so the count label is refreshed after
            // each change.
            this.UpdateListCount();
        }

        /// <summary>
        /// ProgressControl fileのキャンセルボタンクリック時に実行されます。
        /// </summary>
        private void Control_ProgressControl_Progress_Cancelled()
        {
            if (this.bgWorker != null)
            {
                // Requests cancellation. The worker checks CancellationPending at its own
                // checkpoints.
                this.bgWorker.CancelAsync();
            }
        }

        /// <summary>
        /// ProgressControl fileのキャンセルボタンクリック時に実行されます。
        /// </summary>
        private void Control_ProgressControl_DownloadAndDeleteProgress_Cancelled()
        {
            if (this.bgWorker_DownloadAndDelete != null)
            {
                // Cancels the download or delete. DownloadWorker's finally block also stops its
                // socket save worker.
                this.bgWorker_DownloadAndDelete.CancelAsync();
            }
        }

        /// <summary>
        /// リストの個数表示ラベルを更新する
        /// </summary>
        private void UpdateListCount()
        {
            // The label's format resource receives the current row count.
            this.Content_MainWindowLabelMovieCount.Content = string.Format((string)((App)Application.Current).FindResource("Content_MainWindowLabelMovieCount"), this.Control_ListView_MovieList.Items.Count.ToString());
        }

        /// <summary>
        /// 一覧の全選択ボタン
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_Button_MovieList_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // SelectAll raises SelectionChanged. With more than one row, the player gets the first
            // selected row.
            this.Control_ListView_MovieList.SelectAll();
        }

        /// <summary>
        /// 動画リストを更新する操作のための関数
        /// </summary>
        /// <param name="type">進捗バーのタイプ</param>
        /// <param name="isSD">本体メモリカード情報を取得するのか</param>
        /// <param name="isLocal">本体情報を取得するのか</param>
        /// <param name="needCancellation">キャンセルできるか</param>
        /// <param name="errCode">エラーの場合の番号（任意指定なし）</param>
        private void ReloadFunction(ProgressControl.Type type, bool isSD, bool isLocal, bool needCancellation, RecordedVideoUtilityMessageBox.MessageCode? errCode)
        {
            // 更新操作を行なうと、ムービーリストの選択状態が解消される
            this.Control_ListView_MovieList.SelectedItems.Clear();

            // ソートの状態を初期化する
            this.sortType = MovieListViewColumn.ColumnDataType.RecDate;
            // A reload resets sorting to RecDate ascending and clears every column's arrow.
            // Selection is cleared just before, since the rows are rebuilt.
            this.sortDirection = MovieListSorter.SortDirection.Ascend;
            ((GridView)Control_ListView_MovieList.View).Columns.ToList().ForEach(x => MovieListViewColumn.ResetSortDirectionArrow(x as MovieListViewColumn));

            // The progress type sets what the progress control displays.
            this.Control_ProgressControl_Progress.ProgressType = type;
            this.Control_ProgressControl_Progress.Visibility = Visibility.Visible;

            if (!needCancellation)
            {
                // The cancel button is hidden only when cancellation is not wanted. Otherwise it
                // keeps whatever visibility it already had.
                this.Control_ProgressControl_Progress.SetCancelButtonVisibility(Visibility.Hidden);
            }

            // Showing the grid also disables the root panel until ReloadWorkerCompleted hides it.
            this.Control_Grid_WindowDisable.Visibility = Visibility.Visible;

            // 進捗状態を報告し、キャンセル可能なBackgroundWorkerのセットを作る
            this.bgWorker = new BackgroundWorker();

            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;

            this.bgWorker.DoWork += this.ReloadWorker;
            this.bgWorker.ProgressChanged += this.BackgroundWorkerProgressChanged;
            this.bgWorker.RunWorkerCompleted += this.ReloadWorkerCompleted;

            // A null errCode sends two arguments, so ReloadWorker uses its own default error code.
            if (errCode != null)
            {
                this.bgWorker.RunWorkerAsync(new object[] { isSD, isLocal, errCode });
            }
            else
            {
                this.bgWorker.RunWorkerAsync(new object[] { isSD, isLocal });
            }
        }

        /// <summary>
        /// ダウンロードフォルダを指定する関数
        /// </summary>
        /// <returns>作業が成功したならTrue、失敗したならfalse</returns>
        private bool SelectDownloadFolder()
        {
            // ダウンロードフォルダ選択ダイアログ
            Forms.FolderBrowserDialog folderBrowserDialog = new Forms.FolderBrowserDialog();
            // The dialog opens at the current root when it exists, otherwise at My Computer.
            folderBrowserDialog.SelectedPath = (System.IO.Directory.Exists((Application.Current as App).DownloadRootFolderPath)
                ? (Application.Current as App).DownloadRootFolderPath : System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyComputer));
            folderBrowserDialog.Description = (String)((App)Application.Current).FindResource("Warning_DownloadFolder");
            folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;

            string savePath = (Application.Current as App).DownloadRootFolderPath;

            // 選択したならば、
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Choosing the same folder, compared without case, changes nothing and counts as
                // success.
                if (string.Compare((Application.Current as App).DownloadRootFolderPath, folderBrowserDialog.SelectedPath, true) == 0)
                {
                    return true;
                }

                // The new root is set before validation because HostDownloadFolderPath is derived
                // from it. Every failure path below restores the previous value.
                bool isValid = true;
                (Application.Current as App).DownloadRootFolderPath = folderBrowserDialog.SelectedPath;

                int belowDownloadRootFolderFilePathByte = Path.GetFileName((Application.Current as App).HostDownloadFolderPath).Length + MainWindow.BELOW_HOSTDIR_MAX_PATH;
                // Same checks as in Connect: the root must be non-empty, root length + 1 + host
                // name length + 71 must stay below MAX_PATH, and the host folder must pass
                // IsValidFolder.
                if (!string.IsNullOrEmpty((Application.Current as App).DownloadRootFolderPath)
                    && ((MAX_PATH) > (Application.Current as App).DownloadRootFolderPath.Length + (@"\".Length) + belowDownloadRootFolderFilePathByte)
                    && UtilFunction.IsValidFolder((Application.Current as App).HostDownloadFolderPath))
                {
                    try
                    {
                        // The host folder is created if needed. A creation exception is swallowed,
                        // and the existence check below catches it.
                        if (!Directory.Exists((Application.Current as App).HostDownloadFolderPath))
                        {
                            Directory.CreateDirectory((Application.Current as App).HostDownloadFolderPath);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    isValid = false;
                }

                // A failed check or a missing folder restores the old root, shows the error and
                // returns false. The registry is left unchanged.
                if (!isValid || !Directory.Exists((Application.Current as App).HostDownloadFolderPath))
                {
                    (Application.Current as App).DownloadRootFolderPath = savePath;

                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_DownloadFolderCreateFailed);

                    return false;
                }

                // 設定したパスをレジストリへ保存
                try
                {
                    // The registry is written only after the folder is confirmed. A write failure
                    // also restores the old root.
                    RegistryControlForVBAdminTools.WriteRegistryValue(MainWindow.PRESERVATIONDIR_SUB_KEY, MainWindow.PRESERVATIONDIR_KEY, folderBrowserDialog.SelectedPath, RegistryValueKind.String);
                }
                catch
                {
                    (Application.Current as App).DownloadRootFolderPath = savePath;

                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_DownloadFolderCreateFailed);

                    return false;
                }

                //ダウンロードフォルダ名の表示
                this.Control_TextBox_DownloadFolder.Text = (Application.Current as App).DownloadRootFolderPath;

                // ダウンロードディレクトリが変更されたので、状態を更新する
                this.ReloadFunction(ProgressControl.Type.UpdateDownloadStatus, false, true, true, null);

                return true;
            }

            // A cancelled dialog returns false and leaves everything unchanged.
            return false;
        }

        /// <summary>
        /// H264のムービー再生の状態変化を伝えるデリゲートの実態
        /// </summary>
        /// <param name="isPlay">これから再生動作に入ろうとしているならtrue、停止に移行しようとしているならfalse</param>
        private void PlayerStateChenged(bool isPlay)
        {
            // While playback runs, the list, the filter and the main operation panel are disabled,
            // so the selection cannot change under the player.
            if (isPlay == false)
            {
                this.Control_StackPanel_OperateControls1.IsEnabled = true;
                this.Control_StackPanel_MovieListAndFilter.IsEnabled = true;
            }
            else
            {
                this.Control_StackPanel_OperateControls1.IsEnabled = false;
                this.Control_StackPanel_MovieListAndFilter.IsEnabled = false;
            }
        }

        /// <summary>
        /// The player locks the H.264 checkbox through this handler while it must not be toggled.
        /// </summary>
        private void LockH264DecodeState(bool isLock)
        {
            this.Control_CheckBox_PlayH264.IsEnabled = !isLock;     // ロック中は無効にするので、条件反転
        }

        /// <summary>
        /// コントロールのサイズが変わった時に、ムービーリスト/操作コントロールのサイズを変更する
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">SizeChangedEventArgs</param>
        private void Control_UserControl_Filter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustMovieListHeight();
        }

        /// <summary>
        /// ムービーリストの高さを調整する
        /// 「タイトル領域」と絞込み部分を除き、残りをムービーリストに割り当てる
        /// </summary>
        private void AdjustMovieListHeight()
        {
            bool isUpdate = false;
            // The list border gets the player's height minus the list title and the filter with
            // its top margin. Example: 600 - 30 - 10 - 200 leaves 360.
            double remain = this.Control_UserControl_MoviePlayerControl.Height - this.Control_Border_MovieListTitle.ActualHeight - this.Control_UserControl_Filter.Margin.Top - this.Control_UserControl_Filter.ActualHeight;
            if (remain >= 0)
            {
                // Applied only when the remainder is not negative, so a tall filter never produces
                // a negative height.
                this.Control_Border_MovieList.Height = remain;

                // From the border height, the margins and heights of the button panels and the
                // download panel are subtracted. The rest becomes the list height, again only when
                // it is not negative.
                remain = this.Control_Border_MovieList.Height - this.Control_StackPanel_OperateControls2.Margin.Top
                                                                - this.Control_StackPanel_OperateControls2.ActualHeight
                                                                - this.Control_ListView_MovieList.Margin.Top
                                                                - this.Control_StackPanel_OperateControls3.Margin.Top
                                                                - this.Control_StackPanel_OperateControls3.ActualHeight
                                                                - this.Control_StackPanel_Download.Margin.Top
                                                                - this.Control_StackPanel_Download.Margin.Bottom
                                                                - this.Control_StackPanel_Download.ActualHeight;
                if (remain >= 0)
                {
                    isUpdate = (this.Control_ListView_MovieList.Height != remain);
                    this.Control_ListView_MovieList.Height = remain;
                }
            }

            // If the list height actually changed, the selected row is scrolled back into view.
            if (isUpdate && this.Control_ListView_MovieList.SelectedItems.Count > 0)
            {
                this.Control_ListView_MovieList.ScrollIntoView(this.Control_ListView_MovieList.SelectedItem);
            }
        }

        /// <summary>
        /// ウィンドウサイズ可変時のイベントハンドラ
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">SizeChangedEventArgs</param>
        private void Window_Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ムービー再生コントロールのサイズを再設定する
            int movieBoxWidth = (int)(this.ActualWidth - (this.Control_StackPanel_MovieListAndFilter.ActualWidth + this.Control_StackPanel_Root.Margin.Left + this.Control_StackPanel_Root.Margin.Right + this.Control_UserControl_MoviePlayerControl.Margin.Left + 16));
            // The player's box is the window size minus the neighbouring panels, their margins and
            // a fixed 16 horizontally. This height also subtracts the menu, the top operation
            // border, the panel margins and a fixed 40. Both values are truncated to int.
            int movieBoxHeight = (int)(this.ActualHeight - this.Control_Border_OperateControls1.Height - this.Control_Menu_Main.ActualHeight - this.Control_StackPanel_Root.Margin.Top - this.Control_StackPanel_Root.Margin.Bottom - this.Control_StackPanel_OperateControls2Root.Margin.Top - this.Control_StackPanel_OperateControls2Root.Margin.Bottom - 40);
            // The player is resized before the list height is adjusted, because
            // AdjustMovieListHeight reads the player's new height.
            this.Control_UserControl_MoviePlayerControl.SetControlSize(movieBoxWidth, movieBoxHeight);
            AdjustMovieListHeight();
        }

        /// <summary>
        /// ムービー再生コントロールのイメージが更新された際に呼ばれる処理
        /// </summary>
        private void ImageUpdated()
        {
            // A new image can change the player's size, so the whole layout is recalculated.
            this.Window_Main_SizeChanged(null, null);
        }

        /// <summary>
        /// 起動時、Networkの例外発生用関数
        /// </summary>
        /// <param name="exception">例外オブジェクト</param>
        private void NetworkExcept_StartUp(Exception exception)
        {
            // Used when connecting fails at startup. A web error without a specific mapping, or
            // any other exception, shows Warning_CouldNotConnect.
            RecordedVideoUtilityMessageBox.MessageCode messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_CouldNotConnect;
            if (exception is WebException)
            {
                if (((WebException)exception).Response is HttpWebResponse)
                {
                    switch (((HttpWebResponse)((WebException)exception).Response).StatusCode)
                    {
                        // Wrong credentials show the authentication warning, disable the panel and
                        // reopen the login overlay instead of ending with a message only.
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_CameraAuthentication;
                            RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, messageCode);
                            this.Control_StackPanel_Root.IsEnabled = false;

                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                this.Control_UserControl_LoginControl.Open();
                            }));
                            return;
                        // 402 keeps the default connection warning.
                        case HttpStatusCode.PaymentRequired:
                            break;
                        case HttpStatusCode.Forbidden:
                            messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_InsifficientPrivilege;
                            break;
                        case HttpStatusCode.OK:
                            // An OK response with the camera status prefix maps 501 to a restart
                            // request and 508 to insufficient privileges.
                            if (((WebException)exception).Message.StartsWith("Livescope-Status:"))
                            {
                                switch (((WebException)exception).Message.Substring(17, 3))
                                {
                                    case "501":
                                        messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                                        break;
                                    case "508":
                                        messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_InsifficientPrivilege;
                                        break;
                                }
                            }
                            break;
                    }
                }

                // A timeout overrides the mappings above.
                switch (((WebException)exception).Status)
                {
                    case WebExceptionStatus.Timeout:
                        messageCode = RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart;
                        break;
                }
            }

            RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, messageCode);
        }

        /// <summary>
        /// Network例外のメッセージ制御部
        /// </summary>
        /// <param name="exception">例外</param>
        private void NetworkExcept(Exception exception)
        {
            // 認証エラーは 401（LANv1）と 407（LANv2）なので考慮して条件追加する
            if (exception is WebException)
            {
                if (((WebException)exception).Response is HttpWebResponse)
                {
                    switch (((HttpWebResponse)((WebException)exception).Response).StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            (Application.Current as App).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_PasswordChanged);
                            return;
                        // A missing resource only shows a message and keeps the application
                        // running.
                        case HttpStatusCode.NotFound:
                            RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundSDData);
                            return;
                        case HttpStatusCode.OK:
                            if (((WebException)exception).Message.StartsWith("Livescope-Status:"))
                            {
                                switch (((WebException)exception).Message.Substring(17, 3))
                                {
                                    case "501":
                                    case "508":
                                        (Application.Current as App).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart);
                                        return;
                                }
                            }
                            break;
                    }
                }

                // The exact ExMem message for a missing file is also shown without shutting down.
                if (exception.Message == "Exmem : File Not Found")
                {
                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_NotFoundSDData);
                    return;
                }

                // A timeout asks for a restart and shuts down. Any remaining web error shuts down
                // with Error_Connection.
                switch (((WebException)exception).Status)
                {
                    case WebExceptionStatus.Timeout:
                        (Application.Current as App).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart);
                        return;
                }

                (Application.Current as App).ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode.Error_Connection);
            }
        }

        /// <summary>
        /// ACKを送信するバックグラウンドワーカーを起動（Enable）する
        /// </summary>
        public void StartAck()
        {
            // Passes the current ConnectionData as the worker argument, although
            // BackgroundAckWorker_DoWork reads the communicator from the App.
            this.backgroundAckWorker.RunWorkerAsync((Application.Current as App).ConnectionData);
        }

        /// <summary>
        /// ACK送信の実態
        /// </summary>
        /// <param name="sender">worker</param>
        /// <param name="e">非同期イベント引数</param>
        private void BackgroundAckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while (!worker.CancellationPending)
            {
                // Waits 50 seconds in one-second steps so cancellation is seen quickly, then sends
                // one ACK. A cancel that arrives during the wait still lets the ACK below run once
                // before the loop ends.
                for (int i = 0; i < 50; i++)   // 1秒毎にキャンセルを確認しながら50秒待ち、50秒間隔でACKを送信する
                {
                    if (worker.CancellationPending)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
                // The ACK is sent only while the application and its communicator exist.
                if (Application.Current != null && ((App)Application.Current).CameraCommunicator != null)
                {
                    ((App)Application.Current).CameraCommunicator.SendAck();
                }
            }
            // Marks the result as cancelled, so completion handlers can tell that this loop was
            // stopped rather than finished.
            e.Cancel = worker.CancellationPending;
        }

        /// <summary>
        /// ログインウィンドウが閉じられた時
        /// </summary>
        /// <param name="isOK">OKボタンならtrue</param>
        /// <param name="e">EventArgs</param>
        private void LoginWindowClosed(Boolean isOK, EventArgs e)
        {
            // The result is stored in a field because the timer callback reads it later.
            isLoginOK = isOK;
            if (this.loginControlTimer == null)
            {
                // The timer is created once and reused. Each callback first stops the timer, so
                // every close runs the handling below once, about 100 ms later, marshalled to the
                // UI thread.
                this.loginControlTimer = new Timer((obj) =>
                {
                    loginControlTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        //OKボタンの場合の処理
                        if (this.isLoginOK) 
                        {
                            //入力値チェック
                            if(this.Control_UserControl_LoginControl.IsProxyAuthVersion){
                                // Only the proxy-authentication version of the login control
                                // requires a numeric port from 1 to 65535. An invalid port shows a
                                // warning and reopens the login overlay.
                                int port = 0;
                                if (!int.TryParse(this.Control_UserControl_LoginControl.PortNumber, out port ) || port < 1 || 65535 < port ) {
                                    RecordedVideoUtilityMessageBox.ShowMessage((Application.Current as App).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Warning_CouldNotConnect);
                                    this.Control_UserControl_LoginControl.Open();
                                    return;
                                }
                            }

                            (Application.Current as App).ConnectionData = new ConnectionData()
                            {
                                HostName = this.Control_UserControl_LoginControl.HostName + (string.IsNullOrEmpty(this.Control_UserControl_LoginControl.PortNumber) ? string.Empty : ":" + this.Control_UserControl_LoginControl.PortNumber),
                                ConnectType = (this.Control_UserControl_LoginControl.IsUseSSL ? ConnectionData.ConnectionType.HTTPS : ConnectionData.ConnectionType.HTTP),
                                UserName = this.Control_UserControl_LoginControl.UserName,
                                Password = this.Control_UserControl_LoginControl.Password,
                                ProxyUserName = this.Control_UserControl_LoginControl.ProxyUserName,
                                ProxyPassword = this.Control_UserControl_LoginControl.ProxyPassword
                            };

                            (Application.Current as App).CameraCommunicator = new CameraCommunicator((Application.Current as App).ConnectionData);
                            // Connects with the entered data. A failure disables both menus and
                            // reopens the login overlay, since Connect has already shown its own
                            // message.
                            if (!this.Connect())
                            {
                                this.Control_MenuItem_Connect.IsEnabled = false;
                                this.Control_MenuItem_Disconnect.IsEnabled = false;

                                this.Control_UserControl_LoginControl.Open();
                                return;
                            }

                            // A successful login enables both Connect and Disconnect.
                            this.Control_MenuItem_Connect.IsEnabled = true;
                            this.Control_MenuItem_Disconnect.IsEnabled = true;

                            return;
                        }

                        // A cancelled login leaves only Connect available, the same state as after
                        // Disconnect.
                        this.Control_MenuItem_Connect.IsEnabled = true;
                        this.Control_MenuItem_Disconnect.IsEnabled = false;

                    }));
                });
            }

            // Arms the timer for 100 ms. The period is cancelled again by the callback.
            loginControlTimer.Change(100, 100);
        }

        /// <summary>
        /// メニュー　接続
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_MenuItem_Connect_Click(object sender, RoutedEventArgs e)
        {
            // Reconnecting always disconnects first, which saves the index and releases the camera
            // lock.
            this.Disconnect();

            this.Dispatcher.Invoke((Action)(() =>
            {
                // Connect stays disabled while the login overlay is open. LoginWindowClosed sets
                // it again.
                this.Control_MenuItem_Connect.IsEnabled = false;

                this.Control_UserControl_LoginControl.Open();
            }));
        }

        /// <summary>
        /// メニュー　切断
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_MenuItem_Disconnect_Click(object sender, RoutedEventArgs e)
        {
            // Disconnect saves the index, releases the lock and leaves only Connect enabled.
            this.Disconnect();
        }

        /// <summary>
        /// メニュー　終了
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_MenuItem_Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through Control_UserControl_Main_Closing, which refuses while any
            // progress overlay is visible.
            this.Close();
        }

        /// <summary>
        /// ヘルプ　RVUtilについて
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Control_MenuItem_About_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow();
            aboutWindow.Owner = ((App)Application.Current).MainWindow;
            aboutWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The About dialog is modal and centred on the main window.
            aboutWindow.ShowDialog();
        }

        private void Control_MenuItem_MessageDebug_Click(object sender, RoutedEventArgs e)
        {
            MessageDebugWindow debugWindow = new MessageDebugWindow();
            debugWindow.Owner = ((App)Application.Current).MainWindow;
            debugWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Reachable only after the message debug command-line argument has revealed the menu
            // item.
            debugWindow.ShowDialog();
        }

        /// <summary>
        /// プログレスバー表示時のメニュー　ファイルの有効制御
        /// </summary>
        /// <param name="sender">ProgressControl</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private void Control_ProgressControl_Progress_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The File menu is disabled while this progress control is visible.
            this.Control_MenuItem_File.IsEnabled = !(((ProgressControl)sender).Visibility == Visibility.Visible);
        }

        private void Control_UserControl_Main_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is refused while either progress control is visible, so a running worker
            // cannot be cut off by closing the window.
            e.Cancel = (Visibility)this.Control_ProgressControl_Progress.Visibility == Visibility.Visible ||
                       this.Control_ProgressControl_DownloadAndDeleteProgress.Visibility == Visibility.Visible;
        }
        #endregion

        #endregion

        /// <summary>
        /// Outcome passed to H264EnableEulaClosed. Cancel unchecks the box, and the other values
        /// leave it for the decoder load check.
        /// </summary>
        public enum EulaConfResult
        {
            Success,    //EULAを承諾してH.264再生機能を有効化した
            Cancel,     //H264ムービー再生オプション設定ボタン押下後のキャンセル押下処理
            Error       //EULAを承諾したがH.264機能を有効化できなかった
        }
    }
}
