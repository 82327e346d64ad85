/*
 * A WPF panel that shows the camera's focus mode and lets the user change it or drive manual focus
 * toward near or far. Camera state comes in through CameraInformationCompleted, which reads three
 * string values in a fixed order, stores the control right and focus mode in fields, and shows or
 * hides the auto option. It then re-applies the button states on the dispatcher through
 * SetControlStatus. User input goes the other way: each handler builds a ControlCameraParameter
 * and passes it to DoControlCamera, which calls the ControlCamera delegate only when that delegate
 * is set and isControlRight is true. Manual focus sends a direction when a button is pressed and
 * stop when it is clicked or the mouse leaves, and currentMFState keeps the same state from being
 * sent twice in a row.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common;
using Selnevel.Common.NetWork.WVHttp;
using System.Windows.Input;
using System.Windows.Threading;
using static Selnevel.Common.Control.AdminControl;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// FocusControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FocusControl : AdminControlBase
    {
        /// <summary>
        /// フォーカスの状態を保持する
        /// </summary>
        ControlCameraParameter.FocusMode currentFocusMode = ControlCameraParameter.FocusMode.none;
        /// <summary>
        /// カメラの操作が可能かを保持する
        /// </summary>
        bool isControlRight = false;

        /// <summary>
        /// コントロールカメラのデリゲート
        /// </summary>
        public ControlCameraDelegate ControlCamera = null;
        /// <summary>
        /// カメラ情報の取得パラメーターの配列
        /// </summary>
        string[] cameraInfoParameters = new string[] { "s.control", "c.1.focus.list", "c.1.focus" };
        /// <summary>
        /// カメラ情報取得パラメーターの値の型の配列
        /// </summary>
        Type[] cameraInfoParametersType = new Type[] { typeof(string), typeof(string), typeof(string) };
        /// <summary>
        /// カメラ情報の取得の際に使用するパラメーターの列挙
        /// </summary>
        enum CameraInfoParameter
        {
            /// <summary>
            /// 変更権を取得するパラメーター
            /// </summary>
            ControlRight,
        
            /// <summary>
            /// フォーカスのリスト
            /// </summary>
            FocusList,
        
            /// <summary>
            /// フォーカス
            /// </summary>
            Focus,
        }
        
        /// <summary>
        /// フォーカスコントロールのクラスの新しいインスタンスを生成します
        /// </summary>
        public FocusControl()
        {
            // InitializeComponent has to run first, because every named element used below is
            // created from the XAML there.
            this.InitializeComponent();
        
            //初期値を設定1
            Control_ToggleButton_Title.Content = (string)this.FindResource("CMN_Content_FocusControlToggleButtonDetailSettingFocus");
            double focusAutoWidthRatio = (double)this.FindResource("CMN_WidthRatio_FocusControlRadioButtonAuto");
            double focusManualWidthRatio = (double)this.FindResource("CMN_WidthRatio_FocusControlRadioButtonManual");
            double focusInfinityWidthRatio = (double)this.FindResource("CMN_WidthRatio_FocusControlRadioButtonInfinity");
            // Splits the width inside the group's margins among the three radio buttons in
            // proportion to their resource ratios. For example, with a Width of 300, margins of 10
            // and 10 and ratios 1, 2 and 1, the unit is 280 / 4 = 70, giving widths of 70, 140 and
            // 70. If Width is not set it stays NaN, and so do all three widths.
            double focusWidthControlUnitLength = (this.Width - Control_StackPanel_FocusTypeGroup.Margin.Left - Control_StackPanel_FocusTypeGroup.Margin.Right) / (focusAutoWidthRatio + focusManualWidthRatio + focusInfinityWidthRatio);
            Control_RadioButton_Auto.Width = focusWidthControlUnitLength * focusAutoWidthRatio;
            Control_RadioButton_Manual.Width = focusWidthControlUnitLength * focusManualWidthRatio;
            Control_RadioButton_Infinity.Width = focusWidthControlUnitLength * focusInfinityWidthRatio;
            // The one-shot button takes whatever width is left after the margins of both
            // manual-focus containers and the widths and margins of the Far and Near buttons.
            Control_Button_OneShotAF.Width = this.Width - Control_Grid_ManualFocusControlGroup.Margin.Left - Control_Grid_ManualFocusControlGroup.Margin.Right - Control_StackPanel_ManualFocusControlGroup.Margin.Left - Control_StackPanel_ManualFocusControlGroup.Margin.Right - Control_Button_Far.Width - Control_Button_Far.Margin.Left - Control_Button_Far.Margin.Right - Control_Button_Near.Width - Control_Button_Near.Margin.Left - Control_Button_Near.Margin.Right;
        
            //ボタンの状態を有効か無効にセットする
            SetControlStatus();
        }

        /// <summary>
        /// カメラ情報が取得できた際に実行し、カメラ情報から新たな状態の値を反映させます
        /// </summary>
        /// <param name="cameraInfo"></param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] operators = null;
            // The returned values follow the order of cameraInfoParameters and are converted to
            // the types in cameraInfoParametersType. Because each index is cast to
            // CameraInfoParameter below, the enum order must match the array order.
            object[] cameraInformationValues = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out operators);

            bool isSetContrlStatus = false;
            for (int i = 0; i < cameraInformationValues.Length; i++)
            {
                // A null entry is skipped, so a parameter missing from this update leaves its
                // field unchanged.
                if (cameraInformationValues[i] != null)
                {
                    CameraInfoParameter parameter = (CameraInfoParameter)i;
                    switch (parameter)
                    {
                        //変更権の取得
                        case CameraInfoParameter.ControlRight:
                            // This is a substring test, so any value that contains "enabled"
                            // grants the right.
                            isControlRight = ((string)cameraInformationValues[i]).Contains("enabled");
                            isSetContrlStatus = true;
                            break;
                        
                        //フォーカスのリストを取得
                        case CameraInfoParameter.FocusList:
                            // The list is comma-separated and empty entries are dropped. For
                            // example, "auto,manual,infinity" shows the auto button, while
                            // "manual,infinity" collapses it.
                            string[] focusList = ((string)cameraInformationValues[i]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                            Visibility autoVisibility = Visibility.Collapsed;
                            foreach (string s in focusList)
                            {
                                if (s.Equals(ControlCameraParameter.FocusMode.auto.ToString(), StringComparison.OrdinalIgnoreCase))
                                {
                                    autoVisibility = Visibility.Visible;
                                }
                            }
                            // Marshals the visibility change to the control's UI thread, so this
                            // works when the method is called from another thread.
                            Dispatcher.Invoke(new Action(delegate
                            {
                                Control_RadioButton_Auto.Visibility = autoVisibility;
                            }));
                            break;

                        //フォーカスを取得
                        case CameraInfoParameter.Focus:
                            try	//取得したパラメーターを変換
                            {
                                // Parsing ignores case, so "Manual" becomes FocusMode.manual.
                                currentFocusMode = (ControlCameraParameter.FocusMode)Enum.Parse(typeof(ControlCameraParameter.FocusMode), (string)cameraInformationValues[i], true);
                            }
                            catch	//取得したパラメーターが変換できない場合は、表示されている先頭のボタンのフォーカスをセット
                            {
                                // The fallback reads the auto button's visibility, which may have
                                // been set by the FocusList case earlier in this same loop (index
                                // 1 comes before index 2) or by a previous update.
                                currentFocusMode = Dispatcher.Invoke(() => Control_RadioButton_Auto.Visibility) == Visibility.Visible ? ControlCameraParameter.FocusMode.auto : ControlCameraParameter.FocusMode.manual;
                            }
                            
                            isSetContrlStatus = true;
                            
                            break;
                    }
                }
            }
        
            //コントロールの状態を有効か無効にセットする
            if (isSetContrlStatus)
            {
                // A refresh happens only when the control right or the focus mode arrived in this
                // update. A focus list on its own changes only the auto button's visibility.
                Dispatcher.Invoke(new Action(delegate 
                {
                    SetControlStatus();
                }));
            }
        }
        
        /// <summary>
        /// コントロールの状態を設定する
        /// 権限あり　＆ コントロールが権限の取得が可能な状態の場合は、フォーカスタイプなどの状態を、有効化か無効化する
        /// 権限なし　＆ コントロールが権限の取得が可能な状態の場合は、フォーカスタイプなどの状態を、無効化する
        /// 該当外はコントロールの状態が更新されない
        /// </summary>
        protected override void SetControlStatus()
        {
            // The assignment inside the condition both sets the root panel's IsEnabled and tests
            // it. When IsCheckedControlRight is true, the right held from the camera decides;
            // otherwise the base IsEnabledControl does. While the mode is still none, as it is
            // after construction, the panel stays disabled and no radio button is changed.
            if (Control_StackPanel_Root.IsEnabled = (IsCheckedControlRight ? isControlRight : IsEnabledControl) && currentFocusMode != ControlCameraParameter.FocusMode.none)
            {
                switch (currentFocusMode)
                {
                    //オートフォーカス
                    case ControlCameraParameter.FocusMode.auto:
                        // Far, Near and one-shot apply only in manual mode, so they are disabled
                        // in auto.
                        Control_RadioButton_Auto.IsChecked = true;
                        Control_Button_OneShotAF.IsEnabled = false;
                        Control_Button_Far.IsEnabled = false;
                        Control_Button_Near.IsEnabled = false;
                        break;
                    case ControlCameraParameter.FocusMode.manual:	//マニュアルフォーカス
                        Control_RadioButton_Manual.IsChecked = true;
                        Control_Button_OneShotAF.IsEnabled = true;
                        Control_Button_Far.IsEnabled = true;
                        Control_Button_Near.IsEnabled = true;
                        break;
                    // Every mode other than auto and manual lands here, including any other value
                    // parsed from the camera, and it checks the infinity button.
                    default:	//無限遠
                        Control_RadioButton_Infinity.IsChecked = true;
                        Control_Button_OneShotAF.IsEnabled = false;
                        Control_Button_Far.IsEnabled = false;
                        Control_Button_Near.IsEnabled = false;
                        break;
                }
            }
        }
        
        /// <summary>
        /// フォーカスタイプコントロールのラジオボタンが押された際に実行し、押されたラジオボタンに応じた設定値をコントロール設定要求の画像配信設定パラメータにセットします
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">発生したイベント データ</param>
        private void Control_RadioButton_FocusMode_Click(object sender, RoutedEventArgs e)
        {
            //送信用のパラメーターを設定
            ControlCameraParameter controlCameraParameter = new ControlCameraParameter();
            // The checked button is tested in order: auto, then manual, and anything else counts
            // as infinity.
            if (Control_RadioButton_Auto.IsChecked == true)
            {
                controlCameraParameter.Focus = ControlCameraParameter.FocusMode.auto;
            }
            else if (Control_RadioButton_Manual.IsChecked == true)
            {
                controlCameraParameter.Focus = ControlCameraParameter.FocusMode.manual;
            }
            else
            {
                controlCameraParameter.Focus = ControlCameraParameter.FocusMode.infinity;
            }

            // Clicking the button that is already selected sends nothing. The local mode and UI
            // are updated before sending, so they change even when DoControlCamera returns false.
            if (currentFocusMode != controlCameraParameter.Focus)
            {
                currentFocusMode = controlCameraParameter.Focus;

                SetControlStatus();

                DoControlCamera(false, controlCameraParameter);
            }
        }
        
        /// <summary>
        /// フォーカスのOneShotコントロールのボタンが押された際に実行し、コントロール設定要求の画像配信設定の画質パラメータをOneShotにして送信します
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">発生したイベント データ</param>
        private void Control_Button_OneShotAF_Click(object sender, RoutedEventArgs e)
        {
            ControlCameraParameter controlCameraParameter = new ControlCameraParameter();
            // One-shot is sent as a single command and is not stored in currentFocusMode, so the
            // displayed mode stays manual.
            controlCameraParameter.Focus = ControlCameraParameter.FocusMode.one_shot;

            DoControlCamera(false, controlCameraParameter);
        }
        
        /// <summary>
        /// フォーカスのMFコントロールのボタンが押された場合に実行し、コントロール設定要求の画像配信設定の画質パラメータをNearもしくはFarにして送信します
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">発生したイベント データ</param>
        private void Control_Button_MFControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Button)
            {
                // Each direction button's Uid holds a FocusMode name, parsed without regard to
                // case (for example "near"). Because this is a Preview handler, it runs on press,
                // before Click fires on release.
                DoControlMF((ControlCameraParameter.FocusMode)Enum.Parse(typeof(ControlCameraParameter.FocusMode), ((Button)sender).Uid, true));
            }
        }
        
        /// <summary>
        /// フォーカスのMFコントロールのボタンが押された場合に実行し、コントロール設定要求の画像配信設定の画質パラメータをNearもしくはFarにして送信します
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">発生したイベント データ</param>
        private void Control_Button_MFControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is Button && (e.Key == Key.Space || e.Key == Key.Enter))
            {
                // Space and Enter start movement the same way as the mouse. Click then sends stop, so
                // a key press gives press-then-stop behaviour.
                DoControlMF((ControlCameraParameter.FocusMode)Enum.Parse(typeof(ControlCameraParameter.FocusMode), ((Button)sender).Uid, true));
            }
        }
        
        /// <summary>
        /// フォーカスのMFコントロールのボタンが押された場合に実行し、コントロール設定要求の画像配信設定の画質パラメータをStopにして送信します
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">発生したイベント データ</param>
        private void Control_Button_MFControl_Click(object sender, RoutedEventArgs e)
        {
            // Click fires on release, so releasing the button stops the movement that began on
            // press.
            DoControlMF(ControlCameraParameter.FocusMode.stop);
        }
        
        /// <summary>
        /// フォーカスのMFコントロールのボタンにカーソルが外部に出た際に実行し、コントロール設定要求の画像配信設定の画質パラメータをStopにして送信します
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">発生したイベント データ</param>
        private void Control_Button_MFControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Sends stop when the pointer leaves the button while it is held, so movement does not
            // keep going after the press ends off the button.
            DoControlMF(ControlCameraParameter.FocusMode.stop);
        }
        
        /// <summary>
        /// MFコントロールを制御し、値を送信します
        /// </summary>
        /// <param name="focusState"></param>
        private ControlCameraParameter.FocusMode currentMFState = ControlCameraParameter.FocusMode.stop;
        /// <summary>
        /// The request is sent only when the state differs from the last one recorded, so repeated
        /// press events do not resend a direction. The state is recorded before sending, even if
        /// the send then fails. These calls pass isSync as true, while the mode and one-shot calls
        /// pass false.
        /// </summary>
        private bool DoControlMF(ControlCameraParameter.FocusMode focusState)
        {
            if (currentMFState != focusState)
            {
                currentMFState = focusState;

                ControlCameraParameter controlCameraParameter = new ControlCameraParameter();
                controlCameraParameter.Focus = focusState;
                return DoControlCamera(true, controlCameraParameter);
            }

            return false;
        }

        /// <summary>
        /// カメラを制御します。
        /// </summary>
        /// <param name="isSync">カメラ制御を同期するか(true：同期　false：同期しない)</param>
        /// <param name="controlCameraParameter">カメラのいち制御を行う場合にnullを指定し、値を設定するパラメーターを使用する場合にはそのパラメーターを設定します</param>
        /// <returns>カメラ制御の成否(true：成功　false：失敗)</returns>
        private bool DoControlCamera(bool isSync, ControlCameraParameter controlCameraParameter)
        {
            // Short-circuit order means the delegate is never called when it is null or when the
            // control right is not held, and the result is false in those cases.
            return ControlCamera != null && isControlRight && ControlCamera(isSync, controlCameraParameter);
        }
    }
}
