using System.Windows.Controls.Primitives;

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

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            IsThumbDragging = false;
            base.OnThumbDragCompleted(e);
        }
    }
}
