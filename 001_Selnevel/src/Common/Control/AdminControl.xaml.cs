/*
 * Hosts four adjustment sub-controls (shade correction, haze, focus and exposure) and passes the
 * settings and notifications it receives on to them. The camera-control callback and camera
 * information updates go to all four in the same order. The combo box drop-down callback goes to
 * the exposure control alone. Setting the camera type shows or hides the focus control and
 * switches the minimum height between two resources. At construction, shade correction and focus
 * start open, while haze and exposure start closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.NetWork;
using static Selnevel.Common.NetWork.ConnectionData;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// AdminControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AdminControl : UserControl
    {
        public delegate bool ControlCameraDelegate(bool isSync, ControlCameraParameter controlCameraParam);

        #region プロパティ
        #region コントロールイベント

        /// <summary>
        /// Write-only: the same delegate is assigned to all four sub-controls, so every adjustment
        /// request reaches one handler. With no getter, the current value cannot be read back
        /// through this property.
        /// </summary>
        public ControlCameraDelegate ControlCamera
        {
            set
            {
                this.Control_CommonControl_ShadeCorrectionControl.ControlCamera = value;
                this.Control_CommonControl_HazeControl.ControlCamera = value;
                this.Control_CommonControl_FocusControl.ControlCamera = value;
                this.Control_CommonControl_ExposureControl.ControlCamera = value;
            }
        }

        #endregion

        #region 調整コントロールへのアクセス

        public ShadeCorrectionControl ShadeCorrectionCtrl
        {
            get
            {
                return this.Control_CommonControl_ShadeCorrectionControl;
            }
        }

        public HazeControl HazeCtrl
        {
            get
            {
                return this.Control_CommonControl_HazeControl;
            }
        }

        public FocusControl FocusCtrl
        {
            get
            {
                return this.Control_CommonControl_FocusControl;
            }
        }

        public ExposureControl ExposureCtrl
        {
            get
            {
                return this.Control_CommonControl_ExposureControl;
            }
        }

        #endregion


        #region 調整画面の大きさ

        public Double TotalWidth
        {
            get
            {
                // Only the shade correction control's width is used, plus the stack panel's left
                // and right margins. For example, a width of 300 with margins of 5 and 5 gives
                // 310. CameraControl subtracts this value when it positions the floating window.
                return this.Control_CommonControl_ShadeCorrectionControl.Width + this.Control_StackPanel_AdminControls.Margin.Left + this.Control_StackPanel_AdminControls.Margin.Right;
            }
        }

        #endregion

        #region 露出設定のComboBox連携

        public AdminControlBase.ChangeComboBoxDropDownStateDelegate ChangeComboBoxDropDownState
        {
            set
            {
                // Only the exposure control receives this. CameraControl binds it to the floating
                // window's PauseResizingEvents.
                this.Control_CommonControl_ExposureControl.ChangeComboBoxDropDownState = value;
            }
        }

        #endregion

        #region カメラタイプ
        /// <summary>
        /// カメラ情報のカメラタイプが更新された場合に利用可能なオブジェクトの表示を更新します。
        /// </summary>
        public CameraType CamType
        {
            // Only the SupportFocus bit decides the branch, and any other bits are ignored.
            // FindResource throws if a key is missing, and the cast requires each resource to be a
            // double.
            set
            {
                // Focus is Hidden, not Collapsed, so it keeps its layout space. Later values with
                // SupportFocus make it visible again.
                if ((value & CameraType.SupportFocus) == 0)
                {
                    // フォーカスコントロールが存在しない場合は調整画面の最小大きさも小さくする
                    this.MinHeight = (double)this.FindResource("CMN_MinHeight_AdminControlNotSupportFocus");
                    this.Control_CommonControl_FocusControl.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.MinHeight = (double)this.FindResource("CMN_MinHeight_AdminControl");
                    this.Control_CommonControl_FocusControl.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion
        #endregion

        public AdminControl()
        {
            // Must run first, because the named sub-controls used below are created by
            // InitializeComponent.
            this.InitializeComponent();

            // 調整画面のコントロールの開閉状態を設定
            this.Control_CommonControl_ShadeCorrectionControl.IsOpenControl = true;
            this.Control_CommonControl_HazeControl.IsOpenControl = false;
            this.Control_CommonControl_FocusControl.IsOpenControl = true;
            this.Control_CommonControl_ExposureControl.IsOpenControl = false;
        }

        /// <summary>
        /// カメラ情報取得完了時の処理を行います。
        /// </summary>
        /// <param name="cameraInfo">カメラ情報</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // Each sub-control reads what it needs from the same CameraInformation instance. The
            // calls run one after another, in this order.
            this.Control_CommonControl_ShadeCorrectionControl.CameraInformationCompleted(cameraInfo);
            this.Control_CommonControl_HazeControl.CameraInformationCompleted(cameraInfo);
            this.Control_CommonControl_FocusControl.CameraInformationCompleted(cameraInfo);
            this.Control_CommonControl_ExposureControl.CameraInformationCompleted(cameraInfo);
        }
    }
}
