/*
 * Shows a camera's JPEG video stream and turns clicks on the picture into pan and tilt requests
 * for that camera. Frames arrive as managed arrays or native buffers on the caller's thread, are
 * handed to the UI dispatcher, decoded and shown, and may force garbage collection every N frames
 * or every N seconds. A timer switches collection to every tenth frame once process virtual memory
 * passes 1073741824 bytes. Camera information results fill a CurrentCameraInformation cache whose
 * int.MinValue fields mean "not yet known". The cursor logic and the click handler read that
 * cache, and they call ControlCamera only when control right and pan/tilt limits are present.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Diagnostics;
using System.Collections.ObjectModel;

using Selnevel.Common.Tools;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// VideoControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VideoControl : UserControl
    {
        /// <summary>
        /// 現在のカメラ情報パラメータの定義
        /// </summary>
        private enum CameraInfoParameter : int
        {
            /// <summary>
            /// Each value is an index into both CAMERA_INFO_PARAM_LIST and
            /// cameraInfoParametersType, and CameraInformationCompleted casts its loop index to
            /// this enum, so all three must stay in the same order.
            /// </summary>
            ControlRight = 0,
            PanLimitMin = 1,
            PanLimitMax = 2,
            Pan = 3,
            TiltLimitMin = 4,
            TiltLimitMax = 5,
            Tilt = 6,
            ZoomLimitMin = 7,
            ZoomLimitMax = 8,
            Zoom = 9,
            IS = 10,
            DigitalPTZPanLimitMin = 11,
            DigitalPTZTiltLimitMin = 12
        }

        /// <summary>
        /// 現在のカメラ情報を保持するクラス
        /// </summary>
        private class CurrentCameraInformation
        {
            public bool IsControlRight { get; set; }
            public int PanMin { get; set; }
            public int PanMax { get; set; }
            public int Pan { get; set; }
            public int TiltMin { get; set; }
            public int TiltMax { get; set; }
            public int Tilt { get; set; }
            public int ZoomMin { get; set; }
            public int ZoomMax { get; set; }
            public int Zoom { get; set; }
            public ControlCameraParameter.ISType ISType { get; set; }

            /// <summary>
            /// True once at least one pan limit and at least one tilt limit are known; the current
            /// position is not needed. For example, PanMin = -17000 with PanMax still int.MinValue
            /// counts as a known pan limit.
            /// </summary>
            public bool IsEnablePT { get { return ((PanMin != int.MinValue || PanMax != int.MinValue) && (TiltMin != int.MinValue || TiltMax != int.MinValue)); } }
            /// <summary>
            /// Requires all nine numeric values, limits and current positions alike, but not
            /// ISType; the click handler uses this to choose absolute angles over a relative
            /// offset.
            /// </summary>
            public bool IsFill { get { return ((PanMin != int.MinValue) && (PanMax != int.MinValue) && (Pan != int.MinValue) &&
                                                (TiltMin != int.MinValue) && (TiltMax != int.MinValue) && (Tilt != int.MinValue) &&
                                                (ZoomMin != int.MinValue) && (ZoomMax != int.MinValue) && (Zoom != int.MinValue)); } }

            /// <summary>
            /// Every numeric field starts at int.MinValue as the "unknown" marker tested by
            /// IsEnablePT and IsFill, so a real value of int.MinValue could not be told apart.
            /// </summary>
            public CurrentCameraInformation()
            {
                this.IsControlRight = false;
                this.PanMin = int.MinValue;
                this.PanMax = int.MinValue;
                this.Pan = int.MinValue;
                this.TiltMin = int.MinValue;
                this.TiltMax = int.MinValue;
                this.Tilt = int.MinValue;
                this.ZoomMin = int.MinValue;
                this.ZoomMax = int.MinValue;
                this.Zoom = int.MinValue;
                this.ISType = ControlCameraParameter.ISType.none;
            }
        }

        /// <summary>
        /// Updated by CameraInformationCompleted and read by the cursor and click handlers; values
        /// persist between updates because a missing entry does not clear them.
        /// </summary>
        private CurrentCameraInformation currentCameraInfo = new CurrentCameraInformation();

        /// <summary>
        /// アプリケーションガベージコレクション強制実行
        /// </summary>
        public bool IsRunGC { get; set; }

        /// <summary>
        /// 画像表示/非表示
        /// </summary>
        public bool IsVisualizedImage
        {
            get { return (Control_Image_Video.Visibility == Visibility.Visible); }
            // Hidden keeps the image's layout space, so the control size does not change when the
            // picture is hidden.
            set { Control_Image_Video.Visibility = (value) ? Visibility.Visible : Visibility.Hidden; }
        }

        VideoControl.DisplayImageDelegate displayImage;
        /// <summary>
        /// When null, camera control is off entirely: the cursor never becomes a cross and clicks
        /// only reset it to an arrow.
        /// </summary>
        public VideoControl.ControlCameraDelegate ControlCamera;
        bool isScreenLock;

        const string REGISTRY_KEY_GC_INTERVAL_TIME = "GCIntervalTime";
        const string REGISTRY_KEY_GC_INTERVAL_FRAME = "GCIntervalFrame";
        /// <summary>
        /// gcIntervalFrame takes precedence over gcIntervalTime; when both are zero, no periodic
        /// collection runs even with IsRunGC set.
        /// </summary>
        int gcIntervalTime;
        int gcIntervalFrame;
        /// <summary>
        /// Cycles from 0 to gcIntervalFrame - 1 in DisplayJEPGImage; a collection runs each time it
        /// wraps back to 0.
        /// </summary>
        int frameCountForGC; 
        Stopwatch runGCStopWatch = new Stopwatch();

        Timer virtualMemorySizeCheckTimer;
        const int VIRTUAL_MEMORY_SIZE_CHECK_TIMER_PERIOD = 10000;
        const long THRESHOLD_VALUE_OF_VIRTUAL_MEMORY_SIZE = 1073741824L;
        Process processInfo = Process.GetCurrentProcess();

        String[] cameraInfoParameters;
        /// <summary>
        /// Keys requested from the camera, in CameraInfoParameter order. The last two contain a {0}
        /// placeholder, and the list is passed through
        /// DigitaiPTZStreamParameter.GetCameraInfoParameterList before it is used.
        /// </summary>
        readonly ReadOnlyCollection<string> CAMERA_INFO_PARAM_LIST = Array.AsReadOnly(new String[] { "s.control", "c.1.pan.limit.min", "c.1.pan.limit.max", "c.1.pan",
                                                                                                        "c.1.tilt.limit.min", "c.1.tilt.limit.max", "c.1.tilt",
                                                                                                        "c.1.zoom.limit.min", "c.1.zoom.limit.max", "c.1.zoom", "c.1.is",
                                                                                                        "w.{0}.pan.limit.min", "w.{0}.tilt.limit.min" });
        /// <summary>
        /// Expected type of each key, parallel to CAMERA_INFO_PARAM_LIST; the switch in
        /// CameraInformationCompleted casts the int entries directly, so a mismatch here would
        /// throw InvalidCastException there.
        /// </summary>
        System.Type[] cameraInfoParametersType = new System.Type[] { typeof(String), typeof(int), typeof(int), typeof(int),
                                                                        typeof(int), typeof(int), typeof(int),
                                                                        typeof(int), typeof(int), typeof(int), typeof(String) ,
                                                                        typeof(int), typeof(int) };

        public VideoControl()
        {
            InitializeComponent();
            // The callback runs on a thread-pool thread every 10 seconds. Once virtual memory
            // exceeds the threshold, it stops itself with Change(-1, -1) and forces collection
            // every 10 frames. It also clears the time interval and stops the stopwatch, so the
            // time branch no longer runs.
            this.virtualMemorySizeCheckTimer = new Timer(
                (obj) =>
                {
                    this.processInfo.Refresh();
                    if (this.processInfo.VirtualMemorySize64 > THRESHOLD_VALUE_OF_VIRTUAL_MEMORY_SIZE)
                    {
                        this.virtualMemorySizeCheckTimer.Change(-1, -1);
                        this.gcIntervalFrame = 10;
                        this.gcIntervalTime = 0;
                        this.runGCStopWatch.Stop();
                        IsRunGC = true;
                    }
                },
                null,
                VIRTUAL_MEMORY_SIZE_CHECK_TIMER_PERIOD,
                VIRTUAL_MEMORY_SIZE_CHECK_TIMER_PERIOD);

            // A frame interval read from the registry wins; the time interval is read only when
            // the frame value is missing or not an Int32.
            this.IsRunGC = true;
            Object regValue = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_GC_INTERVAL_FRAME);
            if (regValue != null && regValue is Int32)
            {
                this.gcIntervalFrame = (int)regValue;
            }
            else
            {
                regValue = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_GC_INTERVAL_TIME);
                if (regValue != null && regValue is Int32)
                {
                    this.gcIntervalTime = (int)regValue;
                }
            }
            // Created once so every BeginInvoke reuses the same delegate instance.
            this.displayImage = new DisplayImageDelegate(this.DisplayJEPGImage);
        }

        /// <summary>
        /// 映像取得完了処理
        /// </summary>
        /// <param name="jpegImageData">映像データ</param>
        public void VideoImageCompleted(byte[] jpegImageData)
        {
            // -1 stands for "no serial number"; the serial number is not used further on either
            // path.
            this.VideoImageCompleted(-1, jpegImageData);
        }

        public void VideoImageCompleted(IntPtr jpegImageData, int jpegDataSize)
        {
            this.VideoImageCompleted(-1, jpegImageData, jpegDataSize);
        }

        /// <summary>
        /// 映像取得完了処理
        /// </summary>
        /// <param name="serialNumber">通信シリアル番号</param>
        /// <param name="jpegImageData">映像データ</param>
        public void VideoImageCompleted(int serialNumber, byte[] jpegImageData)
        {
            // BeginInvoke queues the decode on the UI thread without waiting, so the producing
            // thread returns immediately; clearing the parameter only drops this local reference.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, this.displayImage, jpegImageData);
            jpegImageData = null;
        }

        public void VideoImageCompleted(int serialNumber, IntPtr jpegImageData, int jpegDataSize)
        {
            // A null pointer or a non-positive size is ignored; the buffer is then neither copied
            // nor freed.
            if (jpegImageData != System.IntPtr.Zero && jpegDataSize > 0)
            {
                byte[] managedData = new byte[jpegDataSize];
                // The data is copied into a managed array first, and only then is the native
                // buffer released with FreeCoTaskMem. The caller must therefore allocate it with
                // the COM task allocator and must not touch it after this call.
                System.Runtime.InteropServices.Marshal.Copy(jpegImageData, managedData, 0, jpegDataSize);
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(jpegImageData);
                jpegImageData = System.IntPtr.Zero;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, this.displayImage, managedData);
                managedData = null;
            }
        }

        /// <summary>
        /// 映像表示
        /// </summary>
        /// <param name="jpegImageData">JPEG画像データ</param>
        private void DisplayJEPGImage(byte[] jpegImageData)
        {
            // Any decode or display failure is swallowed, so a corrupt frame leaves the previous
            // picture on screen, and the collection logic below still runs.
            try
            {
                BitmapImage bmpImage = new BitmapImage();
                bmpImage.BeginInit();
                bmpImage.StreamSource = new System.IO.MemoryStream(jpegImageData);
                bmpImage.EndInit();
                // Freezing makes the bitmap unmodifiable, so WPF does not track it for changes.
                bmpImage.Freeze();
    
                Control_Image_Video.Source = bmpImage;
            }
            catch
            {}

            jpegImageData = null;
                
            if (this.IsRunGC)
            {
                if (this.gcIntervalFrame > 0)
                {
                    // With gcIntervalFrame = 10 the counter runs 1, 2, …, 9, 0, so a collection
                    // runs on every tenth frame.
                    if ((this.frameCountForGC = (this.frameCountForGC + 1) % this.gcIntervalFrame) == 0)
                    {
                        // Running Collect twice around WaitForPendingFinalizers also reclaims
                        // objects whose finalizers ran during the first pass.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                    }
                }
                else if (this.gcIntervalTime > 0)
                {
                    // The first frame only starts the stopwatch. With gcIntervalTime = 30, the
                    // first frame after 30 seconds have passed triggers a collection and restarts
                    // the timing.
                    if (this.runGCStopWatch.IsRunning == false)
                    {
                        this.runGCStopWatch.Start();
                    }
                    else if (this.runGCStopWatch.Elapsed.TotalSeconds > this.gcIntervalTime)
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        this.runGCStopWatch.Reset();
                        this.runGCStopWatch.Start();
                    }
                }
            }
        }

        /// <summary>
        /// カメラ情報取得完了処理
        /// </summary>
        /// <param name="cameraInfo">最新のカメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // Built only on the first call, from that call's cameraInfo; later calls reuse the
            // list even if a different cameraInfo is passed.
            if (this.cameraInfoParameters == null)
            {
                String[] parameterList = new String[this.CAMERA_INFO_PARAM_LIST.Count];
                this.CAMERA_INFO_PARAM_LIST.CopyTo(parameterList, 0);
                this.cameraInfoParameters = Selnevel.Common.Tools.DigitaiPTZStreamParameter.GetCameraInfoParameterList(cameraInfo, parameterList);
            }
            CameraInformation.CameraOperator[] operators;
            // The returned array lines up with cameraInfoParameters. A null entry means that value
            // was not available, and the cached value from earlier calls is kept.
            Object[] camInfoValueList = cameraInfo.GetLastCameraInformationArray(this.cameraInfoParameters, this.cameraInfoParametersType, out operators);
            for (int i = 0; i < camInfoValueList.Length; i++)
            {
                if (camInfoValueList[i] != null)
                {
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.ControlRight:
                            // Only the exact string "enabled" grants control right; any other
                            // value or a non-string clears it.
                            this.currentCameraInfo.IsControlRight = ((camInfoValueList[i] is String) && (((String)camInfoValueList[i]) == "enabled"));
                            // Runs ScreenLock synchronously on the UI thread with the current lock
                            // state, so the cursor reflects the new control right; this caller
                            // blocks until the UI thread has done it.
                            this.Dispatcher.Invoke(new ScreenLockControlDelegate(this.ScreenLock), this.isScreenLock);

                            break;
                        case CameraInfoParameter.PanLimitMin:
                            this.currentCameraInfo.PanMin = (int)camInfoValueList[i];
                            break;
                        case CameraInfoParameter.PanLimitMax:
                            this.currentCameraInfo.PanMax = (int)camInfoValueList[i];
                            break;
                        case CameraInfoParameter.Pan:
                            this.currentCameraInfo.Pan = (int)camInfoValueList[i];
                            break;
                        case CameraInfoParameter.TiltLimitMin:
                            this.currentCameraInfo.TiltMin = (int)camInfoValueList[i];
                            break;
                        case CameraInfoParameter.TiltLimitMax:
                            this.currentCameraInfo.TiltMax = (int)camInfoValueList[i];
                            break;
                        case CameraInfoParameter.Tilt:
                            this.currentCameraInfo.Tilt = (int)camInfoValueList[i];
                            break;
                        case CameraInfoParameter.ZoomLimitMin:
                            this.currentCameraInfo.ZoomMin = (int)camInfoValueList[i];
                            break;
                        case CameraInfoParameter.ZoomLimitMax:
                            this.currentCameraInfo.ZoomMax = (int)camInfoValueList[i];
                            break;
                        case CameraInfoParameter.Zoom:
                            this.currentCameraInfo.Zoom = (int)camInfoValueList[i];
                            break;
                        case CameraInfoParameter.IS:
                            // Parsing ignores case; an unrecognised or null value falls back to
                            // off rather than none.
                            try { this.currentCameraInfo.ISType = (ControlCameraParameter.ISType)Enum.Parse(typeof(ControlCameraParameter.ISType), (String)camInfoValueList[i], true); }
                            catch { this.currentCameraInfo.ISType = ControlCameraParameter.ISType.off; }
                            break;

                        // The digital PTZ minimums overwrite PanMin and TiltMin. Because they come
                        // later in the array, they win when both kinds of limit are returned.
                        case CameraInfoParameter.DigitalPTZPanLimitMin:
                            this.currentCameraInfo.PanMin = (int)camInfoValueList[i];
                            break;
                        case CameraInfoParameter.DigitalPTZTiltLimitMin:
                            this.currentCameraInfo.TiltMin = (int)camInfoValueList[i];
                            break;
                    }
                }
            }
        }
        
        /// <summary>
        /// 画面ロック
        /// </summary>
        public void ScreenLock(bool isLock)
        {
            this.isScreenLock = isLock;
            // The cross cursor needs a control delegate, control right, known pan/tilt limits and
            // the lock; if any is missing, the cursor becomes an arrow.
            if ((this.ControlCamera != null) && (this.currentCameraInfo.IsControlRight) && (this.currentCameraInfo.IsEnablePT) && (this.isScreenLock))
            {
                this.Cursor = Cursors.Cross;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// キーダウン処理
        /// </summary>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            // A held Ctrl key or the screen lock shows the cross cursor when control is possible;
            // otherwise the cursor is left unchanged.
            if ((this.ControlCamera != null) && (this.currentCameraInfo.IsControlRight) && (this.currentCameraInfo.IsEnablePT))
            {
                if (((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) > 0) ||
                     ((Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) > 0)||
                    (this.isScreenLock))
                {
                    this.Cursor = Cursors.Cross;
                }
            } 
        }

        /// <summary>
        /// キーアップ処理
        /// </summary>
        public void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Control right is not checked here; the arrow returns whenever neither Ctrl key is
            // held and the screen is not locked.
            if (((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == 0) &&
                ((Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == 0) &&
                (this.isScreenLock == false))
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 表示部にフォーカスが当たった時の処理
        /// </summary>
        public void OnGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // Clears a cross cursor left over from a Ctrl key released while the control lacked
            // focus, unless the screen is locked.
            if ((this.Cursor == Cursors.Cross) && 
                (Keyboard.IsKeyUp(Key.LeftCtrl)) && 
                (Keyboard.IsKeyUp(Key.RightCtrl)) &&
                (this.isScreenLock == false))
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 映像表示部マウスダウン時処理
        /// </summary>
        private void Control_CommonControl_VideoControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A left-button release sends a move request only under the same conditions that show
            // the cross cursor: Ctrl held or screen locked, plus control right and known limits.
            if ((this.ControlCamera != null) && (this.currentCameraInfo.IsControlRight) && (this.currentCameraInfo.IsEnablePT))
            {
                if (((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) > 0) ||
                     ((Keyboard.GetKeyStates(Key.RightCtrl) & KeyStates.Down) > 0) ||
                    (this.isScreenLock))
                {
                    // PTがイネーブルの場合のみ

                    ControlCameraParameter ctrlCamParam = new ControlCameraParameter();
                    // With every position and limit known, the click is turned into absolute
                    // angles; otherwise a relative offset from the image centre is sent.
                    if (this.currentCameraInfo.IsFill)
                    {
                        #region [ 通常の位置操作 ]

                        // The position is taken relative to the whole control, matching the
                        // ActualWidth and ActualHeight given to PTOnScreen.
                        Point ctrlPoint = e.GetPosition(this);

                        PTOnScreen panTiltOnScreen = new PTOnScreen((int)this.ActualWidth, (int)this.ActualHeight,
                                                                    this.currentCameraInfo.PanMin, this.currentCameraInfo.PanMax,
                                                                    this.currentCameraInfo.TiltMin, this.currentCameraInfo.TiltMax,
                                                                    this.currentCameraInfo.ZoomMin, this.currentCameraInfo.ZoomMax);
                        panTiltOnScreen.SetCamParam(this.currentCameraInfo.Pan, this.currentCameraInfo.Tilt, this.currentCameraInfo.Zoom, this.currentCameraInfo.ISType);
                        panTiltOnScreen.SetClickXY((int)ctrlPoint.X, (int)ctrlPoint.Y);

                        panTiltOnScreen.ConvertPixelsToDeg();
                        ctrlCamParam.Pan = panTiltOnScreen.GetAnglePan().ToString();

                        // Tilt is clamped to the range -9000 to 9000 before it is turned into
                        // text; pan is sent as returned.
                        ctrlCamParam.Tilt = Math.Max(-9000, Math.Min(9000, panTiltOnScreen.GetAngleTilt())).ToString();

                        #endregion
                    }
                    else
                    {
                        #region [ 中心からの比率での位置操作 ]

                        Point ctrlPoint = e.GetPosition(this.Control_Image_Video);
                        // The offset is scaled so each edge is ±100. For a 640-pixel-wide image, a
                        // click at x = 480 gives (480 - 320) * (100 / 320) = 50, sent as "v+50"; x
                        // = 0 gives "v-100".
                        int panDifference = (int)((ctrlPoint.X - (Control_Image_Video.RenderSize.Width / 2)) * (100d / (Control_Image_Video.RenderSize.Width / 2)));
                        // Negated so that up is positive. For a 480-pixel-high image, a click at y
                        // = 120 gives -((120 - 240) * (100 / 240)) = 50, that is "v+50".
                        int tiltDifference = -1 * (int)((ctrlPoint.Y - (Control_Image_Video.RenderSize.Height / 2)) * (100d / (Control_Image_Video.RenderSize.Height / 2)));
                        ctrlCamParam.Pan = "v" + (panDifference >= 0 ? "+" : "") + panDifference.ToString();
                        ctrlCamParam.Tilt = "v" + (tiltDifference >= 0 ? "+" : "") + tiltDifference.ToString();

                        #endregion
                    }

                    // The cursor stays a cross after sending, so further clicks can follow while
                    // the condition holds.
                    this.ControlCamera(ctrlCamParam);
                    this.Cursor = Cursors.Cross;

                    return;
                }
            }

            // Any click that does not send a request resets the cursor to an arrow.
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// 画面サイズ変更
        /// </summary>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public void ScreenResize(int width, int height)
        {
            // Sets the requested size only; the final layout still depends on the parent panel.
            this.Width = width;
            this.Height = height;
        }

        /// <summary>カメラ制御デリゲート</summary>
        public delegate bool ControlCameraDelegate(Selnevel.Common.NetWork.WVHttp.ControlCameraParameter controlCameraParam);
        /// <summary>イメージ表示デリゲート</summary>
        private delegate void DisplayImageDelegate(byte[] jpegImageData);
        /// <summary>画面ロックデリゲート</summary>
        private delegate void ScreenLockControlDelegate(bool isLock);
    }
    
}
