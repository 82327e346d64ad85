/*
 * Shows a single button that reflects whether the camera control right is held and asks the owner
 * to claim or yield it. Clicking the button only sends the opposite of the current state through
 * the ControlRight delegate. The displayed state changes only when the IsControlRight setter is
 * called, and that setter restyles the button on the UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Selnevel.SXGATools.Common.Control
{
    public partial class ControlRightControl : UserControl
    {
        #region メンバ変数および定数

        /// <summary>
        /// カメラ制御権コントロールの状態が変化した時に送信するデリゲート
        /// </summary>
        /// <param name="isClaim">カメラ制御権を獲得するか開放するか</param>
        public delegate void ControlRightDelegate(bool isClaim);
        /// <summary>
        /// Called with true to claim and false to yield; it is left null until the owner assigns
        /// it.
        /// </summary>
        public ControlRightDelegate ControlRight = null;

        /// <summary>
        /// カメラ制御権を持っているかどうか
        /// </summary>
        private bool isControlRight = false;

        /// <summary>
        /// Styles looked up once in the constructor; if either lookup fails the exception is
        /// swallowed and the later fields stay null.
        /// </summary>
        private Style controlRightSelectButton;
        private Style controlRightNormalButton;
        #endregion

        #region コンストラクタ

        public ControlRightControl()
        {
            InitializeComponent();

            try
            {
                controlRightSelectButton = (Style)this.FindResource("ControlRightSelectButton");
                controlRightNormalButton = (Style)this.FindResource("ControlRightNormalButton");
            }
            catch
            {
            }
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// コントロールが有効な時は、カメラ制御権があることを示します。
        /// コントロールが無効な時は、カメラ制御権がないことを示します。
        /// </summary>
        public bool IsControlRight
        {
            get
            {
                return isControlRight;
            }
            set
            {
                isControlRight = value;
                ControlProperty.SetControlPropertyDelegate SetControlProperty = new ControlProperty.SetControlPropertyDelegate(SetControlRightControlProperty);
                // Synchronous Dispatcher.Invoke, so the style has changed by the time the setter
                // returns, whichever thread calls it.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, SetControlProperty, ControlProperty.PropertyType.CtrlRight, null);
            }
        }

        #endregion
        #region cbコントロールイベント

        /// <summary>
        /// CB
        /// ボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Button_ControlRightControl_Click(object sender, RoutedEventArgs e)
        {
            if (ControlRight != null)
            {
                // The local flag is not changed here; it changes only when the owner later sets
                // IsControlRight.
                ControlRight(!isControlRight);
            }
        }

        #region 制御メソッド（プロパティ名毎にメソッド化）

        private void SetControlRightControlProperty(ControlProperty.PropertyType propType, object propValue)
        {
            switch (propType)
            {
                #region カメラ制御権コントロール
                case ControlProperty.PropertyType.CtrlRight:
                    // The propValue argument is ignored; the style is chosen from the stored
                    // IsControlRight value.
                    if (IsControlRight)
                    {
                        Control_Button_ControlRightControl.Style = controlRightSelectButton;
                    }
                    else
                    {
                        Control_Button_ControlRightControl.Style = controlRightNormalButton;
                    }
                    break;
                #endregion
            }
        }
        #endregion

        #endregion
    }
}
