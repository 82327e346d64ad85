/*
 * Drives a single backlight compensation button from polled camera information.
 * CameraInformationCompleted reads five camera parameters, updates a cached flag for each value
 * that is present, and then refreshes the button on the UI thread. SetControlStatus enables the
 * button only when control access applies, compensation is supported, exposure is automatic and
 * shade correction is not automatic; it also picks an on or off style from the cached brightness.
 * Clicking the button flips the style and sends a brightness value through the
 * ControlBacklightRevision delegate. Changes to either dependency property also rerun
 * SetControlStatus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// 逆光補正ボタンコンポーネント
    /// </summary>
    public partial class BacklightRevisionControl : System.Windows.Controls.UserControl
    {
        #region 列挙型
        /// <summary>
        /// 取得するカメラ情報
        /// </summary>
        private enum CameraInfoParameter
        {
            /// <summary>
            /// Control right
            /// </summary>
            ControlRight = 0,

            /// <summary>
            /// 露出設定
            /// </summary>
            Exp,

            /// <summary>
            /// AutoExposureモードのときの最大輝度値
            /// </summary>
            BrightnessMax,

            /// <summary>
            /// AutoExposureモードのときの輝度値
            /// </summary>
            Brightness,

            /// <summary>
            /// シェード補正の有効/無効
            /// </summary>
            Shade
        }
        #endregion

        #region デリゲート
        /// <summary>
        /// 逆光補正変更デリゲート
        /// </summary>
        /// <param name="controlCameraParam">逆光補正用カメラパラメータ</param>
        public delegate void ControlBacklightRevisionDelegate(
            Selnevel.Common.NetWork.WVHttp.ControlCameraParameter controlCameraParam
        );

        /// <summary>
        /// Left null by this class; the click handler sends nothing unless a handler is assigned.
        /// </summary>
        public ControlBacklightRevisionDelegate ControlBacklightRevision;
        #endregion

        /// <summary>
        /// Cached camera state; each flag changes only when its parameter comes back non-null, so
        /// an absent value keeps the previous setting.
        /// </summary>
        private bool isControlRight = false;
        private bool isExposureModeAuto = false;
        private bool isEnableBacklightRevision = false;
        private bool isBackLightOn = false;
        /// <summary>
        /// Resolved once in the constructor; the click handler compares the current Style against
        /// these exact instances to tell on from off.
        /// </summary>
        private System.Windows.Style backLightOnButton;
        private System.Windows.Style backLightOffButton;

        // シェード補正 自動補正/手動補正
        private bool isShadeCorrectionModeAuto = false;

        /// <summary>
        /// Order must match CameraInfoParameter and cameraInfoParametersType, because the returned
        /// values are read by casting the enum to an array index.
        /// </summary>
        private string[] cameraInfoParameters =
        {
            "s.control",                       // Control right
            "c.1.exp",                         // 露出設定
            "c.1.ae.brightness.max",           // AutoExposureモードのときの最大輝度値
            "c.1.ae.brightness",               // AutoExposureモードのときの輝度値
            "c.1.shade"                        // シェード補正の有効/無効
        };

        /// <summary>
        /// Each entry decides the cast used in CameraInformationCompleted: string entries are cast
        /// to string and int entries are unboxed as int, so changing a type here without changing
        /// that code breaks the cast.
        /// </summary>
        private System.Type[] cameraInfoParametersType =
        {
            typeof(string),                     // Control right
            typeof(string),                     // 露出設定
            typeof(int),                        // AutoExposureモードのときの最大輝度値
            typeof(int),                        // AutoExposureモードのときの輝度値
            typeof(string)                      // シェード補正の有効/無効
        };

        #region プロパティ

        public static readonly DependencyProperty IsCheckedControlRightProperty =
            DependencyProperty.Register("IsCheckedControlRight", typeof(bool), typeof(BacklightRevisionControl), new PropertyMetadata(OnIsCheckedControlRightChanged));

        public bool IsCheckedControlRight
        {
            get
            {
                return (bool)this.GetValue(IsCheckedControlRightProperty);
            }
            set
            {
                this.SetValue(IsCheckedControlRightProperty, value);
            }
        }

        /// <summary>
        /// IsCheckedControlRightが更新されたらSetControlStatusを実行します。
        /// </summary>
        /// <param name="d">BacklightRevisionControl</param>
        /// <param name="e">伝播イベントデータ</param>
        private static void OnIsCheckedControlRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // There is no initialization check here, so SetControlStatus runs on every change,
            // including the two sets in the constructor that come after InitializeComponent.
            var control = d as BacklightRevisionControl;
            if (control != null)
            {
                control.SetControlStatus();
            }
        }

        public static readonly DependencyProperty IsEnabledControlProperty =
            DependencyProperty.Register("IsEnabledControl", typeof(bool), typeof(BacklightRevisionControl), new PropertyMetadata(OnIsEnabledControlChanged));

        public bool IsEnabledControl
        {
            get
            {
                return (bool)this.GetValue(IsEnabledControlProperty);
            }
            set
            {
                this.SetValue(IsEnabledControlProperty, value);
            }
        }

        /// <summary>
        /// IsEnabledControlが更新されたらSetControlStatusを実行します。
        /// </summary>
        /// <param name="d">BacklightRevisionControl</param>
        /// <param name="e">伝播イベントデータ</param>
        private static void OnIsEnabledControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as BacklightRevisionControl;
            if (control != null)
            {
                control.SetControlStatus();
            }
        }
        #endregion

        #region コンストラクタ
        public BacklightRevisionControl()
        {
            InitializeComponent();

            // These styles must be resolved before the property sets below, because those sets
            // trigger SetControlStatus, which assigns one of the two styles.
            this.backLightOnButton = (Style)FindResource("Button_BackLightOn");
            this.backLightOffButton = (Style)FindResource("Button_BackLightOff");

            // Changing from the default false to true runs SetControlStatus; with every cached
            // flag still false, the button starts disabled with the off style.
            IsCheckedControlRight = true;
            IsEnabledControl = true;
        }
        #endregion

        #region ユーザコントロールクラスのメソッド

        /// <summary>
        /// カメラ情報を据えられた時
        /// </summary>
        /// <param name="cameraInfo">カメラ情報</param>
        public void CameraInformationCompleted(Selnevel.Common.NetWork.WVHttp.CameraInformation cameraInfo)
        {
            Selnevel.Common.NetWork.WVHttp.CameraInformation.CameraOperator[] outOperator;
            // Yields one value per requested name in the same order; a null entry leaves the
            // matching cached flag unchanged.
            object[] cameraInfoParametersValue = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out outOperator);
            // Records whether any parameter was present; if none was, the UI refresh is skipped.
            bool isComplete = false;

            // control right
            if (cameraInfoParametersValue[(int)CameraInfoParameter.ControlRight] != null)
            {
                // A control-right string containing "enabled" grants control; any other text
                // withdraws it.
                isControlRight = ((string)cameraInfoParametersValue[(int)CameraInfoParameter.ControlRight]).Contains("enabled");
                isComplete = true;
            }

            // 露出設定
            if (cameraInfoParametersValue[(int)CameraInfoParameter.Exp] != null)
            {
                // レスポンスには、には"auto", "auto_flickerless", "manual", "av", "tv", "sv", "pv"が返ってくるので、manual以外のとき自動露出がONとなる。
                isExposureModeAuto = !((string)cameraInfoParametersValue[(int)CameraInfoParameter.Exp]).Contains("manual");
                // Only a value containing "manual" turns automatic exposure off, so every other
                // mode listed above counts as automatic.
                isComplete = true;
            }

            // AutoExposureモードのときの最大輝度値
            if (cameraInfoParametersValue[(int)CameraInfoParameter.BrightnessMax] != null)
            {
                // Only the presence of a maximum brightness value matters here, and it marks
                // compensation as available; the value itself is not read.
                isEnableBacklightRevision = true;
                isComplete = true;
            }

            // AutoExposureモードのときの輝度値
            if (cameraInfoParametersValue[(int)CameraInfoParameter.Brightness] != null)
            {
                // 輝度の範囲は-4～4で、0～8にマッピングして返されるので、値を半分に割ると-4～4になる。
                isBackLightOn = ((int)cameraInfoParametersValue[(int)CameraInfoParameter.Brightness] / 2) > 0;
                // Integer division decides on or off: a raw value of 1 gives 0 and reads as off,
                // while 2 or more gives at least 1 and reads as on, so the 4 sent by the click
                // handler gives 2, which is on.
                isComplete = true;
            }

            // シェード補正
            if (cameraInfoParametersValue[(int)CameraInfoParameter.Shade] != null)
            {
                try
                {
                    // Parsing ignores case; a string that matches no ShadeCorrectionMode name
                    // throws and lands in the catch, which treats shade correction as not
                    // automatic.
                    isShadeCorrectionModeAuto = (Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode)Enum.Parse(typeof(Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode), (string)cameraInfoParametersValue[(int)CameraInfoParameter.Shade], true) == Selnevel.Common.NetWork.WVHttp.ControlCameraParameter.ShadeCorrectionMode.auto;
                }
                catch
                {
                    isShadeCorrectionModeAuto = false;
                }
                isComplete = true;
            }


            if (isComplete)
            {
                // Invoke runs SetControlStatus on the control's dispatcher thread and blocks until
                // it finishes, because the button may only be changed from the thread that owns
                // it.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    SetControlStatus();
                }));
            }
        }
        #endregion

        #region 内部メソッド
        /// <summary>
        /// コントロールの状態を設定する。
        /// </summary>
        private void SetControlStatus()
        {
            // With IsCheckedControlRight true, the camera's control right supplies the first term;
            // with it false, IsEnabledControl takes its place. All four terms must hold, so
            // automatic shade correction alone disables the button.
            this.Control_Button_BacklightRevisionControl.IsEnabled =
                (IsCheckedControlRight ? isControlRight : IsEnabledControl)
                && isEnableBacklightRevision
                && isExposureModeAuto
                && !isShadeCorrectionModeAuto;

            // 明るさが0より大きい場合はONとする。
            if (isBackLightOn)
            {
                // The style doubles as the on/off state that the click handler reads, so it must
                // always be one of the two cached instances.
                this.Control_Button_BacklightRevisionControl.Style = this.backLightOnButton;
            }
            else
            {
                this.Control_Button_BacklightRevisionControl.Style = this.backLightOffButton;
            }
        }
        #endregion

        #region 内部メソッド

        /// <summary>
        /// 逆光補正ボタン押下時
        /// </summary>
        /// <param name="sender">Button(Control_Button_BacklightRevisionControl)</param>
        /// <param name="e">ルーティングされたイベントデータ</param>
        private void Control_Button_BacklightRevisionControl_Click(object sender, RoutedEventArgs e)
        {
            // Without a delegate or without camera control right the click does nothing, and the
            // style stays as it was.
            if (ControlBacklightRevision != null && isControlRight)
            {
                ControlCameraParameter controlCameraParam = new ControlCameraParameter();

                // This is a reference comparison against the cached off style.
                if (this.Control_Button_BacklightRevisionControl.Style == this.backLightOffButton)
                {
                    // 逆行補正有効
                    // 設定可能範囲１～８を自動露出モード中は-4～-4以外受け付けてくれないため、4にする
                    controlCameraParam.AEBrightness = 4;
                    // The style switches before the camera confirms anything; a later
                    // CameraInformationCompleted sets it again from the reported brightness.
                    this.Control_Button_BacklightRevisionControl.Style = this.backLightOnButton;
                }
                else
                {
                    // 逆行補正無効
                    // 0は逆行補正が無効になる
                    controlCameraParam.AEBrightness = 0;
                    this.Control_Button_BacklightRevisionControl.Style = this.backLightOffButton;
                }

                // Only AEBrightness is assigned here before the object is handed to the delegate.
                ControlBacklightRevision(controlCameraParam);
            }
        }
        #endregion
    }
}
