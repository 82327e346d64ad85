/*
 * Camera operation panel that sends pan, tilt, zoom, backlight and admin-window adjustments
 * through one ControlCamera gate. The gate forwards a request to the CtrlCamera delegate only
 * while the control right is held. Camera information updates set the control-right flag, the
 * camera-number flag and the video series, then are passed on to each child control and to the
 * admin control. The resize button picks the next display size, resizes the view, tells the parent
 * through ScreenResize and asks for a new session through ChangeSession. If the session is
 * refused, the resize is rolled back. The admin control sits in a floating window whose opening
 * point is computed by a zero-interval dispatcher timer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.NetWork;
using static Selnevel.Common.NetWork.ConnectionData;
using System.Windows.Resources;
using System.Windows.Interop;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// CameraControl.xaml の相互作用ロジック
    /// </summary>
    public partial class CameraControl : UserControl
    {
        /// <summary>
        /// Returning false means the session change was refused, and ChangeVideoSize then restores
        /// the previous size.
        /// </summary>
        public delegate bool ChangeSessionDelegate(ControlSessionParameter sessionParam);
        /// <summary>
        /// Has the same shape as AdminControl.ControlCameraDelegate, so the private two-argument
        /// ControlCamera can be assigned to both.
        /// </summary>
        public delegate bool ControlCameraDelegate(bool isSync, ControlCameraParameter controlCameraParam);
        public delegate void ScreenLockDelegate(bool isLock);
        public delegate void ScreenResizeDelegate(int width, int height);

        /// <summary>
        /// 解像度変更Event
        /// </summary>
        public ChangeSessionDelegate ChangeSession;
        /// <summary>
        /// コントロールイベント
        /// </summary>
        public ControlCameraDelegate CtrlCamera;

        /// <summary>
        /// コントロールの操作権取得イベント
        /// </summary>
        public ControlRightControl.ClaimCameraControlRightDelegate ClaimControlRight
        {
            get
            {
                // Passes straight through to the control-right button. The button calls this
                // delegate on click only when its own ControlRight delegate is null.
                return Control_CommonControl_ControlRightCtrl.ClaimControlRight;
            }
            set
            {
                Control_CommonControl_ControlRightCtrl.ClaimControlRight = value;
            }
        }

        /// <summary>
        /// コントロールの操作権解放イベント
        /// </summary>
        public ControlRightControl.YieldCameraControlRightDelegate YieldControlRight
        {
            get
            {
                return Control_CommonControl_ControlRightCtrl.YieldControlRight;
            }
            set
            {
                Control_CommonControl_ControlRightCtrl.YieldControlRight = value;
            }
        }

        /// <summary>
        /// スクリーンロック操作を親画面で行うときに呼ばれるイベント
        /// </summary>
        public ScreenLockDelegate ScreenLock;

        /// <summary>
        /// スクリーンリサイズ操作を親画面で行うときに呼ばれるイベント
        /// </summary>
        public ScreenResizeDelegate ScreenResize;

        /// <summary>
        /// MessageBoxExオブジェクトを取得・設定します。
        /// </summary>
        public MessageBoxEx MsgBoxEx { get; set; }

        private CameraType camType;
        /// <summary>
        /// カメラタイプを取得・設定します。
        /// </summary>
        public CameraType CamType
        {
            get
            {
                return camType;
            }
            set
            {
                camType = value;

                // The mask comparison requires every SupportPTZ bit to be set. Otherwise pan,
                // tilt, zoom and the screen lock toggle are collapsed and give up their layout
                // space.
                if ((this.camType & CameraType.SupportPTZ) != CameraType.SupportPTZ)
                {
                    // カメラコントロールが存在しない場合はカメラコントロールをすべて非表示にする
                    this.Control_CommonControl_PanCtrl.Visibility = System.Windows.Visibility.Collapsed;
                    this.Control_CommonControl_TiltCtrl.Visibility = System.Windows.Visibility.Collapsed;
                    this.Control_CommonControl_ZoomCtrl.Visibility = System.Windows.Visibility.Collapsed;
                    this.Control_ToggleButton_ScreenLoc.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Forwarded so the admin control can decide whether the focus control is visible.
                this.adminControl.CamType = this.camType;
            }
        }

        /// <summary>
        /// カメラコントロールの操作権を保持しているか
        /// </summary>
        private bool isControlRight;
        /// <summary>
        /// Both the window and the admin control are created by field initializers, before the
        /// constructor runs. The constructor then makes adminControl the window's content.
        /// </summary>
        private FloatingWindow adminControlWindow = new FloatingWindow();
        private AdminControl adminControl = new AdminControl();
        /// <summary>
        /// 調整画面を開く座標
        /// </summary>
        private Point adminControlWindowOpenPoint = new Point(Double.NaN, Double.NaN);
        /// <summary>
        /// Used as a one-shot deferral: SetAdminControlPosition stops the timer on its first tick.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer adminControlWindowPositionTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// カメラコントロールの切替カメラが1以外かどうか
        /// </summary>
        private bool isCameraNumber1 = true;
        /// <summary>
        /// APIを利用したカメラ状態情報
        /// </summary>
        private string[] cameraInfoParameters ={"s.control",
                                               "c",
                                               "v.list"};
        /// <summary>
        /// APIを利用したカメラ状態情報のパラメータタイプ
        /// </summary>
        private Type[] cameraInfoParametersType ={ typeof(string), typeof(int), typeof(string) };

        /// <summary>
        ///  VideoSeriesType 格納用変数
        /// </summary>
        private ImageSizeForVBAdminTools.VideoSeriesType videoSeries;

        /// <summary>
        /// Values match the index order of cameraInfoParameters and cameraInfoParametersType.
        /// CameraInformationCompleted casts each array index to this enum, so the three must keep
        /// the same order.
        /// </summary>
        private enum CameraInfoParameter
        {
            ControlRight,
            CameraNumber,
            VideoList
        }

        public CameraControl()
        {
            this.InitializeComponent();

            // While this stays null, ClaimControlRightCompleted shows no warning.
            this.MsgBoxEx = null;

            // カメラコントロールを設定
            this.Control_CommonControl_ZoomCtrl.ControlZoom = new ZoomControl.ControlZoomDelegate(ControlCamera);
            // Pan, tilt, zoom and backlight use the one-argument overload, which always sends
            // isSync false. The admin control receives the two-argument overload, so its
            // sub-controls choose isSync themselves.
            this.Control_CommonControl_PanCtrl.ControlPan = new PanControl.ControlPanDelegate(ControlCamera);
            this.Control_CommonControl_TiltCtrl.ControlTilt = new TiltControl.ControlTiltDelegate(ControlCamera);
            this.Control_CommonControl_BacklightRevisionCtrl.ControlBacklightRevision = new BacklightRevisionControl.ControlBacklightRevisionDelegate(ControlCamera);
            this.adminControl.ControlCamera = ControlCamera;

            // 調整画面の初期化
            this.adminControlWindow.Title = (string)this.FindResource("Other_AdminControlWindowTitle");
            // Only the height is made resizable.
            this.adminControlWindow.IsResizableHeight = true;
            this.adminControlWindow.Content = this.adminControl;
            // 調整画面の系の開け閉めイベントを登録
            this.adminControlWindow.Closed += new FloatingWindow.ClosedDelegate(AdminSettingControls_CloseEvent);
            // Links the exposure combo box drop-down state to pausing the window's resize events.
            this.adminControl.ChangeComboBoxDropDownState = adminControlWindow.PauseResizingEvents;
            // 調整画面の位置調整用のタイマーを初期化
            this.adminControlWindowPositionTimer.Interval = TimeSpan.FromMilliseconds(0);
            // With a zero interval, the tick comes on a later dispatcher pass, after the current
            // work ends, so ActualWidth and ActualHeight can reflect the latest layout.
            this.adminControlWindowPositionTimer.Tick += new EventHandler(SetAdminControlPosition);
        }

        /// <summary>
        /// カメラコントロール操作権取得完了時の処理を行います。
        /// </summary>
        /// <param name="responseValue">"enabled(監視者のとき)"か"disabled"が返却されます。</param>
        public void ClaimControlRightCompleted(string responseValue)
        {
            // "enabled" is a substring check, so any response containing it counts as success. A
            // failure shows a warning only if MsgBoxEx has been set.
            if (!responseValue.Contains("enabled") && MsgBoxEx != null)
            {
                string msg = string.Empty;

                // メッセージを表示
                msg = (string)this.FindResource("Warning_CanNotGetCameraControlRight");
                // Dispatcher.Invoke runs the message box on the UI thread and blocks the calling
                // thread until the delegate returns.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MsgBoxEx.Show(msg, MessageBoxButton.OK, MessageBoxImage.Warning);
                }));
            }
        }

        /// <summary>
        /// コントロールの操作権の取得の通信に失敗した
        /// </summary>
        /// <param name="exception">失敗内容の例外</param>
        public void ControlRightExcept(Exception exception)
        {
            // 失敗の場合はコントロールの操作権が取得できていないものとして完了処理に渡す
            ClaimControlRightCompleted("disabled");
        }

        /// <summary>
        /// 各カメラ操作コントロールからイベントを受けてWV_HTTPに通信要求を行います。
        /// </summary>
        /// <param name="controlCameraParam">制御用パラメータセット</param>
        private void ControlCamera(ControlCameraParameter controlCameraParam)
        {
            // Always sends isSync false, and the result is discarded.
            ControlCamera(false, controlCameraParam);
        }

        /// <summary>
        /// 各カメラ操作コントロールからイベントを受けてWV_HTTPに通信要求を行います。
        /// </summary>
        /// <param name="isSync">0.1秒以上0.5秒以下の制御をするかどうか</param>
        /// <param name="controlCameraParam">制御用パラメータセット</param>
        /// <returns>要求実行結果/同じ制御を送信中なら現状継続</returns>
        private bool ControlCamera(bool isSync, ControlCameraParameter controlCameraParam)
        {
            // isControlRight comes from the last camera information, not from the claim response.
            // If any condition fails, nothing is sent and the method returns false.
            if (isControlRight && CtrlCamera != null && controlCameraParam != null)
            {
                //2台目以降の場合は、最初のカメラに戻す
                if (!isCameraNumber1)
                {
                    // Changes the caller's parameter object. For example, camera info with c=2
                    // sets isCameraNumber1 to false, so the request carries ChangeCameraNumber 1.
                    controlCameraParam.ChangeCameraNumber = 1;
                }
                return CtrlCamera(isSync, controlCameraParam);
            }
            return false;
        }

        /// <summary>
        /// 各カメラ操作コントロールからイベントを受けてカメラコントロール通信完了を通知します。
        /// </summary>
        /// <param name="controlCameraParam"></param>
        public void ControlCameraCompleted(ControlCameraParameter controlCameraParam)
        {
            // Only pan, tilt and zoom are told about completion. Backlight and the admin
            // sub-controls are not.
            this.Control_CommonControl_PanCtrl.ControlCameraCompleted(controlCameraParam);
            this.Control_CommonControl_TiltCtrl.ControlCameraCompleted(controlCameraParam);
            this.Control_CommonControl_ZoomCtrl.ControlCameraCompleted(controlCameraParam);
        }

        /// <summary>
        /// カメラ情報取得完了時の処理を行います。
        /// </summary>
        /// <param name="cameraInfo">カメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] operators;
            // The result array follows the order of cameraInfoParameters, and a null entry is
            // skipped. The operators output is not used here.
            Object[] ret = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out operators);
            for (int i = 0; i < ret.Length; i++)
            {
                if (ret[i] != null)
                {
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.ControlRight:
                            // Same substring rule as ClaimControlRightCompleted.
                            this.isControlRight = ((string)ret[i]).Contains("enabled");
                            break;
                        case CameraInfoParameter.CameraNumber:
                            // Unboxing, so the entry must be a boxed int, as the type array
                            // requests.
                            this.isCameraNumber1 = (int)ret[i] == 1;
                            break;
                        case CameraInfoParameter.VideoList:
                            // 720 is checked first, so a list containing both 1280x720 and
                            // 1280x960 gives HD720. A list with neither gives FullHD.
                            if (((String)ret[i]).Contains("jpg:1280x720"))
                            {
                                this.videoSeries = ImageSizeForVBAdminTools.VideoSeriesType.HD720;
                            }
                            else if (((String)ret[i]).Contains("jpg:1280x960"))
                            {
                                this.videoSeries = ImageSizeForVBAdminTools.VideoSeriesType.QUAD_VGA;
                            }
                            else
                            {
                                this.videoSeries = ImageSizeForVBAdminTools.VideoSeriesType.FullHD;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // Children are notified only after this control's own flags have been updated.
            this.Control_CommonControl_ControlRightCtrl.CameraInformationCompleted(cameraInfo);
            this.Control_CommonControl_PanCtrl.CameraInformationCompleted(cameraInfo);
            this.Control_CommonControl_TiltCtrl.CameraInformationCompleted(cameraInfo);
            this.Control_CommonControl_ZoomCtrl.CameraInformationCompleted(cameraInfo);
            this.Control_CommonControl_BacklightRevisionCtrl.CameraInformationCompleted(cameraInfo);
            this.adminControl.CameraInformationCompleted(cameraInfo);
        }

        #region カメラ映像画面サイズ変更

        /// <summary>
        /// カメラ映像の横幅を設定・取得します。
        /// </summary>
        [System.ComponentModel.DefaultValue(480)]
        public Double PanCtrlWidth
        {
            get
            {
                return this.Control_CommonControl_PanCtrl.Width;
            }
            set
            {
                this.Control_CommonControl_PanCtrl.Width = value;
                // The tilt bar's left margin is set to width minus 1, so it overlaps the pan bar
                // by one pixel. For example, width 480 gives a left margin of 479.
                this.Control_CommonControl_TiltCtrl.Margin = new Thickness(value - 1, this.Control_CommonControl_TiltCtrl.Margin.Top, this.Control_CommonControl_TiltCtrl.Margin.Right, this.Control_CommonControl_TiltCtrl.Margin.Bottom);
                this.Control_Rectangle_ViewerBase.Width = value;
            }
        }

        /// <summary>
        /// カメラ映像の縦幅を設定・取得します。
        /// </summary>
        [System.ComponentModel.DefaultValue(270)]
        public Double TiltCtrlHeight
        {
            get
            {
                return this.Control_CommonControl_TiltCtrl.Height;
            }
            set
            {
                this.Control_CommonControl_TiltCtrl.Height = value;
                // Same one-pixel overlap vertically: height 270 gives the pan bar a top margin of
                // 269.
                this.Control_CommonControl_PanCtrl.Margin = new Thickness(this.Control_CommonControl_PanCtrl.Margin.Left, value - 1,
                    this.Control_CommonControl_PanCtrl.Margin.Right, this.Control_CommonControl_PanCtrl.Margin.Bottom);
                // Zoom top margin = height − base + 37, where the base is 270 when
                // GetDefaultVideoSizeSet() is 0, and 240 otherwise. With base 270, height 540
                // gives 307, and height 270 gives 37.
                this.Control_CommonControl_ZoomCtrl.Margin = new Thickness(this.Control_CommonControl_ZoomCtrl.Margin.Left,
                    value - (DefaultVideoSizeSet.GetDefaultVideoSizeSet() == 0 ? 270 : 240) + 37,
                    this.Control_CommonControl_ZoomCtrl.Margin.Right, this.Control_CommonControl_ZoomCtrl.Margin.Bottom);
                this.Control_Rectangle_ViewerBase.Height = value;
            }
        }

        /// <summary>
        /// 画面サイズ変更ボタン(切替用)イベント設定
        /// </summary>
        private void Control_Button_ScreenResize_Click(object sender, RoutedEventArgs e)
        {
            // Without ChangeSession, the click does nothing. The button stays disabled until
            // ChangeSessionCompleted runs or a refusal rolls the change back. The timer Tag
            // records whether the window was open, so the window can be reopened at the new
            // position.
            if (this.ChangeSession != null)
            {
                // 画面サイズ切替を抑止
                this.Control_Button_ScreenResize.IsEnabled = false;

                // 画面サイズ切替処理を呼出
                ChangeVideoSize();

                // 設定画面の再描画（位置、大きさの調整）
                adminControlWindowPositionTimer.Tag = adminControlWindow.IsOpen;
                adminControlWindowPositionTimer.Start();
            }
        }

        /// <summary>
        /// 画面サイズ切替処理実行
        /// </summary>
        private void ChangeVideoSize()
        {
            // Toggles between two sizes for each mode. In FullSize mode, width 480 goes to 960x540
            // and any other width goes to 480x270. In the other mode, width 320 goes to 640x480
            // and any other width goes to 320x240. The width is truncated to int before the
            // comparison.
            if (this.ChangeSession != null)
            {
                Size size;
                // 画面サイズ切替
                if ((DefaultVideoSizeSet.DefaultVideoSize)DefaultVideoSizeSet.GetDefaultVideoSizeSet() == DefaultVideoSizeSet.DefaultVideoSize.FullSize)
                {
                    if ((int)this.PanCtrlWidth == 480)
                    {
                        // VGA
                        size = new Size(960, 540);
                    }
                    else
                    {
                        // QVGA
                        size = new Size(480, 270);
                    }
                }
                else
                {
                    if ((int)this.PanCtrlWidth == 320)
                    {
                        // VGA
                        size = new Size(640, 480);
                    }
                    else
                    {
                        // QVGA
                        size = new Size(320, 240);
                    }
                }

                // The display size is converted, using the video series, into the receive size
                // that the session requests. The view itself still uses size.
                Size recvSize = ImageSizeForVBAdminTools.GetRecvImageSize(size, this.videoSeries);

                // パラメータ設定
                ControlSessionParameter sessionParam = new ControlSessionParameter
                {
                    VidType = new VideoType
                    {
                        Width = (int)recvSize.Width,
                        Height = (int)recvSize.Height
                    }
                };

                // Captured before the change so a refusal can restore it.
                Size prevSize = new Size(this.PanCtrlWidth, this.TiltCtrlHeight);

                // 地図とカメラ映像の画面の大きさを変更
                this.PanCtrlWidth = size.Width;
                this.TiltCtrlHeight = size.Height;

                // 親画面側との整合性を取る
                if (this.ScreenResize != null)
                {
                    // The parent is told before the session request. On refusal, it receives a
                    // second call with the old size.
                    this.ScreenResize((int)size.Width, (int)size.Height);
                }

                // 解像度を変更して開き直し
                if (!this.ChangeSession(sessionParam))
                {
                    // Not accepted: restore the previous size and allow switching again.
                    this.PanCtrlWidth = prevSize.Width;
                    this.TiltCtrlHeight = prevSize.Height;
                    if (this.ScreenResize != null)
                    {
                        this.ScreenResize((int)prevSize.Width, (int)prevSize.Height);
                    }
                    // Re-enabled here only on refusal. On acceptance, the button stays disabled
                    // until ChangeSessionCompleted.
                    this.Control_Button_ScreenResize.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// 画面サイズを変更した際の完了処理を実行
        /// </summary>
        /// <param name="sessionInfo">セッション情報</param>
        public void ChangeSessionCompleted(SessionInformation sessionInfo)
        {
            // 画面サイズ切替処理可能にする
            this.Control_Button_ScreenResize.IsEnabled = true;
        }
        #endregion

        #region スクリーンロック操作
        /// <summary>
        /// スクリーンロックボタン(切替用)イベント設定
        /// </summary>
        private void Control_ToggleButton_ScreenLoc_Click(object sender, RoutedEventArgs e)
        {
            if (this.ScreenLock != null)
            {
                // Passes the toggle's new checked state to the parent.
                ScreenLock.Invoke((bool)this.Control_ToggleButton_ScreenLoc.IsChecked);
            }
        }
        #endregion

        #region カメラ映像画面上でのマウスホイール操作
        /// <summary>
        /// カメラ映像画面上でのマウスホイール操作でズームします。
        /// </summary>
        public void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Forwards only while zoom is visible. Handled is set even when zoom is hidden, so the
            // wheel never scrolls any parent element.
            if (this.Control_CommonControl_ZoomCtrl.Visibility == Visibility.Visible)
            {
                this.Control_CommonControl_ZoomCtrl.Control_Slider_Zoom_MouseWheel(sender, e);
            }
            // マウスホイールによる上位オブジェクトへのイベント伝播を抑止
            e.Handled = true;
        }
        #endregion

        #region 調整画面
        /// <summary>
        /// Opens at the point stored by the timer when one exists. Otherwise the window's default
        /// Open() is used.
        /// </summary>
        private void Control_ToggleButton_CameraSettingCtrl_Click(object sender, RoutedEventArgs e)
        {
            // 判定なしでClose() でも子ウインドウの位置が補正される不具合がありOpenしていなければCloseのみしない対応
            if (this.Control_ToggleButton_CameraSettingCtrl.IsChecked == true)
            {
                if (!Double.IsNaN(this.adminControlWindowOpenPoint.X) && !Double.IsNaN(this.adminControlWindowOpenPoint.Y))
                {
                    this.adminControlWindow.Open(this.adminControlWindowOpenPoint);
                }
                else
                {
                    this.adminControlWindow.Open();
                }
            }
            else
            {
                this.adminControlWindow.Close();
            }
        }

        /// <summary>
        /// 調整画面のクローズイベント情報
        /// </summary>
        private void AdminSettingControls_CloseEvent()
        {
            // 調整画面は閉じられた
            this.Control_ToggleButton_CameraSettingCtrl.IsChecked = false;
            // Reset to NaN, so the next manual open uses the default position until the timer
            // computes a new point.
            this.adminControlWindowOpenPoint = new Point(Double.NaN, Double.NaN);
        }

        public void CloseAdminControl()
        {
            this.adminControlWindow.Close();
        }

        /// <summary>
        /// 調整画面の初期表示位置を設定
        /// </summary>
        public void SetAdminControlFirstStatus(bool isOpen)
        {
            // The Tag carries the wanted open state into SetAdminControlPosition.
            this.adminControlWindowPositionTimer.Tag = isOpen;
            this.adminControlWindowPositionTimer.Start();
        }

        private void SetAdminControlPosition(object sender, EventArgs e)
        {
            // Stopped first so the handler runs once per Start.
            this.adminControlWindowPositionTimer.Stop();
            // The cast gives null when the Tag is unset or is not a bool, and then only the point
            // is updated.
            bool? isAdminWindowOpen = ((System.Windows.Threading.DispatcherTimer)sender).Tag as bool?;
            //横：左端+四角の横幅-(ボタン群の横幅＋調整ボタンの横幅半分)-調整画面の横幅
            double x = 4 + Control_StackPanel_CameraControl.Margin.Left + Control_StackPanel_CameraControl.ActualWidth - (this.Control_StackPanel_ZoomBacklightControlRightCtrl.ActualWidth + this.Control_StackPanel_ZoomBacklightControlRightCtrl.Margin.Left + this.Control_StackPanel_ZoomBacklightControlRightCtrl.Margin.Right + this.Control_ToggleButton_CameraSettingCtrl.Margin.Right + this.Control_ToggleButton_CameraSettingCtrl.Width / 2) - adminControl.TotalWidth;
            //縦：撮影サイズ下-（ボタン群の高さ＋調整ボタンの高さ半分）
            double y = 4 + Control_StackPanel_CameraControl.Margin.Top + Control_StackPanel_ScreenButton.Margin.Top + Control_StackPanel_ScreenButton.Margin.Bottom + Control_StackPanel_ScreenButton.ActualHeight + Control_StackPanel_PanTiltFocusShadeCtrl.ActualHeight - this.Control_ToggleButton_CameraSettingCtrl.Height / 2;

            // Truncated to int. For example, with a panel margin of 0, a panel width of 600, a
            // button group totalling 110 and a TotalWidth of 310: x = 4 + 0 + 600 − 110 − 310 =
            // 184.
            this.adminControlWindowOpenPoint = new Point((int)x, (int)y);

            if (isAdminWindowOpen.HasValue)
            {
                // Setting IsChecked from code does not raise Click, so the window is opened
                // explicitly here.
                this.Control_ToggleButton_CameraSettingCtrl.IsChecked = isAdminWindowOpen;
                if ((bool)isAdminWindowOpen)
                {
                    this.adminControlWindow.Open(this.adminControlWindowOpenPoint);
                }
            }
        }
        #endregion
    }
}
