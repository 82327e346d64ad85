/*
 * Wraps a timeline slider as a whole-number position picker and raises ValueChanged only at
 * settled points: after code sets Value, when the left mouse button is released, and when a Left
 * or Right arrow key is released. All three paths go through Control_Slider_Timeline_ValueChanged.
 * That method stays silent while the thumb is being dragged, so positions passed through during a
 * drag are not reported.
 */
#region Using
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
#endregion

namespace Selnevel.RecordedVideoUtility.Control
{
    /// <summary>
    /// 再生位置指定スライダコントロール
    /// </summary>
    public partial class MovieTimelineControl : UserControl
    {
        #region Delegate宣言
        /// <summary>
        /// 値変更通知デリゲート
        /// </summary>
        public delegate void ValueChangedDelegate();
        #endregion

        #region public変数宣言
        /// <summary>
        /// This is a plain delegate field, so assigning it with = replaces any earlier listener. It
        /// carries no arguments, so listeners read Value to learn the new position.
        /// </summary>
        public ValueChangedDelegate ValueChanged;
        #endregion

        #region プロパティ定義
        /// <summary>
        /// スライダーの最小値を取得または設定します。
        /// 
        /// <value>型：<see cref="System.Int32"/></value>
        /// </summary>
        public int Minimum
        {
            get
            {
                // The cast truncates the slider's double toward zero, so 12.7 reads as 12.
                return (int)Control_Slider_Timeline.Minimum;
            }
            set
            {
                Control_Slider_Timeline.Minimum = value;
            }
        }

        /// <summary>
        /// スライダーの最大値を取得または設定します。
        /// 
        /// <value>型：<see cref="System.Int32"/></value>
        /// </summary>
        public int Maximum
        {
            get
            {
                return (int)Control_Slider_Timeline.Maximum;
            }
            set
            {
                Control_Slider_Timeline.Maximum = value;
            }
        }

        /// <summary>
        /// スライダーの値を取得または設定します。
        /// 
        /// <value>型：<see cref="System.Int32"/></value>
        /// </summary>
        public int Value
        {
            get
            {
                return (int)Control_Slider_Timeline.Value;
            }
            set
            {
                // Clamps to the slider's range. With Minimum 0 and Maximum 100, setting 150 stores
                // 100 and setting -5 stores 0.
                if ( Control_Slider_Timeline.Maximum < value )
                {
                    Control_Slider_Timeline.Value = Control_Slider_Timeline.Maximum;
                }
                else  if ( Control_Slider_Timeline.Minimum > value )
                {
                    Control_Slider_Timeline.Value = Control_Slider_Timeline.Minimum;
                }
                else
                {
                    Control_Slider_Timeline.Value = value;
                }
                // Notifies even when the stored value did not change, unless a thumb drag is in
                // progress.
                Control_Slider_Timeline_ValueChanged();
            }
        }
        #endregion

        #region コンストラクタ/デストラクタ
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public MovieTimelineControl()
        {
            InitializeComponent();
        }
        #endregion

        #region private メソッド
        /// <summary>
        /// スライダが離されたとき呼ばれるイベント
        /// </summary>
        /// <param name="sender">対象オブジェクト</param>
        /// <param name="e">イベントハンドラ</param>
        private void TimelineSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Snaps the fractional position left by mouse input to a whole number, so the
            // displayed position matches what Value returns. Math.Round rounds halves to even, so
            // 2.5 becomes 2 and 3.5 becomes 4.
            Control_Slider_Timeline.Value = (int)System.Math.Round(Control_Slider_Timeline.Value);
            Control_Slider_Timeline_ValueChanged();
        }

        private void TimelineSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks every other key as handled so the slider cannot be moved by Up, Down, PageUp,
            // Home or End. Tab is let through so focus can still leave the control.
            if ((Key.Left != e.Key)
                && (Key.Right != e.Key)
                && (Key.Tab != e.Key))
            {
                e.Handled = true;
            }
        }

        private void TimelineSlider_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Notifying on key-up gives one notification per press. A held arrow key repeats
            // KeyDown many times but raises KeyUp once.
            if ((Key.Left == e.Key) || (Key.Right == e.Key))
            {
                Control_Slider_Timeline_ValueChanged();
            }
        }

        private void Control_Slider_Timeline_ValueChanged()
        {
            // Skips notification mid-drag and when nobody is listening.
            if ( (!Control_Slider_Timeline.IsThumbDragging) && (this.ValueChanged != null) )
            {
                this.ValueChanged();
            }
        }
        #endregion
    }
}
