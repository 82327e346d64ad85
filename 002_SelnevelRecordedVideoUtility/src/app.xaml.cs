/*
 * Runs the application-wide lifecycle. The constructor takes a named single-instance lock; if
 * another copy already holds it, this copy brings that copy's window to the front and shuts down.
 * Otherwise it registers power-mode handling, raises the HTTP connection limit and installs the
 * server certificate callback. Shared state (connection data, camera communicator, index manager,
 * download root, SSL flag) is exposed as public properties. Every fatal path (old framework,
 * resume from sleep, unhandled dispatcher exception) goes through ShowMessageAndShutdown, and exit
 * runs Disconnect, the decoder release and the lock release in that order.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Collections.Generic;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility.Tool;
using Selnevel.RecordedVideoUtility.Network;

namespace Selnevel.RecordedVideoUtility
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        //Bring window to front
        [DllImport("user32.dll")]
        static private extern bool SetForegroundWindow(IntPtr hWnd);

        //Application name
        private const string APP_NAME = "RecordedVideoUtility";

        //divide to same and Prev app
        private ExclusiveStartControl exclusiveStartControl = new ExclusiveStartControl();

        /// <summary>
        /// Set by the first ShowMessageAndShutdown call so that later calls, such as a second error
        /// raised while the first message is open, show nothing and do not shut down again.
        /// </summary>
        private bool isShowMessage = false;
        public MessageBoxEx MsgBoxEx
        {
            get;
            set;
        }

        public App()
        {
            // A zero interval makes the timer fire at the next dispatcher tick, so resume handling
            // runs on the thread that created the timer.
            resumeTimer.Interval = TimeSpan.FromMilliseconds(0);
            resumeTimer.Tick += new EventHandler(ResumeTimerEvent);
            // MessageBoxの初期化
            this.MsgBoxEx = new MessageBoxEx();

            // SSLチェックで接続を許可したかどうか
            this.IsSSLChecked = false;

            // 二重起動防止
            this.exclusiveStartControl.MutexName = APP_NAME;
            // Only the first instance registers the power handler, certificate callback and
            // IndexManager; a second instance skips all of this and ends at once.
            if (this.exclusiveStartControl.Start())
            {
                //Windowsの動作が解除された際のイベントを登録
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

                // 同時通信可能数を16に増加
                System.Net.ServicePointManager.DefaultConnectionLimit = 16;

                // サーバ証明書検証コールバックメソッドを登録
                System.Net.ServicePointManager.ServerCertificateValidationCallback = this.OnRemoteCertificateValidationCallback;

                // 各クラスの初期化
                this.ConnectionData       = null;
                // These start null; HostDownloadFolderPath returns an empty string until
                // ConnectionData is assigned.
                this.CameraCommunicator   = null;
                this.IndexMng             = new IndexManager();
            }
            else
            {
                // 前回起動していたプロセスをサーチする
                Process prevProcess = GetPreviousProcess();
                // MainWindowHandle is zero when the other process has no main window yet, in which
                // case this instance just shuts down without activating anything.
                if (prevProcess != null && prevProcess.MainWindowHandle != IntPtr.Zero)
                {
                    // 前回起動プロセスのウインドウを最前面に移動する
                    SetForegroundWindow(prevProcess.MainWindowHandle);
                }
                // 他のプロセスが実行中なら終了する
                this.Shutdown();
            }
        }


        /// <summary>
        /// Returns the first other process with the same process name and the same executable path,
        /// skipping the current process by Id, or null if none matches; two copies run from
        /// different folders are therefore not treated as the same app.
        /// </summary>
        private static Process GetPreviousProcess()
        {
            // 呼び出し元アセンブリのプロセスを取得
            Process currentProcess = Process.GetCurrentProcess();
            // 指定されたプロセス(プロセス名)に関連付けられているプロパティを格納
            Process[] same = Process.GetProcessesByName(currentProcess.ProcessName);
            // 配列内にあるプロセス数回、処理を行う
            foreach (Process p in same)
            {
                // 自分のプロセスと判定した場合は、スキップ
                if (p.Id == currentProcess.Id)
                {
                    continue;
                }
                // String.Compare here is case-sensitive, so paths that differ only in letter case
                // do not match.
                if (String.Compare(p.MainModule.FileName, currentProcess.MainModule.FileName) == 0)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// The caption is set before the framework check so the warning shown on failure already
        /// carries the application name.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // メッセージボックスのタイトルを設定
            MsgBoxEx.Caption = (string)this.FindResource("Other_ApplicationName");

            // .NET Framework3.5以上がインストールされているかを確認
            if (!CheckDotNetFrameworkVersion.IsInstalled3_5SP1Later())
            {
                // .NET Framework3.5以上がインストールされていない場合、ダイアログを表示し、アプリケーションを終了する。
                ShowMessageAndShutdown(RecordedVideoUtility.RecordedVideoUtilityMessageBox.MessageCode.Warning_NotInstalledDotNetFramework3_5);
            }
        }

        /// <summary>
        /// Disconnect runs before the H.264 decoder library is freed and before the single-instance
        /// lock is released.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            //Windowsの動作が解除された際のイベントを解放
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

            // Disconnect stays null until a caller assigns it, so exit works with no connection
            // set up.
            if( Disconnect != null )
            {
                Disconnect();
            }
            H264DeoderUtility.FreeDecLib();  // H.264 デコーダライブラリの解放
            this.exclusiveStartControl.End();
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    // Invoke is synchronous, so the disconnect finishes before this handler
                    // returns to the suspend notification; it is skipped when no main window
                    // exists.
                    Application.Current.Dispatcher.Invoke(new Action(delegate()
                    {
                        if (this.MainWindow != null && Disconnect != null )
                        {
                            Disconnect();
                        }
                    }), null);
                    break;
                case PowerModes.Resume:
                    // Resume is not handled here; the timer later shows the restart message and
                    // ends the application.
                    resumeTimer.Start();
                    break;
                case PowerModes.StatusChange:
                    break;
                default:
                    break;
            }
        }

        private void ResumeTimerEvent(object sender, EventArgs e)
        {
            // Stopping first makes the zero-interval timer fire only once per resume.
            resumeTimer.Stop();

            // 再起動を促すメッセージを表示する
            if (MainWindow != null)
            {
                MainWindow.IsEnabled = false;
                MainWindow.IsEnabled = true;
            }

            // If a fatal message has already been shown, this call does nothing because of the
            // isShowMessage guard.
            ShowMessageAndShutdown(RecordedVideoUtility.RecordedVideoUtilityMessageBox.MessageCode.Warning_UrgedRestart);

            // 再起動促進メッセージを出したときは以前のウィンドウにフォーカスするための考慮
            if (MainWindow != null)
            {
                MainWindow.IsEnabled = false;
                MainWindow.IsEnabled = true;
            }
        }

        /// <summary>
        /// WebException maps to the connection-error message and OutOfMemoryException to the memory
        /// message; any other exception shows the generic error with the full exception text as
        /// detail.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Action ShowMessageAndDisabled = delegate()
            {
                if (this.MainWindow != null)
                {
                    // メッセージボックス表示前に無効にして操作切られないようにしておく
                    this.MainWindow.IsEnabled = false;
                }

                if (e.Exception is WebException)
                {
                    // 通信エラーの場合
                    ShowMessageAndShutdown(RecordedVideoUtility.RecordedVideoUtilityMessageBox.MessageCode.Error_Connection);
                }
                else if (e.Exception is OutOfMemoryException)
                {
                    // メモリ不足エラーの場合
                    ShowMessageAndShutdown(RecordedVideoUtility.RecordedVideoUtilityMessageBox.MessageCode.Error_OutOfMemory);
                }
                else
                {
                    // 上記以外
                    ShowMessageAndShutdown(RecordedVideoUtility.RecordedVideoUtilityMessageBox.MessageCode.Error_Other, e.Exception.ToString());
                }
        
            };
            // The handler already runs on the dispatcher thread, so Invoke executes the delegate
            // directly and returns after it completes.
            this.Dispatcher.Invoke(ShowMessageAndDisabled);

            // メッセージ表示後、終了する。
            this.Shutdown();

            // Marking the exception handled stops WPF's default crash handling; shutdown has
            // already been requested above.
            e.Handled = true;
        }

        public delegate void DisconnectDelegate();
        /// <summary>
        /// Assigned outside this class; it is called on exit and on system suspend, and both call
        /// sites check it for null first.
        /// </summary>
        public DisconnectDelegate Disconnect;
        private DispatcherTimer resumeTimer = new DispatcherTimer();

        /// <summary>
        /// Holds the result of the most recent certificate decision; it is also set to true when a
        /// remembered certificate is accepted.
        /// </summary>
        public bool IsSSLChecked { get; set; }

        public bool IsShowOverWritingMessage
        {
            get;
            set;
        }

        public ConnectionData ConnectionData { get; set; }

        public CameraCommunicator CameraCommunicator { get; set; }

        public IndexManager IndexMng
        {
            get;
            set;
        }
        public string DownloadRootFolderPath
        {
            get;
            set;
        }

        /// <summary>
        /// Builds DownloadRootFolderPath plus one folder named after the host, with any port
        /// removed. Example: "camera.local:8080" does not parse as an IP address, splits into
        /// "camera.local" and "8080", and yields root\camera.local. It returns an empty string when
        /// the root folder, ConnectionData or HostName is missing.
        /// </summary>
        public string HostDownloadFolderPath
        {
            get
            {
                string hostDownloadFolderPath = string.Empty;

                if (!string.IsNullOrEmpty(DownloadRootFolderPath) && ConnectionData != null && !string.IsNullOrEmpty(ConnectionData.HostName))
                {
                    string hostName = string.Empty;
                    IPAddress ipAddr;
                    if (IPAddress.TryParse(ConnectionData.HostName, out ipAddr))
                    {
                        hostName = ipAddr.ToString();
                    }
                    else
                    {
                        // ConnectionData.HostName は ポート番号が付加されている(IPv4または、DNS名):ポート番号の可能性もあるので、":"でスプリットして先頭のみ(ポート番号のない値)を取出す
                        // 丁寧に見る場合は切出した部分が、IPv4 もしくは、DNS名かを見たほうがよいが、簡易的に行う(オプションダイアログ起動前の最終チェックでIPv4/DNSの検査は行っている)
                        string[] hostAndPort = ConnectionData.HostName.Split(new char[] { ':' });
                        // With at least one ':' the last segment is dropped as the port and the
                        // rest is joined with no separator; a name without ':' is kept as is.
                        hostName = hostAndPort.Length > 1 ? string.Join(string.Empty, hostAndPort, 0, hostAndPort.Length - 1) : ConnectionData.HostName;
                    }
                    // Characters invalid in file names, and then in paths, are removed so the
                    // result is a single folder name; colons in a parsed IPv6 address are stripped
                    // here too.
                    foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
                    {
                        hostName = hostName.Replace(invalidFileNameChar.ToString(), string.Empty);
                    }
                    foreach (char invalidPathChar in Path.GetInvalidPathChars())
                    {
                        hostName = hostName.Replace(invalidPathChar.ToString(), string.Empty);
                    }
                    hostDownloadFolderPath = Path.Combine(DownloadRootFolderPath, hostName);
                }

                return hostDownloadFolderPath;
            }
        }

        private delegate void ShowMessageAndDisabledDelegate(RecordedVideoUtilityMessageBox.MessageCode msgCode);
        public void ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode msgCode)
        {
            ShowMessageAndShutdown(msgCode, null);
        }
        /// <summary>
        /// A null errorInfo shows the plain message; a non-null value is shown as extra detail.
        /// </summary>
        public void ShowMessageAndShutdown(RecordedVideoUtilityMessageBox.MessageCode msgCode, string errorInfo)
        {
            Action ShowMessageAndDisabled = delegate()
            {
                if (this.MainWindow != null)
                {
                    // メッセージボックス表示前に無効にして操作切られないようにしておく
                    this.MainWindow.IsEnabled = false;
                }
                
                // After the message is dismissed, the H.264 EULA and all other open message boxes
                // are hidden before shutdown.
                if (MsgBoxEx != null)
                {
                    // エラー情報が指定されているかどうか
                    if (errorInfo == null)
                    {
                        // 通常のメッセージ表示
                        RecordedVideoUtilityMessageBox.ShowMessage(MsgBoxEx, msgCode);
                    }
                    else
                    {
                        // エラー情報が指定されている場合
                        RecordedVideoUtilityMessageBox.ShowMessageWithErrorInfo(MsgBoxEx, msgCode, errorInfo);
                    }

                    // H.264の EULA を閉じる
                    RecordedVideoUtilityMessageBox.HideH264EULA();

                    // すべて閉じる
                    this.MsgBoxEx.HideAll();
                }

            };

            // Dispatcher.Invoke is synchronous, so Shutdown is requested only after the message
            // delegate has returned.
            if (!this.isShowMessage)
            {
                this.isShowMessage = true;
                this.Dispatcher.Invoke(ShowMessageAndDisabled);

                //メッセージ表示後、終了する。
                this.Shutdown();
            }
        }

        #region cert

        /// <summary>
        /// With no SSL policy errors the connection is accepted. Otherwise a
        /// host-plus-certificate-hash key is checked against connectedList; a known key is accepted
        /// without prompting. An unknown key prompts the user on the UI thread, and a Yes answer
        /// accepts the connection and remembers the key for the rest of the run.
        /// </summary>
        private bool OnRemoteCertificateValidationCallback(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            //エラーがない場合はそのまま接続
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            string certificateKey = GetCertificateKey(ConnectionData.HostName, certificate);

            // 確認済みであれば処理しない
            foreach (string value in connectedList)
            {
                if ( value == certificateKey )
                {
                    return IsSSLChecked = true;
                }
            }

            // The callback can run on whatever thread makes the request, so the prompt is
            // marshalled to the dispatcher and this call waits for the answer.
            this.Dispatcher.Invoke(new Action(delegate()
            {
                IsSSLChecked = MessageBoxResult.Yes == RecordedVideoUtilityMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, RecordedVideoUtilityMessageBox.MessageCode.Error_ConnectionDestinationNotSafe);
            }), null);

            if( IsSSLChecked )
            {
                connectedList.Add(certificateKey);
            }

            return IsSSLChecked;
        }

        private static string GetCertificateKey(string hostName, System.Security.Cryptography.X509Certificates.X509Certificate certificate)
        {
            // A null certificate leaves the hash part empty, giving a key such as "camera.local|".
            return hostName + "|" + (certificate != null ? certificate.GetCertHashString() : string.Empty);
        }
        #endregion

        /// <summary>
        /// Keys accepted by the user during this run only; it is searched linearly and never
        /// cleared.
        /// </summary>
        List<string> connectedList = new List<string>();
    }
}
