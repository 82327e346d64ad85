/*
 * Button that shows and toggles camera control right. isControlRight changes only when camera
 * information arrives: it is true when the "s.control" value contains "enabled". The button style
 * then switches between two cached styles on the UI thread. A click sends the wanted new state to
 * ControlRight if that delegate is set. Otherwise it calls YieldControlRight or ClaimControlRight,
 * depending on the current state. The click itself does not change isControlRight, so the style
 * changes only with the next camera information.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.NetWork;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// ControlRightControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlRightControl : UserControl
    {
        /// <summary>
        /// The argument is the wanted state: true asks to claim the right, false asks to yield it.
        /// </summary>
        public delegate void ControlRightDelegate(bool isClaim);
        public delegate bool ClaimCameraControlRightDelegate();
        public delegate bool YieldCameraControlRightDelegate();

        /// <summary>
        /// When set, this delegate takes precedence, and the claim and yield delegates are not
        /// called.
        /// </summary>
        public ControlRightDelegate ControlRight;
        public ClaimCameraControlRightDelegate ClaimControlRight;
        public YieldCameraControlRightDelegate YieldControlRight;

        /// <summary>
        /// カメラコントロールの操作権を保持しているか
        /// </summary>
        private bool isControlRight;

        /// <summary>
        /// コントロールを使用中のスタイル設定
        /// </summary>
        private Style controlRightSelectButton;
        /// <summary>
        /// コントロールを非使用のスタイル設定
        /// </summary>
        private Style controlRightNormalButton;
        /// <summary>
        /// APIを利用したカメラ状態情報
        /// </summary>
        private string[] cameraInfoParameters ={"s.control"};
        /// <summary>
        /// APIを利用したカメラ状態情報のパラメータタイプ
        /// </summary>
        private Type[] cameraInfoParametersType ={ typeof(string) };
        private enum CameraInfoParameter
        {
            ControlRight
        }

        public ControlRightControl()
        {
            this.InitializeComponent();
            // スタイルを取得
            this.controlRightSelectButton = (Style)this.FindResource("ControlRightSelectButton");
            this.controlRightNormalButton = (Style)this.FindResource("ControlRightNormalButton");
            // 初期状態を設定する
            SetControlStatus();
        }

        /// <summary>
        /// カメラ情報取得完了時の処理を行います。
        /// </summary>
        /// <param name="cameraInfo">カメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] operators;
            // Only one key is requested, so at most one entry is handled.
            Object[] ret = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out operators);
            for (int i = 0; i < ret.Length; i++)
            {
                if (ret[i] != null)
                {
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.ControlRight:
                            this.isControlRight = ((string)ret[i]).Contains("enabled");
                            // Invoke moves the style change onto the UI thread and blocks the
                            // caller until it finishes.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                SetControlStatus();
                            }));
                            break;
                        default:
                            break;
                    }
                }
            }
         }

        /// <summary>
        /// ボタンに現在の状態によってスタイルを反映する
        /// </summary>
        private void SetControlStatus()
        {
            if (this.isControlRight)
            {
                this.Control_Button_ControlRightControl.Style = controlRightSelectButton;
            }
            else
            {
                this.Control_Button_ControlRightControl.Style = controlRightNormalButton;
            }
        }

        /// <summary>
        /// コントロール操作権取得/解放ボタンのクリックイベントを実行します。
        /// </summary>
        private void Control_Button_ControlRightControl_Click(object sender, RoutedEventArgs e)
        {
            if (this.ControlRight != null)
            {
                // Passes the inverse of the current state.
                ControlRight(!this.isControlRight);
            }
            else
            {
                if (this.isControlRight == true)
                {
                    // コントロールを使用中の場合は解放する
                    if (this.YieldControlRight != null)
                    {
                        // The returned bool is ignored, and isControlRight is left unchanged.
                        this.YieldControlRight();
                    }
                }
                else
                {
                    // コントロールを使用中でない場合は取得する
                    if (this.ClaimControlRight != null)
                    {
                        this.ClaimControlRight();
                    }
                }
            }
        }
    }
}
