/*
 * Shows the camera's JPEG frames in a WPF Image and turns a left click into a pan/tilt command
 * sent through the ControlCamera delegate. A click moves the camera only while Ctrl is held or the
 * screen lock is on. Frames arrive on the communication thread through VideoImageCompleted and are
 * passed to the dispatcher, where each decode may also force a garbage collection, either every N
 * frames or every N seconds as read from the registry. A thread-pool timer watches the process's
 * virtual memory and, above 1 GiB, switches to collecting every 10 frames.
 * CameraInformationCompleted must run before clicks can move the camera, because it sets the
 * control-right, pan and tilt flags that the cursor and click handlers test.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Selnevel.SXGATools.Common.NetWork.WVHttp;
using Selnevel.SXGATools.Common.Tools;

namespace Selnevel.SXGATools.Common.Control
{
    /// <summary>
    /// VideoControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VideoControl : UserControl
    {
        /// <summary>
        /// Registry value names read in the constructor; the frame interval takes priority and the
        /// time interval is read only when no usable frame value exists.
        /// </summary>
        private const string REGISTRY_KEY_GC_INTERVAL_TIME = "GCIntervalTime";
        private const string REGISTRY_KEY_GC_INTERVAL_FRAME = "GCIntervalFrame";

        /// <summary>
        /// Period in milliseconds: the first check runs 10 seconds after construction, then every
        /// 10 seconds.
        /// </summary>
        private const int VIRTUAL_MEMORY_SIZE_CHECK_TIMER_PERIOD = 10000;
        /// <summary>
        /// 1073741824 bytes is 2^30, i.e. 1 GiB of virtual memory.
        /// </summary>
        private const long THRESHOLD_VALUE_OF_VIRTUAL_MEMORY_SIZE = 1073741824;

        // カメラにコントロールコマンドを送る為のデリゲート型.
        public delegate bool ControlCameraDelegate(ControlCameraParameter controlCameraParam);

        // スクリーン画像の描画処理デリゲート型.
        private delegate void DisplayImageDelegate(byte[] jpegImageData);

        // カメラに情報取得コマンドを送る為のデリゲート型.
        public delegate object[] GetLastCameraInformationArrayDelegate(CameraInformation cameraInfo, string[] parameter, Type[] type, out CameraInformation.CameraOperator[] camOperators);

        // スクリーンロック処理のデリゲート型.
        private delegate void ScreenLockControlDelegate(bool isLock);

        // スクリーン画像の描画処理デリゲート.
        private DisplayImageDelegate displayImage;

        // カメラにコントロールコマンドを送る為のデリゲート.
        public ControlCameraDelegate ControlCamera;

        // カメラに情報取得コマンドを送る為のデリゲート.
        public GetLastCameraInformationArrayDelegate GetLastCameraInformationArray;

        // カメラ操作権.
        private bool isControlRight = false;

        // パンチルトが可能か.
        private bool isPanEnable = false;
        /// <summary>
        /// Both flags start false and are only ever set to true, in CameraInformationCompleted,
        /// when the camera returns a minimum limit for that axis.
        /// </summary>
        private bool isTiltEnable = false;

        // 画面をダブルクリックしてロックしたか.
        private bool isScreenLock = false;

        // GCを実行する時間間隔(秒)とフレーム間隔.
        private int gcIntervalTime;
        /// <summary>
        /// A positive gcIntervalFrame wins over gcIntervalTime in DisplayJEPGImage; when both are
        /// 0, no forced collection runs.
        /// </summary>
        private int gcIntervalFrame;
        /// <summary>
        /// Cycles from 0 to gcIntervalFrame - 1; a collection runs each time it wraps back to 0.
        /// </summary>
        private int frameCountForGC;

        // 仮想メモリーサイズをチェックするタイマー.
        private Timer virtualMemorySizeCheckTimer;

        // カメラ情報取得ラベルはパンチルトの最低値の状態を知りたいため、必要なパラメータ.
        // パラメータのスペルに誤りがあるとカメラから不正終了のエラーを戻しますので、且パンの最小限界値とチルトの最小限界値が判れば良い為、ご注意下さい.
        private string[] cameraInfoParameters = { "s.control", "c.1.pan.limit.min", "c.1.tilt.limit.min" };
        /// <summary>
        /// Paired by index with cameraInfoParameters, so both arrays must keep the same order and
        /// length.
        /// </summary>
        private Type[] cameraInfoParametersType = { typeof(string), typeof(int), typeof(int) };
        /// <summary>
        /// Each member's ordinal is the array index it reads, because CameraInformationCompleted
        /// casts the loop index to this enum; reordering either list breaks the mapping.
        /// </summary>
        private enum CameraInfoParameter { ControlRight, PanLimitMin, TiltLimitMin }

        // 時間間隔によるGC用のストップウォッチ.
        private Stopwatch runGCStopWatch = new Stopwatch();

        // 自プロセスの情報.
        private Process processInfo = Process.GetCurrentProcess();

        // VideoControlの初期化
        public VideoControl()
        {
            InitializeComponent();

            // 仮想メモリーサイズをチェックするタイマーを初期化
            virtualMemorySizeCheckTimer = new Timer(VirtualMemorySizeCheckTimerCallback, null, VIRTUAL_MEMORY_SIZE_CHECK_TIMER_PERIOD, VIRTUAL_MEMORY_SIZE_CHECK_TIMER_PERIOD);

            // A value that is missing or not an int counts as absent, which falls through to the
            // time-based setting.
            object gcIntervalFrameObj = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_GC_INTERVAL_FRAME);

            if (gcIntervalFrameObj != null && gcIntervalFrameObj is int)
            {
                this.gcIntervalFrame = (int)gcIntervalFrameObj;
            }
            else
            {
                object gcIntervalTimeObj = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_GC_INTERVAL_TIME);

                if (gcIntervalTimeObj != null && gcIntervalTimeObj is int)
                {
                    // レジストリの値がない、またはフレーム数の値が間違っている場合は、時間間隔によるGCを行う.
                    this.gcIntervalTime = (int)gcIntervalTimeObj;
                }
            }

            // JPEG画像を描画するデリゲートを初期化
            displayImage = new DisplayImageDelegate(DisplayJEPGImage);
        }

        // 仮想メモリーサイズが閾値を超えた場合、タイマーを止めてフレーム間隔によるGCに切り替える.
        private void VirtualMemorySizeCheckTimerCallback(object state)
        {
            // Process caches its property values until Refresh is called, so without this the size
            // would never change between checks.
            processInfo.Refresh();

            if (processInfo.VirtualMemorySize64 > THRESHOLD_VALUE_OF_VIRTUAL_MEMORY_SIZE)
            {
                // Stops the timer for good; the switch to frame-based collection is one-way for
                // the life of the control.
                virtualMemorySizeCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
                // Zeroing the time interval and stopping the stopwatch makes the frame branch the
                // only one that runs from now on.
                gcIntervalFrame = 10;
                gcIntervalTime = 0;
                runGCStopWatch.Stop();
            }
        }

        // CameraImageReceiverが持つ画像更新のイベントを受け取る関数
        // この関数は画面通信専用のスレッドから直接コールバックされるので、
        // Windowsで操作確認中の画面を書き換えるためには、ディスパッチャーを使って処理を移す.
        public void VideoImageCompleted(byte[] jpegImageData)
        {
            // jpeg画像を表示するデリゲートを呼び出す.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, displayImage, jpegImageData);
        }

        // スクリーン画像の描画処理.
        private void DisplayJEPGImage(byte[] jpegImageData)
        {
            // jpeg画像を画像描画コントロールImageのソースに代入定義する.
            try
            {
                // A frame that fails to decode is swallowed by the empty catch, so the previous
                // image stays on screen while the GC counting below still advances.
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new System.IO.MemoryStream(jpegImageData);
                bitmapImage.EndInit();
                this.Control_Image_Video.Source = bitmapImage;
            }
            catch { }

            // Example with gcIntervalFrame = 10: the counter runs 1, 2 … 9, and the tenth frame
            // gives 10 % 10 = 0, so every tenth frame triggers a collection.
            if (gcIntervalFrame > 0)
            {
                // 画像取得の間隔フレームを基準にして、通信終了時にガベージコレクション(GC)を実行する
                if ((frameCountForGC = ++frameCountForGC % gcIntervalFrame) == 0)
                {
                    // Collect, wait for finalizers, then collect again, so objects released by
                    // finalizers are reclaimed in the same pass.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
            else if (gcIntervalTime > 0)
            {
                // 時間間隔を基準にして、通信終了時にガベージコレクション(GC)を実行する
                if (!runGCStopWatch.IsRunning)
                {
                    // The first frame only starts the stopwatch; with gcIntervalTime = 30, the
                    // first frame that arrives after more than 30 seconds collects and restarts
                    // the count.
                    runGCStopWatch.Start();
                }
                else
                {
                    if (runGCStopWatch.Elapsed.TotalSeconds > gcIntervalTime)
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        runGCStopWatch.Reset();
                        runGCStopWatch.Start();
                    }
                }
            }
        }

        // CameraInformationCompleted
        // カメラ情報取得結果を受け取る関数.
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // If no delegate is assigned, nothing is read, the flags stay false, and clicks never
            // move the camera.
            if (this.GetLastCameraInformationArray != null)
            {
                CameraInformation.CameraOperator[] cameraOperators;

                // 指定したパラメータを抜け出し、CGIを要請する時に限界点の値を取得できない操作ユニットをView（使えない状態）にして、出来るパラメータを使用状態（操作可能のイネイブル）にする.
                object[] currentParamValue = this.GetLastCameraInformationArray(cameraInfo, this.cameraInfoParameters, this.cameraInfoParametersType, out cameraOperators);

                // A null entry means no value came back for that parameter and leaves its flag
                // unchanged.
                for (int i = 0; i < currentParamValue.Length; i++)
                {
                    // 指定したパラメータ値による処理.
                    if (currentParamValue[i] != null)
                    {
                        switch ((CameraInfoParameter)i)
                        {
                            case CameraInfoParameter.ControlRight:
                                // パラメータの値は文字列型だが、不備の為に一応判定する.
                                if (currentParamValue[i] is string && (string)currentParamValue[i] == "enabled")
                                {
                                    // Only the exact string "enabled" grants the control right;
                                    // any other value revokes it.
                                    isControlRight = true;
                                }
                                else
                                {
                                    isControlRight = false;
                                }

                                // カメラスクリーンの画面中心に十字をスクリーンロックを行う.
                                this.Dispatcher.Invoke(new ScreenLockControlDelegate(ScreenLock), this.isScreenLock);
                                break;
                            case CameraInfoParameter.PanLimitMin:
                                // Only whether a minimum limit was returned matters; the value
                                // itself is not used.
                                isPanEnable = true;
                                break;
                            case CameraInfoParameter.TiltLimitMin:
                                isTiltEnable = true;
                                break;
                        }
                    }
                }
            }
        }

        // ScreenLock
        // カメラスクリーンの画面中心に十字をスクリンロック.
        public void ScreenLock(bool isLock)
        {
            // The lock state is stored even when the other conditions fail, so a later call can
            // show the cross once the rights arrive.
            this.isScreenLock = isLock;

            // カメラをパンチルトで操作する権利がある場合.
            if (this.ControlCamera != null && this.isControlRight && this.isPanEnable && this.isTiltEnable && isScreenLock)
            {
                // カーソルを十字にする.
                this.Cursor = Cursors.Cross;
            }
            else
            {
                // カーソルを標準にする.
                this.Cursor = Cursors.Arrow;
            }
        }

        // OnKeyDown
        // カメラスクリーンでキーが押されたとき実行.
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            // カメラをパンチルトで操作する権利がある場合.
            if (this.ControlCamera != null && this.isControlRight && this.isPanEnable && this.isTiltEnable)
            {
                // Ctrlキーが押されているとき、または画面ロック中のとき.
                if (((byte)Keyboard.GetKeyStates(Key.LeftCtrl) & (byte)KeyStates.Down) > 0 || ((byte)Keyboard.GetKeyStates(Key.RightCtrl) & (byte)KeyStates.Down) > 0 || isScreenLock)
                {
                    // カーソルを十字にする.
                    this.Cursor = Cursors.Cross;
                }
            }
        }

        // OnKeyUp
        // Ctrlキーが押されていない時の処理.
        public void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Ctrlキーが押されておらず、画面ロック中でもないとき.
            if (((byte)Keyboard.GetKeyStates(Key.LeftCtrl) & (byte)KeyStates.Down) == 0 && ((byte)Keyboard.GetKeyStates(Key.RightCtrl) & (byte)KeyStates.Down) == 0 && !isScreenLock)
            {
                // カーソルを標準にする.
                this.Cursor = Cursors.Arrow;
            }
        }

        // OnKeyboardFocus(主にフォーカス失った場合への対応)
        public void OnGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // カーソルが標準ではない(十字の状態)且Ctrlキーが押されていない場合、カーソルを標準に戻す.
            if (this.Cursor == Cursors.Cross && Keyboard.IsKeyUp(Key.LeftCtrl) && Keyboard.IsKeyUp(Key.RightCtrl) && !isScreenLock)
            {
                // Focus regained after Ctrl was released elsewhere would otherwise leave the cross
                // cursor showing, because OnKeyUp never ran here.
                this.Cursor = Cursors.Arrow;
            }
        }

        // Control_CommonControl_VideoControl_PreviewMouseLeftButtonDown
        // マウスの左ボタンが押されたとき実行.
        private void Control_CommonControl_VideoControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // カメラをパンチルトで操作する権利がある場合.
            if (this.ControlCamera != null && this.isControlRight && this.isPanEnable && this.isTiltEnable)
            {
                // Ctrlキーが押されている場合、または画面ロック中の場合.
                if (((byte)Keyboard.GetKeyStates(Key.LeftCtrl) & (byte)KeyStates.Down) > 0 || ((byte)Keyboard.GetKeyStates(Key.RightCtrl) & (byte)KeyStates.Down) > 0 || isScreenLock)
                {
                    // 現在、マウスの位置と画面中心との位置のズレを求める.
                    Point currentPoint = e.GetPosition(this.Control_Image_Video);
                    // Maps the click to -100 … +100 across the image width. Example with width 640
                    // and X = 480: (480 - 320) * (100 / 320) = 50.
                    int panValue = (int)((currentPoint.X - this.Control_Image_Video.RenderSize.Width / 2) * (100 / (this.Control_Image_Video.RenderSize.Width / 2)));
                    // Negated because screen Y grows downward, so clicks above centre tilt up.
                    // Example with height 480 and Y = 120: (120 - 240) * (100 / 240) = -50, giving
                    // +50.
                    int tiltValue = -(int)((currentPoint.Y - this.Control_Image_Video.RenderSize.Height / 2) * (100 / (this.Control_Image_Video.RenderSize.Height / 2)));

                    // カメラ駆動用パラメータを宣言する.
                    ControlCameraParameter controlCameraParam = new ControlCameraParameter();

                    // カーソルを十字にする.
                    this.Cursor = Cursors.Cross;

                    // パンとチルト用のパラメータをカメラ駆動用パラメータに入れる.
                    controlCameraParam.Pan = "v" + (panValue >= 0 ? "+" : "") + panValue;
                    // Non-negative values get an explicit plus, so 0 becomes "v+0" and -30 stays
                    // "v-30".
                    controlCameraParam.Tilt = "v" + (tiltValue >= 0 ? "+" : "") + tiltValue;

                    // クリックした箇所の値を持っているパンとチルトのパラメータをカメラに送信する.
                    this.ControlCamera(controlCameraParam);
                }
                else
                {
                    // カーソルを標準にする.
                    this.Cursor = Cursors.Arrow;
                }
            }
            else
            {
                // カーソルを標準にする.
                this.Cursor = Cursors.Arrow;
            }
        }

        // スクリーンリサイズの処理.
        public void ScreenResize(int width, int height)
        {
            // Sets the requested size only; the click mapping reads RenderSize, which follows
            // after the next layout pass.
            this.Control_Image_Video.Width = width;
            this.Control_Image_Video.Height = height;
        }
    }
}
