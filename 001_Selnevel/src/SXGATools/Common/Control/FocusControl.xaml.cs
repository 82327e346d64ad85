/*
 * Provides a camera focus panel with Auto, Manual and Infinity radio buttons plus Far, Near and
 * one-shot buttons for manual adjustment, and reports each user request through the ControlFocus
 * delegate as a ControlCameraParameter whose Focus field carries the requested mode. Owner code
 * pushes camera state in through IsEnabled, CameraFocusMode and CameraFocusList, and each setter
 * runs SetFocusControlProperty on the UI thread with Dispatcher.Invoke. The radio handlers only
 * send requests; they never change cameraFocusMode. Far, Near and one-shot commands are sent only
 * after the owner has set CameraFocusMode to Manual. The field currentMFMode remembers the last
 * far, near or stop command so that repeated identical commands are dropped.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selnevel.SXGATools.Common.NetWork;
using Selnevel.SXGATools.Common.NetWork.WVHttp;

namespace Selnevel.SXGATools.Common.Control
{
    /// <summary>
    /// FocusControl.xaml に関する相互作用ロジック
    /// </summary>
    public partial class FocusControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// SXシリーズフォーカスコントロール：
        /// カメラのフォーカスモード
        /// </summary>
        public enum FocusMode
        {
            /// <summary>
            /// 未設定
            /// </summary>
            None,
            /// <summary>
            /// オート
            /// </summary>
            Auto,
            /// <summary>
            /// 無限遠
            /// </summary>
            Infinity,
            /// <summary>
            /// マニュアル
            /// </summary>
            Manual

        }

        /// <summary>
        /// フォーカスコントロールデリゲート
        /// </summary>
        /// <param name="controlCameraParam">通信データ。</param>
        /// <param name="isSync">同期送信要否。</param>
        public delegate void ControlFocusDelegate(bool isSync, ControlCameraParameter controlCameraParam);

        /// <summary>
        /// Callback for every focus request. isSync is false for mode changes and one-shot, and
        /// true for far, near and stop. While it is null, all of the control's buttons send
        /// nothing.
        /// </summary>
        public ControlFocusDelegate ControlFocus;

        /// <summary>
        /// Holds the value passed to IsEnabled until SetFocusControlProperty applies it to
        /// base.IsEnabled. The value is not sent as propValue.
        /// </summary>
        private bool isEnabled = false;

        /// <summary>
        /// The camera's mode as last reported by the owner. It decides which radio button is
        /// checked and whether manual commands are sent.
        /// </summary>
        private FocusControl.FocusMode cameraFocusMode = FocusMode.None;

        /// <summary>
        /// ユーザコントロールの有効状態。
        /// </summary>
        public new bool IsEnabled
        {
            // Returns base.IsEnabled, which only changes once the dispatched update has run.
            // Dispatcher.Invoke is synchronous, so a read after the setter returns sees the new
            // value.
            get { return base.IsEnabled; }
            set
            {
                isEnabled = value;
                // Invoke lets the setter be called from a non-UI thread. The call blocks until the
                // UI thread has applied the change.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new ControlProperty.SetControlPropertyDelegate(this.SetFocusControlProperty),
                    ControlProperty.PropertyType.Enabled,
                    null);
            }
        }

        /// <summary>
        /// カメラのフォーカスモード。
        /// </summary>
        public FocusMode CameraFocusMode
        {
            get { return cameraFocusMode; }
            set
            {
                cameraFocusMode = value;
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new ControlProperty.SetControlPropertyDelegate(this.SetFocusControlProperty),
                    ControlProperty.PropertyType.Focus,
                    null);
            }
        }

        /// <summary>
        /// カメラが対応しているフォーカスモードリスト。
        /// </summary>
        public FocusMode[] CameraFocusList
        {
            set
            {
                // There is no getter. A null array, or a value of another type, fails the type
                // test in SetFocusControlProperty and is ignored.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new ControlProperty.SetControlPropertyDelegate(this.SetFocusControlProperty),
                    ControlProperty.PropertyType.FocusList,
                    value);
            }
        }

        /// <summary>
        /// カメラ機種。
        /// </summary>
        public ConnectionData.CameraType CamType
        {
            set
            {
                // Only Type2 changes the layout. Any other camera type leaves the buttons as they
                // are.
                switch (value)
                {
                    case Common.NetWork.ConnectionData.CameraType.Type2:
                        Control_RadioButton_Auto.Visibility = Visibility.Hidden;
                        // The Auto button is hidden and its width is shared between the two
                        // remaining buttons. For example, three 60-wide buttons give (60+60+60)/2
                        // = 90 each for Manual and Infinity.
                        double w = (Control_RadioButton_Auto.Width + Control_RadioButton_Manual.Width + Control_RadioButton_Infinity.Width) / 2;
                        Control_RadioButton_Manual.Width = w;
                        Control_RadioButton_Infinity.Width = w;
                        break;
                }
            }
        }

        /// <summary>
        /// The last manual drive command sent, one of far, near or stop. It starts at stop and is
        /// reset to stop whenever the enabled state or the camera mode is pushed in.
        /// </summary>
        private ControlCameraParameter.FocusMode currentMFMode = ControlCameraParameter.FocusMode.stop;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FocusControl()
        {
            InitializeComponent();
        }

        #region ユーザコントロールプロパティ制御

        /// <summary>
        /// フォーカスコントロールのプロパティを変更する。
        /// </summary>
        /// <param name="propType">変更するプロパティ種別。</param>
        /// <param name="propValue">プロパティ値。</param>
        private void SetFocusControlProperty(ControlProperty.PropertyType propType, object propValue)
        {
            // Runs on the UI thread through the property setters. Enabled and Focus both reset
            // currentMFMode and then re-evaluate the Far and Near buttons.
            switch (propType)
            {
                case ControlProperty.PropertyType.Enabled:
                    base.IsEnabled = isEnabled;
                    // 現在のマニュアルフォーカス状態を変更する。
                    currentMFMode = ControlCameraParameter.FocusMode.stop;
                    SetImageManualFocusButton();
                    break;
                case ControlProperty.PropertyType.Focus:
                    // The manual group is disabled first, and only the Manual case turns it back
                    // on. For None, no radio button is re-checked and the group stays disabled.
                    Control_Canvas_ManualFocusControlGroup.IsEnabled = false;
                    // 現在のマニュアルフォーカス状態を変更する。
                    currentMFMode = ControlCameraParameter.FocusMode.stop;
                    switch (cameraFocusMode)
                    {
                        case FocusControl.FocusMode.Auto:
                            Control_RadioButton_Auto.IsChecked = true;
                            break;
                        case FocusControl.FocusMode.Manual:
                            Control_RadioButton_Manual.IsChecked = true;
                            Control_Canvas_ManualFocusControlGroup.IsEnabled = true;
                            break;
                        case FocusControl.FocusMode.Infinity:
                            Control_RadioButton_Infinity.IsChecked = true;
                            break;
                    }
                    // マニュアルフォーカス調整ボタンが押下状態で保持しないように調整する。
                    SetImageManualFocusButton();
                    break;
                case ControlProperty.PropertyType.FocusList:
                    // 対応しているフォーカスモードに応じて、有効、無効を制御する。
                    // リストで送信された分だけ、有効とする。
                    if (propValue is FocusControl.FocusMode[])
                    {
                        this.InitFocusControl((FocusControl.FocusMode[])propValue);
                    }
                    break;
            }
        }

        /// <summary>
        /// フォーカスモードリストでフォーカスコントロールを初期化する。
        /// </summary>
        /// <param name="focusModes"></param>
        private void InitFocusControl(FocusMode[] focusModes)
        {
            // Only disables controls and never re-enables them. A mode missing from the list
            // leaves its radio button disabled; when Manual is missing, the manual adjustment
            // group is disabled too.
            if (focusModes != null)
            {
                bool isAuto = false, isInfinity = false, isManual = false;
                foreach (FocusMode mode in focusModes)
                {
                    switch (mode)
                    {
                        case FocusMode.Auto:
                            isAuto = true;
                            break;
                        case FocusMode.Infinity:
                            isInfinity = true;
                            break;
                        case FocusMode.Manual:
                            isManual = true;
                            break;
                    }
                }
                if (!isAuto)
                {
                    this.Control_RadioButton_Auto.IsEnabled = false;
                }
                if (!isInfinity)
                {
                    this.Control_RadioButton_Infinity.IsEnabled = false;
                }
                if (!isManual)
                {
                    this.Control_RadioButton_Manual.IsEnabled = false;
                    this.Control_Canvas_ManualFocusControlGroup.IsEnabled = false;
                }
            }
        }

        #endregion

        #region フォーカスモード制御

        /// <summary>
        /// 自動でのフォーカス制御クリックイベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_RadioButton_Auto_Click(object sender, RoutedEventArgs e)
        {
            // With no handler attached, nothing is sent and the manual group is left as it is,
            // although the radio button itself still becomes checked.
            if (this.ControlFocus != null)
            {
                ControlCameraParameter param = new ControlCameraParameter();
                param.Focus = ControlCameraParameter.FocusMode.auto;

                // The manual group is toggled at once on click, before the camera confirms the
                // mode. A later CameraFocusMode push sets the group again.
                this.Control_Canvas_ManualFocusControlGroup.IsEnabled = false;

                this.ControlFocus(false, param);
            }
        }

        /// <summary>
        /// マニュアルでのフォーカス制御クリックイベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_RadioButton_Manual_Click(object sender, RoutedEventArgs e)
        {
            if (this.ControlFocus != null)
            {
                ControlCameraParameter param = new ControlCameraParameter();
                param.Focus = ControlCameraParameter.FocusMode.manual;

                // Enables the manual group right away. Far and Near still send nothing until the
                // owner reports CameraFocusMode as Manual.
                this.Control_Canvas_ManualFocusControlGroup.IsEnabled = true;

                this.ControlFocus(false, param);
            }
        }

        /// <summary>
        /// 無限遠でのフォーカス制御クリックイベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_RadioButton_Infinity_Click(object sender, RoutedEventArgs e)
        {
            if (this.ControlFocus != null)
            {
                ControlCameraParameter param = new ControlCameraParameter();
                param.Focus = ControlCameraParameter.FocusMode.infinity;

                this.Control_Canvas_ManualFocusControlGroup.IsEnabled = false;

                this.ControlFocus(false, param);
            }
        }

        /// <summary>
        /// マニュアル調整ワンショットクリックイベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_OneShotAF_Click(object sender, RoutedEventArgs e)
        {
            // One-shot skips the duplicate check in ManualFocusControl, so every click is sent.
            this.ManualFocusControl(ControlCameraParameter.FocusMode.one_shot);
        }

        /// <summary>
        /// マニュアルモード時で、マニュアル調整時の表示を行う。
        /// </summary>
        private void SetImageManualFocusButton()
        {
            // Far and Near are usable only when the whole control is enabled and the camera
            // reports Manual. The one-shot button is not controlled here.
            if (base.IsEnabled && this.cameraFocusMode == FocusMode.Manual)
            {
                this.Control_Button_Far.IsEnabled = true;
                this.Control_Button_Near.IsEnabled = true;
            }
            else
            {
                this.Control_Button_Far.IsEnabled = false;
                this.Control_Button_Near.IsEnabled = false;
            }
        }

        /// <summary>
        /// マニュアルボタン 遠のマウスの左ボタンが押下中の制御開始イベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Far_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Far drives while the button is held down. The Click on release, or leaving the
            // button with the mouse, sends stop.
            this.ManualFocusControl(ControlCameraParameter.FocusMode.far);
        }

        /// <summary>
        /// マニュアルボタン 遠のキーボードのEnterキーとSpaceキーが押下中の制御開始イベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Far_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key auto-repeat raises this event many times while the key is held, but only the
            // first far is sent, because currentMFMode already equals far.
            if ((e.Key == System.Windows.Input.Key.Space) ||
                (e.Key == System.Windows.Input.Key.Return))
            {
                this.ManualFocusControl(ControlCameraParameter.FocusMode.far);
            }
        }

        /// <summary>
        /// マニュアルボタン 遠のクリックイベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Far_Click(object sender, RoutedEventArgs e)
        {
            // Click fires on release, so it ends the drive that the press started.
            this.ManualFocusControl(ControlCameraParameter.FocusMode.stop);
        }

        /// <summary>
        /// マニュアルボタン 遠のマウスが外れる制御開始イベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Far_MouseLeave(object sender, MouseEventArgs e)
        {
            // Stops the drive if the pointer leaves while held. After a normal release the stop
            // was already sent by Click, so this second stop matches currentMFMode and is dropped.
            this.ManualFocusControl(ControlCameraParameter.FocusMode.stop);
        }

        /// <summary>
        /// マニュアルボタン 近のマウスの左ボタンが押下中の制御開始イベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Near_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ManualFocusControl(ControlCameraParameter.FocusMode.near);
        }

        /// <summary>
        /// マニュアルボタン 近のキーボードのEnterキーとSpaceキーが押下中の制御開始イベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Near_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == System.Windows.Input.Key.Space) ||
                (e.Key == System.Windows.Input.Key.Return))
            {
                this.ManualFocusControl(ControlCameraParameter.FocusMode.near);
            }
        }

        /// <summary>
        /// マニュアルボタン 近のクリックイベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Near_Click(object sender, RoutedEventArgs e)
        {
            this.ManualFocusControl(ControlCameraParameter.FocusMode.stop);
        }

        /// <summary>
        /// マニュアルボタン 近のマウスが外れる制御開始イベント。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_Near_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ManualFocusControl(ControlCameraParameter.FocusMode.stop);
        }

        /// <summary>
        /// マニュアルフォーカス制御コールバック。
        /// </summary>
        /// <param name="focusMode"></param>
        private void ManualFocusControl(ControlCameraParameter.FocusMode focusMode)
        {
            // Commands are sent only when the owner has reported Manual. Clicking the Manual radio
            // button alone is not enough.
            if ((this.ControlFocus != null) &&
                (this.cameraFocusMode == FocusMode.Manual))
            {
                if ((focusMode == ControlCameraParameter.FocusMode.far) ||
                    (focusMode == ControlCameraParameter.FocusMode.near) ||
                    (focusMode == ControlCameraParameter.FocusMode.stop) ||
                    (focusMode == ControlCameraParameter.FocusMode.one_shot))
                {

                    // Far, near and stop are filtered against the last sent command. For example,
                    // a press sends far, the release sends stop, and a mouse leave after that
                    // sends nothing. One-shot neither checks nor updates currentMFMode.
                    if (focusMode != ControlCameraParameter.FocusMode.one_shot)
                    {
                        // マニュアルフォーカス状態に変更がなければ
                        if (currentMFMode == focusMode)
                        {
                            return;
                        }
                        // マニュアルフォーカス状態を変更する。
                        currentMFMode = focusMode;
                    }

                    ControlCameraParameter param = new ControlCameraParameter();
                    param.Focus = focusMode;

                    // Drive commands are sent with isSync true and one-shot with isSync false.
                    this.ControlFocus((focusMode != ControlCameraParameter.FocusMode.one_shot), param);
                }
            }
        }

        #endregion
    }
}
