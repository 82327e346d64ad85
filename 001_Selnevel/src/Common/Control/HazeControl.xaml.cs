/*
 * A WPF panel for the camera's defog (haze) mode and its level. CameraInformationCompleted reads
 * seven values in a fixed order: control right, shading, defog mode, defog list, level, and the
 * level's minimum and maximum. It stores them in fields and toggles the auto option, but refreshes
 * the UI through SetControlStatus only after both the minimum and the maximum have been received.
 * Clicking a mode button sends a defog mode and may also move shading to center. Clicking a level
 * button sends the integer held in that button's Uid, and both kinds of click send only when the
 * value differs from the stored one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common;
using Selnevel.Common.NetWork.WVHttp;
using System.Windows.Threading;
using static Selnevel.Common.Control.AdminControl;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// HazeControl.xaml の相互作用ロジック
    /// </summary>
    public partial class HazeControl : AdminControlBase
    {
        //シェーディング補正モード
        ControlCameraParameter.ShadeCorrectionMode currentShadeCorrectionMode = ControlCameraParameter.ShadeCorrectionMode.off;
        //デフォグモード
        ControlCameraParameter.DefogMode currentDefogMode = ControlCameraParameter.DefogMode.off;
        
        //パラメーターの最小値
        int minDefogParam = int.MinValue;
        //パラメーターの最大値
        int maxDefogParam = int.MinValue;
        //デフォグパラメーターの最大値と最小値が取得できているかを判定して返します
        bool isMinMaxValue { get { return minDefogParam != int.MinValue && maxDefogParam != int.MinValue; } }
        //デフォグパラメーター
        int currentDefogParam = int.MinValue;

        //ユーザーがhaze制御をして良いか
        bool isControlRight = false;

        /// <summary>
        /// コントロールカメラのデリゲート
        /// </summary>
        public ControlCameraDelegate ControlCamera = null;

        /// <summary>
        /// カメラ情報の取得パラメーターの配列
        /// </summary>
        string[] cameraInfoParameters = new string[] { "s.control", "c.1.shade", "c.1.defog", "c.1.defog.list", "c.1.defog.param", "c.1.defog.param.min", "c.1.defog.param.max" };
        /// <summary>
        /// カメラ情報取得パラメーターの値の型の配列
        /// </summary>
        Type[] cameraInfoParametersType = new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(int), typeof(int), typeof(int) };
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
            /// シェーディングのパラメーター
            /// </summary>
            Shade,
        
            /// <summary>
            /// デフォグを取得するパラメーター
            /// </summary>
            Defog,
        
            /// <summary>
            /// デフォグのリストを取得するパラメーター
            /// </summary>
            DefogList,
        
            /// <summary>
            /// デフォグのパラメーター
            /// </summary>
            DefogParam,
        
            /// <summary>
            /// デフォグ強さ・パラメーターの最小値を取得するパラメーター
            /// </summary>
            MinDefogParam,
        
            /// <summary>
            /// デフォグ強さ・パラメーターの最大値を取得するパラメーター
            /// </summary>
            MaxDefogParam,
        }
        
        /// <summary>
        /// ヘイズコントロールのクラスの新しいインスタンスを生成します
        /// </summary>
        public HazeControl()
        {
            // InitializeComponent creates the named elements used below, so it must run first.
            this.InitializeComponent();

            Control_ToggleButton_Title.Content = (string)this.FindResource("CMN_Content_HazeControlToggleButton_DetailSettingHaze");
            // The cast applies to the width difference, so the division by 7 is integer division.
            // For example, a Width of 300 with margins of 5 and 5 gives 290 / 7 = 41. Only the
            // first level button's width is set here.
            Control_RadioButton_LevelManual_1.Width = (int)(this.Width - Control_StackPanel_LevelManualButtons.Margin.Left - Control_StackPanel_LevelManualButtons.Margin.Right) / 7;
        
            //ボタンの状態を有効か無効にセットする
            SetControlStatus();
        }
        
        /// <summary>
        /// カメラ情報が取得できた際に実行し、カメラ情報から新たな状態の値を反映させます
        /// </summary>
        /// <param name="cameraInfo">カメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] operators = null;
            // The values follow the order of cameraInfoParameters. The last three were requested
            // as int and are unboxed as int below, and each index is cast to CameraInfoParameter,
            // so all three declarations must stay in the same order.
            object[] cameraInformationValues = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out operators);

            bool isSetContrlStatus = false;
            for (int i = 0; i < cameraInformationValues.Length; i++)
            {
                if (cameraInformationValues[i] != null)
                {
                    CameraInfoParameter parameter = (CameraInfoParameter)i;
                    
                    switch (parameter)
                    {
                        //変更権を取得するパラメーター
                        case CameraInfoParameter.ControlRight:
                            // A value containing "enabled" anywhere grants the right. The continue
                            // statement moves to the next entry just as break would, since nothing
                            // follows the switch.
                            isControlRight = ((string)cameraInformationValues[i]).Contains("enabled");
                            isSetContrlStatus = true;
                            continue;	//継続
                        //シェーディングを取得するパラメーター
                        case CameraInfoParameter.Shade:
                            try	//取得したパラメーターを変換
                            {
                                // Shading does not set isSetContrlStatus, so a shading change
                                // alone does not refresh the UI. If the value cannot be parsed,
                                // the mode becomes off.
                                currentShadeCorrectionMode = (ControlCameraParameter.ShadeCorrectionMode)Enum.Parse(typeof(ControlCameraParameter.ShadeCorrectionMode), (string)cameraInformationValues[i], true);
                            }
                            catch	//取得したパラメーターが変換できない場合は、Offという値をセット
                            {
                                currentShadeCorrectionMode = ControlCameraParameter.ShadeCorrectionMode.off;
                            }
                            
                            continue;	//継続
                        //デフォグのパラメーターを取得
                        case CameraInfoParameter.Defog:
                            try	//取得したパラメーターを変換
                            {
                                currentDefogMode = (ControlCameraParameter.DefogMode)Enum.Parse(typeof(ControlCameraParameter.DefogMode), (string)cameraInformationValues[i], true);
                            }
                            catch	//取得したパラメーターが変換できない場合は、Offという値をセット
                            {
                                currentDefogMode = ControlCameraParameter.DefogMode.off;
                            }
                            isSetContrlStatus = true;
                            break;
                        //デフォグリスト
                        case CameraInfoParameter.DefogList:
                            // Splits the comma-separated list, dropping empty entries. The auto
                            // button is shown only when the list contains "auto", compared without
                            // regard to case.
                            string[] haseList = ((string)cameraInformationValues[i]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                            Visibility autoVisibility = Visibility.Collapsed;
                            foreach (string s in haseList)
                            {
                                if (s.Equals(ControlCameraParameter.DefogMode.auto.ToString(), StringComparison.OrdinalIgnoreCase))
                                {
                                    autoVisibility = Visibility.Visible;
                                }
                            }
                            Dispatcher.Invoke(new Action(delegate
                            {
                                Control_RadioButton_HazeAuto.Visibility = autoVisibility;
                            }));
                            break;
                        case CameraInfoParameter.DefogParam:
                            // The level is unboxed directly as int, because its type in
                            // cameraInfoParametersType is int.
                            currentDefogParam = (int)cameraInformationValues[i];
                            isSetContrlStatus = true;
                            break;
                        case CameraInfoParameter.MinDefogParam:
                            minDefogParam = (int)cameraInformationValues[i];
                            break;
                        default:
                            // The default branch catches the last index, MaxDefogParam.
                            maxDefogParam = (int)cameraInformationValues[i];
                            break;
                    }
                }
            }
        
            //コントロールの状態を有効か無効にセットする
            if (isSetContrlStatus && isMinMaxValue)
            {
                // Both limits keep their values between updates, so they may have arrived earlier.
                // Until both are set, no update refreshes the UI, even one that brings the control
                // right or the mode.
                Dispatcher.Invoke(new Action(delegate 
                {
                    SetControlStatus();
                }));
            }
        }

        /// <summary>
        /// コントロールの状態を設定する
        /// 権限あり　＆ コントロールが権限の取得が可能な状態の場合は、ヘイズ機能とレベルの状態を、有効化か無効化する
        /// 権限なし　＆ コントロールが権限の取得が可能な状態の場合は、ヘイズ機能とレベルの状態を、無効化する
        /// 該当外はコントロールの状態が更新されない
        /// </summary>
        protected override void SetControlStatus()
        {
            // Sets the root panel's IsEnabled and tests it in one step. A defog mode of none keeps
            // the panel disabled and leaves the buttons as they were.
            if (Control_StackPanel_Root.IsEnabled = (IsCheckedControlRight ? isControlRight : IsEnabledControl) && currentDefogMode != ControlCameraParameter.DefogMode.none)
            {
                switch (currentDefogMode)
                {
                    // If the camera reports auto but the auto button is hidden, off is checked
                    // instead.
                    case ControlCameraParameter.DefogMode.auto:
                        //オートが表示されている場合は、オートを選択する
                        if (Control_RadioButton_HazeAuto.Visibility == Visibility.Visible)
                        {
                            Control_RadioButton_HazeAuto.IsChecked = true;
                        }
                        //オートが表示されていない場合は、オフを選択する
                        else
                        {
                            Control_RadioButton_HazeOff.IsChecked = true;
                        }
                        
                        break;
                    // The camera's "on" mode is shown as the manual button.
                    case ControlCameraParameter.DefogMode.on:
                        Control_RadioButton_HazeManual.IsChecked = true;
                        break;
                    default:
                        Control_RadioButton_HazeOff.IsChecked = true;
                        break;
                }
        
                // A level button is checked only when its Uid equals the current level as text.
                // For example, level 3 checks the button whose Uid is "3" and unchecks the rest.
                foreach (UIElement element in Control_StackPanel_LevelManualButtons.Children)
                {
                    ((RadioButton)element).IsChecked = ((element is RadioButton) && element.Uid == currentDefogParam.ToString()) ? true : false;
                }
                // The level buttons can be used only while manual is the checked mode.
                Control_StackPanel_LevelManualButtons.IsEnabled = ((bool)Control_RadioButton_HazeManual.IsChecked);
            }
        }
        
        /// <summary>
        /// ヘイズ機能制御のラジオボタンが押された際に実行し、押されたラジオボタンに応じた設定値をコントロール設定要求の画像配信設定パラメータにセットします
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">発生したイベント データ</param>
        private void Control_RadioButton_Haze_Click(object sender, RoutedEventArgs e)
        {
            //AdminWindowのコントロールカメラを制御する場合に使用するパラメーター
            ControlCameraParameter controlCameraParameter = new ControlCameraParameter();
            
            //ヘイズ機能制御のオートが押した場合
            if (Control_RadioButton_HazeAuto.IsChecked == true)
            {
                // The buttons map to modes as follows: auto to auto, manual to on, and off to off.
                controlCameraParameter.Defog = ControlCameraParameter.DefogMode.auto;
            }
            //ヘイズ機能制御のマニュアルが押した場合
            else if (Control_RadioButton_HazeManual.IsChecked == true)
            {
                controlCameraParameter.Defog = ControlCameraParameter.DefogMode.on;
            }
            //ヘイズ機能制御のオフが押した場合
            else if (Control_RadioButton_HazeOff.IsChecked == true)
            {
                controlCameraParameter.Defog = ControlCameraParameter.DefogMode.off;
            }
        
            // The level buttons are enabled or disabled at once, before and regardless of whether
            // anything is sent.
            Control_StackPanel_LevelManualButtons.IsEnabled = (bool)Control_RadioButton_HazeManual.IsChecked;
        
            //ハンドラがnullではなく、送信するデフォグモードが現在のデフォグモードと異なる場合
            if (ControlCamera != null && controlCameraParameter.Defog != currentDefogMode)
            {
                // Reaching here requires a delegate and a mode that differs from the stored one,
                // so clicking the current mode sends nothing.
                currentDefogMode = controlCameraParameter.Defog;

                if ((currentDefogMode != ControlCameraParameter.DefogMode.off) && (currentShadeCorrectionMode != ControlCameraParameter.ShadeCorrectionMode.off))
                {
                    // Whenever the new mode is not off and shading is not off, shading is forced
                    // to center and sent in the same request. For example, if shading is on and
                    // the user picks manual, the request carries defog on and shade center.
                    controlCameraParameter.Shade = currentShadeCorrectionMode = ControlCameraParameter.ShadeCorrectionMode.center;
                }

                ControlCamera(false, controlCameraParameter);
            }
        }
        
        /// <summary>
        /// ヘイズのレベル（強さ）制御のラジオボタンが押された場合に実行し、押されたラジオボタンに応じた設定値をコントロール設定要求の画像配信設定パラメータにセットし、コントロールカメラハンドラーを使用して送信します
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">発生したイベント データ</param>
        private void Control_RadioButton_LevelManual_Click(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton)
            {
                if (ControlCamera != null)
                {
                    // Each level button's Uid holds its level as a decimal integer, for example
                    // "4". int.Parse throws if the Uid holds anything else.
                    int selectedParameter = int.Parse(((RadioButton)sender).Uid);
                    // The stored level is updated before sending, and nothing is sent when the
                    // same level is clicked again.
                    if (currentDefogParam != selectedParameter)
                    {
                        currentDefogParam = selectedParameter;
        
                        // The request carries only DefogParam; the mode is not resent with it.
                        ControlCamera(false, new ControlCameraParameter { DefogParam = selectedParameter });
                    }
                }
            }
        }

	}
}
