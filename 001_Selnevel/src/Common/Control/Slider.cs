/*
 * Extends the WPF slider with an IsThumbDragging flag. The flag is set when a thumb drag starts,
 * and cleared on the preview left-button release or on drag completion, whichever comes first.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// つまみのドラッグ中かどうかを返すスライダー
    /// </summary>
    public class Slider : System.Windows.Controls.Slider
    {
        /// <summary>
        /// つまみをドラッグ中ならtrue
        /// </summary>
        public bool IsThumbDragging { get; private set; }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            IsThumbDragging = true;
            base.OnThumbDragStarted(e);
        }

        /// <summary>
        /// 左ボタンを離した時点でドラッグ終了とする (つまみのドラッグ完了は、スライダーの PreviewMouseLeftButtonUp の処理より後に通知されるため)
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            IsThumbDragging = false;
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            // Also cleared here so the flag drops even when the drag ends without this slider's
            // preview button-up running first.
            IsThumbDragging = false;
            base.OnThumbDragCompleted(e);
        }
    }
}
