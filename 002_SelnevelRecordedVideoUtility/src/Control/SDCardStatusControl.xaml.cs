/*
 * Shows the camera's SD card state in a closable panel. Initialize first sets every value label to
 * "-", fetches SDCardInformation through the application's CameraCommunicator, and fills in the
 * mount status. When the card is mounted, it also fills in the used and total size and six
 * per-function save flags. It returns false when no information comes back or anything throws, and
 * true otherwise. The close button hides the panel and then raises Closed.
 */
#region Using
using System.Windows;
using Selnevel.Common;
using Selnevel.Common.Control;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
#endregion

namespace Selnevel.RecordedVideoUtility.Control
{
    public partial class SDCardStatusControl : UserControl
    {
        #region Delegate宣言
        /// <summary>
        /// ダイアログ終了用通知デリゲート
        /// </summary>
        public delegate void ClosedDelegate();
        #endregion

        #region public変数宣言
        /// <summary>
        /// Declared as an event, so outside code can only subscribe or unsubscribe, and only this
        /// class raises it.
        /// </summary>
        public event ClosedDelegate Closed;
        #endregion

        #region コンストラクタ/デストラクタ
        public SDCardStatusControl()
        {
            InitializeComponent();
        }
		#endregion

		#region public メソッド
		public bool Initialize()
		{
			// Dashes are set first so a failed or partial refresh does not show values from an
			// earlier call. Labels filled before an exception keep their new text.
			Control_Label_MountValue.Content = "-";
            Control_Label_CapacityValue.Content = "-";
            Control_Label_SDEventEnableValue.Content = "-";
            Control_Label_SDManualEnableValue.Content = "-";
            Control_Label_SDRecStreamEnableValue.Content = "-";
            Control_Label_SDTimerEnableValue.Content = "-";
            Control_Label_SDUplaodEnableValue.Content = "-";
            Control_Label_SDONVIFEnableValue.Content = "-";
            try
            {
                // カメラ本体のSDカード情報を取得する
                Selnevel.Common.NetWork.CardCtrl.SDCardInformation info = ((App)App.Current).CameraCommunicator.GetSDCardInformation();
                // Returns false with every label still showing "-".
                if (null == info)
                {
                    return false;
                }

                // A status not listed here leaves the mount label at "-".
                switch (info.Status)
                {
                    // SDカードマウント中
                    case Selnevel.Common.NetWork.CardCtrl.SDCardInformation.StatusList.MOUNTED:
                        Control_Label_MountValue.Content = (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelMountValue_SDMounted");
                        break;
                    // SDカードマウント失敗
                    case Selnevel.Common.NetWork.CardCtrl.SDCardInformation.StatusList.NOT_MOUNTED:
                        Control_Label_MountValue.Content = (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelMountValue_SDNotMounted");
                        break;
                    // SDカード未装着
                    case Selnevel.Common.NetWork.CardCtrl.SDCardInformation.StatusList.NOSTATUS:
                        Control_Label_MountValue.Content = (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelMountValue_SDNoInsert");
                        break;
                }

                // SDカードマウント中
                if (info.Status == Selnevel.Common.NetWork.CardCtrl.SDCardInformation.StatusList.MOUNTED)
                {
                    // Both figures are divided by 1024 before being placed into the format
                    // resource.
                    Control_Label_CapacityValue.Content = string.Format(
                        (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelCapacityValue_Format"),
                        (info.Used / 1024).ToString(), (info.Capacity / 1024).ToString());

                    // UsingStates is read by position: 2 event, 4 manual, 0 recording stream, 3
                    // timer, 1 upload, 5 ONVIF. Zero means saving is enabled and any other value
                    // means disabled. An array shorter than six entries throws, and the catch
                    // turns that into false.
                    if (info.OperatingState != Selnevel.Common.NetWork.CardCtrl.SDCardInformation.OperatingStateList.NEWCARD)
                    {
                        // 録画制御設定取得時、使用状況が「新しいカード」ではない
                        Control_Label_SDEventEnableValue.Content = (0 == info.UsingStates[2]) ?
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") :
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable");
                        Control_Label_SDManualEnableValue.Content = (0 == info.UsingStates[4]) ?
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") :
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable");
                        Control_Label_SDRecStreamEnableValue.Content = (0 == info.UsingStates[0]) ?
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") :
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable");
                        Control_Label_SDTimerEnableValue.Content = (0 == info.UsingStates[3]) ?
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") :
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable");
                        Control_Label_SDUplaodEnableValue.Content = (0 == info.UsingStates[1]) ?
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") :
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable");
                        Control_Label_SDONVIFEnableValue.Content = (0 == info.UsingStates[5]) ?
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveEnable") :
                            (string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable");
                    }
                    else
                    {
                        // 録画制御設定取得時、使用状況が「新しいカード」
                        Control_Label_SDEventEnableValue.Content = Control_Label_SDManualEnableValue.Content =
                           Control_Label_SDRecStreamEnableValue.Content = Control_Label_SDTimerEnableValue.Content = Control_Label_SDUplaodEnableValue.Content =
                             Control_Label_SDONVIFEnableValue.Content =(string)((App)App.Current).FindResource("Content_SDCardStatusControlLabelSDSaveEnableValue_SaveDisable");
                    }
                }
            }
            catch { return false; }
			// Also reached when the card is not mounted, leaving the size and flag labels at "-".
			return true;
		}
		#endregion

		#region private メソッド
		/// <summary>
        /// 閉じるボタンクリック時のハンドラ
        /// </summary>
        /// <param name="sender">閉じるボタン</param>
        /// <param name="e">送信イベントハンドラ</param>
		private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
		{
            // Hides the panel before raising Closed so handlers already see it hidden.
            this.Visibility = Visibility.Hidden;
            if (null != Closed)
            {
                Closed();
            }
		}
		#endregion
    }
}
