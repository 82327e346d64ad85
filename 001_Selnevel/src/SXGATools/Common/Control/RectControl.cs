/*
 * Draws a movable, resizable rectangle as a WPF user control, placed in its parent by its Margin
 * and dragged with the left mouse button. The drawn Rectangle has the content size, while the
 * control itself is larger by AssistThickness on every side; that band plus the border is where
 * GetAreaType reports edges and corners. While a drag is active, MouseMove records the pointer in
 * the parent's coordinates and hands it to MoveByDrag, ResizeByDrag or ResizeUniformByDrag. These
 * work from the position, area and rectangle that SetDragState saved at button down, clamp through
 * KeepInMovableRegion, and write back through RectValue.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Selnevel.SXGATools.Common.Control
{
    /// <summary>
    /// レクトコントロールクラスです。<br />
    /// for C# 3.0
    /// </summary>
    public class RectControl : UserControl
    {
        //委譲
        public delegate void DragDelegate();
        //イベント
        public RectControl.DragDelegate DragEnterCompleted;
        /// <summary>
        /// DragEnterCompleted is called by SetDragState when a drag starts, and this one is called
        /// when it ends. Each of these plain delegate fields is skipped while null.
        /// </summary>
        public RectControl.DragDelegate DragLeaveCompleted;
        /// <summary>
        /// Called after each MouseMove step during a drag. For an edge grab it fires even when the
        /// control is neither resizeable nor movable and nothing changed.
        /// </summary>
        public RectControl.DragDelegate DragMoveCompleted;
        //ドラッグ時領域を示す列挙型
        [FlagsAttribute]
        public enum AreaType
        {
            /// <summary>
            /// Bits combine, so a corner is two edges, e.g. North | West is 0x05. Inside is
            /// reported only when no edge bit is set, and None (0) is the area held when no drag is
            /// active.
            /// </summary>
            North = 0x01,
            South = 0x02,
            West = 0x04,
            East = 0x08,
            Inside = 0x10,
            None = 0x00
        }

        /// <summary>
        /// The parent, found in Loaded. Pointer positions for moving and resizing are measured in
        /// its coordinates, and MouseMove does nothing while this is null.
        /// </summary>
        protected FrameworkElement owner;
        //描画図形
        protected Rectangle drawRect = new Rectangle() { Width = 0, Height = 0 };
        //マウスが動く前のカーソル
        protected Cursor defaultCursor;
        //ドラッグ中を表す値
        protected bool isDragging;
        //マウスがオーバーしている座標
        protected Point overPoint;
        //マウスがオーバーしている領域
        protected RectControl.AreaType overArea;
        //ドラッグが開始された座標
        protected Point downPoint;
        //ドラッグが開始された領域
        protected RectControl.AreaType downArea;

        /// <summary>
        /// Width of the grab band added on each side of the drawn rectangle, so the control's own
        /// size is the content size plus twice this. A change only reaches the control's size on
        /// the next Width or Height assignment.
        /// </summary>
        protected double assistThickness = 2;
        public double AssistThickness
        {
            get { return assistThickness; }
            set { assistThickness = value; }
        }

        /// <summary>コンテンツの幅(Nan==Auto)を取り出す。<br />for C# 3.0</summary>
        public double Width
        {
            get { return this.drawRect.Width; }
            set
            {
                // Clamps to MinWidth first and then MaxWidth, so MaxWidth wins if the two cross,
                // and then widens the control by the band on both sides. With value 100 and
                // AssistThickness 2, the drawn width is 100 and the control width is 104.
                double tmpWidth = Math.Max(value, this.MinWidth);
                this.drawRect.Width = Math.Min(tmpWidth, this.MaxWidth);
                base.Width = this.drawRect.Width + AssistThickness * 2;
            }
        }

        /// <summary>コンテンツの高さ(Nan==Auto)を取り出す。<br />for C# 3.0</summary>
        public double Height
        {
            get { return this.drawRect.Height; }
            set
            {
                // Same rule as Width: drawn height clamped to MinHeight..MaxHeight, control height
                // plus twice the band.
                double tmpHeight = Math.Max(value, this.MinHeight);
                this.drawRect.Height = Math.Min(tmpHeight, this.MaxHeight);
                base.Height = this.drawRect.Height + AssistThickness * 2;
            }
        }

        /// <summary>コンテンツの最大幅(PositiveInfinity==MaxWidth)を取り出す。<br />for C# 3.0</summary>
        public double MaxWidth
        {
            get { return this.drawRect.MaxWidth; }
            set { this.drawRect.MaxWidth = value; }
        }

        /// <summary>コンテンツの最大高さ(PositiveInfinity==MaxHeight)を取り出す。<br />for C# 3.0</summary>
        public double MaxHeight
        {
            get { return this.drawRect.MaxHeight; }
            set { this.drawRect.MaxHeight = value; }
        }

        /// <summary>コンテンツの最小幅(0==MinWidth)を取り出す。<br />for C# 3.0</summary>
        public double MinWidth
        {
            get { return this.drawRect.MinWidth; }
            set { this.drawRect.MinWidth = value; }
        }

        /// <summary>コンテンツの最小高さ(0==MinHeight)を取り出す。<br />for C# 3.0</summary>
        public double MinHeight
        {
            get { return this.drawRect.MinHeight; }
            set { this.drawRect.MinHeight = value; }
        }

        /// <summary>コンテンツの縁の太さを取り出す。<br />for C# 3.0</summary>
        public double BorderThickness
        {
            // The stroke thickness also widens the edge hit bands in GetAreaType.
            get { return this.drawRect.StrokeThickness; }
            set { this.drawRect.StrokeThickness = value; }
        }

        /// <summary>コンテンツの縁の色を取り出す。<br />for C# 3.0</summary>
        public Brush BorderBrush
        {
            get { return this.drawRect.Stroke; }
            set { this.drawRect.Stroke = value; }
        }

        /// <summary>コンテンツの背景の色を取り出す。<br />for C# 3.0</summary>
        public Brush Background
        {
            // Hides the control's own Background and maps to the drawn rectangle's Fill. The
            // constructor sets the base brush to transparent separately.
            get { return this.drawRect.Fill; }
            set { this.drawRect.Fill = value; }
        }

        [DefaultValue(false)]
        public virtual bool IsResizeable { get; set; }

        [DefaultValue(false)]
        public virtual bool IsUniform { get; set; }

        [DefaultValue(false)]
        public virtual bool IsMovable { get; set; }

        protected Rect movableRegion = Rect.Empty;
        /// <summary>
        /// Bounds, in the parent's coordinates, that the rectangle is kept within. Rect.Empty turns
        /// the limit off. Storing happens before the check, so setting Empty does clear the old
        /// limit.
        /// </summary>
        public virtual Rect MovableRegion
        {
            get { return this.movableRegion; }
            set
            {
                this.movableRegion = value;
                if (value.IsEmpty)
                { return; }

                // The current rectangle is pulled inside at once, but only once it has a numeric
                // position.
                Rect rect = this.RectValue;
                if (!rect.IsEmpty && !(double.IsNaN(rect.Left) || double.IsNaN(rect.Top)))
                {
                    this.KeepInMovableRegion(ref rect);
                    this.RectValue = rect;
                }
            }
        }

        /// <summary>
        /// Holds edge coordinates rather than a position and size, with NaN marking an unset side.
        /// A single NaN side makes the whole region empty.
        /// </summary>
        public class Region
        {
            public double Left { get; set; }
            public double Top { get; set; }
            public double Right { get; set; }
            public double Bottom { get; set; }
            /// <summary>
            /// Builds a new all-NaN instance on each read, so callers never share one object.
            /// </summary>
            public static Region Empty
            {
                get
                {
                    Region region = new Region();
                    region.Left = Double.NaN;
                    region.Top = Double.NaN;
                    region.Right = Double.NaN;
                    region.Bottom = Double.NaN;
                    return region;
                }
            }
            public bool IsEmpty
            {
                get
                {
                    return Double.IsNaN(this.Left) || Double.IsNaN(this.Top) || Double.IsNaN(this.Right) || Double.IsNaN(this.Bottom);
                }
            }
        }
        protected Region innerMovableRegion = Region.Empty;
        /// <summary>
        /// The rectangle may not be moved or sized wholly away from this region.
        /// KeepInMovableRegion shifts it back until it at least reaches the region on each axis.
        /// Both null and empty disable the rule, and a non-empty value applies it to the current
        /// rectangle at once.
        /// </summary>
        public virtual Region InnerMovableRegion
        {
            get { return this.innerMovableRegion; }
            set
            {
                this.innerMovableRegion = value;
                if (value == null || value.IsEmpty)
                { return; }

                Rect rect = this.RectValue;
                if (!rect.IsEmpty && !(double.IsNaN(rect.Left) || double.IsNaN(rect.Top)))
                {
                    this.KeepInMovableRegion(ref rect);
                    this.RectValue = rect;
                }
            }
        }

        /// <summary>
        /// The drawn rectangle in the parent's coordinates. Both directions go through the centre
        /// of the control, which is placed by Margin under Left/Top alignment.
        /// </summary>
        public virtual Rect RectValue
        {
            get
            {
                // With Margin (8,18), content 100×50 and AssistThickness 2, the control is 104×54,
                // the centre is (60,45), and the result is (10,20,100,50).
                Point point = new Point(this.Margin.Left + base.Width / 2, this.Margin.Top + base.Height / 2);
                return new Rect(point.X - this.Width / 2, point.Y - this.Height / 2, this.Width, this.Height);
            }
            set
            {
                // Width and Height may clamp the size, but the centre below comes from the
                // requested rectangle. A clamped rectangle therefore stays centred where the
                // requested one was.
                this.Width = value.Width;
                this.Height = value.Height;

                // Position is applied when either Left or Top is a number. When both are NaN, only
                // the size changes.
                if (!double.IsNaN(value.Left) || !double.IsNaN(value.Top))
                {
                    Point point = new Point(value.Left + value.Width / 2, value.Top + value.Height / 2);
                    // Inverse of the getter. For (10,20,100,50) with band 2, the control is 104×54
                    // and the left and top margins become (8,18).
                    this.Margin = new Thickness(point.X - base.Width / 2, point.Y - base.Height / 2, -this.assistThickness, -this.assistThickness);
                }
            }
        }

        protected double aspectRatio = Double.NaN;
        /// <summary>
        /// Height divided by width. An explicitly set value wins, and NaN restores the automatic
        /// ratio. During a drag the ratio comes from the drag-start rectangle, so it does not drift
        /// as the rectangle changes; outside a drag it comes from the current one.
        /// </summary>
        public virtual double AspectRatio
        {
            get
            {
                if (!double.IsNaN(this.aspectRatio))
                { return this.aspectRatio; }

                Rect rectValue = this.isDragging ? this.oldRect : this.RectValue;
                return rectValue.Height / rectValue.Width;
            }
            set { this.aspectRatio = value; }
        }

        /// <summary>
        /// Snapshot of RectValue taken when a drag starts and reset to Empty when it ends.
        /// MoveByDrag, ResizeByDrag and ResizeUniformByDrag compute from it rather than from the
        /// live rectangle.
        /// </summary>
        protected Rect oldRect = Rect.Empty;
        public virtual Rect OldRect
        {
            get
            {
                return this.oldRect;
            }
        }

        public virtual RectControl.AreaType DownArea { get { return this.downArea; } }

        public RectControl()
        {
            // Left/Top alignment makes Margin.Left and Margin.Top an offset from the parent's
            // top-left corner, which RectValue relies on.
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Top;
            // Sets base.Background, not the hidden Background. A transparent brush lets the whole
            // control, band included, receive mouse input, which a null background would not.
            base.Background = Brushes.Transparent;
            //イベント
            this.Initialized += new EventHandler(UserControl_Initialized);
            this.Loaded += new RoutedEventHandler(UserControl_Loaded);
            this.MouseMove += new MouseEventHandler(UserControl_MouseMove);
            this.MouseEnter += new MouseEventHandler(UserControl_MouseEnter);
            this.MouseLeave += new MouseEventHandler(UserControl_MouseLeave);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(UserControl_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(UserControl_MouseLeftButtonUp);
            this.LostMouseCapture += new MouseEventHandler(UserControl_LostMouseCapture);
        }
        /// <summary>
        /// True only while dragging a movable control that was grabbed inside. MouseMove uses this
        /// to decide which area sets the cursor.
        /// </summary>
        public virtual bool IsMoving
        {
            get
            {
                return this.isDragging && this.IsMovable && (downArea & RectControl.AreaType.Inside) != 0;
            }
        }
        /// <summary>
        /// The Rectangle is made with the field, before any size setter runs, because every size
        /// property reads drawRect; here it is only created if still missing.
        /// </summary>
        protected virtual void UserControl_Initialized(Object sender, EventArgs e)
        {
            //Rectangleを選択領域の大きさ(大きさ0を前提に)。
            if (drawRect == null)
            {
                drawRect = new Rectangle();
                drawRect.Width = 0;
                drawRect.Height = 0;
            }
            //コンテンツがパネルでなければパネルに包む。
            if (this.Content == null || !(this.Content is Panel))
            {
                // Content that is not a Panel has no Children to insert into, so it moves into a
                // new Grid. It is detached first because an element can have only one parent.
                Grid grid = new Grid();
                UIElement content = (this.Content as UIElement);
                if (content != null)
                {
                    this.Content = null;
                    grid.Children.Add(content);
                }
                this.Content = grid;
            }
            //Rectangleを先頭に挿入。
            ((Panel)this.Content).Children.Insert(0, this.drawRect);
        }
        protected virtual void UserControl_Loaded(Object sender, RoutedEventArgs e)
        {
            // If the parent is not a FrameworkElement, owner stays null and MouseMove ignores the
            // pointer.
            this.owner = (this.Parent as FrameworkElement);
            // Limits the rectangle to the parent's size at load, (0,0) to (ActualWidth,
            // ActualHeight). Later parent resizes do not update it.
            this.MovableRegion = (this.owner == null) ? Rect.Empty : new Rect(0, 0, this.owner.ActualWidth, this.owner.ActualHeight);
        }
        protected virtual RectControl.AreaType GetAreaType(Point p)
        {
            // Each edge band is BorderThickness plus twice the band wide, capped at half the
            // control so opposite bands meet at the middle. For a control 104 wide with border 1
            // and band 2, X ≤ 5 is West and X ≥ 99 is East.
            double west = Math.Min(this.BorderThickness + AssistThickness * 2, base.Width / 2);
            double north = Math.Min(this.BorderThickness + AssistThickness * 2, base.Height / 2);
            double east = Math.Max(base.Width - this.BorderThickness - AssistThickness * 2, base.Width / 2);
            double south = Math.Max(base.Height - this.BorderThickness - AssistThickness * 2, base.Height / 2);
            RectControl.AreaType areaType = RectControl.AreaType.None;
            if (p.X <= west)
            { areaType |= RectControl.AreaType.West; }
            if (south <= p.Y)
            { areaType |= RectControl.AreaType.South; }
            if (east <= p.X)
            { areaType |= RectControl.AreaType.East; }
            if (p.Y <= north)
            { areaType |= RectControl.AreaType.North; }

            // With no edge bit set the point is Inside. On a control no wider than twice the edge
            // band, every X falls in West or East, so Inside cannot occur.
            return areaType != RectControl.AreaType.None ? areaType : RectControl.AreaType.Inside;
        }
        protected virtual System.Windows.Input.Cursor GetCursor(RectControl.AreaType type)
        {
            //なし。
            if (type == RectControl.AreaType.None)
            { return this.defaultCursor; }
            //内側。
            if ((type & RectControl.AreaType.Inside) != 0)
            { return !this.IsMovable ? this.defaultCursor : Cursors.SizeAll; }

            // With resizing off, edges act like the inside and show the move cursor only for a
            // movable control. Otherwise the cursor saved on MouseEnter is used. Corner pairs are
            // tested before single edges, so North|West gets the diagonal cursor rather than
            // SizeNS.
            if (!this.IsResizeable)
            { return !this.IsMovable ? this.defaultCursor : Cursors.SizeAll; }
            //左上←→右下。
            if ((type & (RectControl.AreaType.North | RectControl.AreaType.West)) == (RectControl.AreaType.North | RectControl.AreaType.West)
                || (type & (RectControl.AreaType.South | RectControl.AreaType.East)) == (RectControl.AreaType.South | RectControl.AreaType.East))
            { return Cursors.SizeNWSE; }
            //右上←→左下。
            if ((type & (RectControl.AreaType.North | RectControl.AreaType.East)) == (RectControl.AreaType.North | RectControl.AreaType.East)
                || (type & (RectControl.AreaType.South | RectControl.AreaType.West)) == (RectControl.AreaType.South | RectControl.AreaType.West))
            { return Cursors.SizeNESW; }
            //上・下。
            if ((type & RectControl.AreaType.North) != 0
                || (type & RectControl.AreaType.South) != 0)
            { return Cursors.SizeNS; }
            //左・右。
            if ((type & RectControl.AreaType.West) != 0
                || (type & RectControl.AreaType.East) != 0)
            { return Cursors.SizeWE; }
            return this.defaultCursor;
        }
        protected virtual void MoveByDrag()
        {
            if (!this.isDragging || !this.IsMovable)
            { return; }
            //移動値計算。
            double x = this.overPoint.X - this.downPoint.X;
            double y = this.overPoint.Y - this.downPoint.Y;
            // Keeps the drag-start size and shifts by the pointer's travel since button down. With
            // oldRect (10,20,100,50), down (30,40) and now (45,35), the result is (25,15,100,50)
            // before clamping.
            Rect rect = new Rect(
                this.oldRect.Left + x,
                this.oldRect.Top + y,
                this.oldRect.Width,
                this.oldRect.Height);
            this.KeepInMovableRegion(ref rect);
            this.RectValue = rect;
        }

        /// <summary>
        /// Centres the rectangle on overPt, given in the parent's coordinates, and keeps its size.
        /// For size 100×50 and overPt (200,100), the result is (150,75,100,50) before clamping.
        /// Does nothing during a drag or when the control is not movable.
        /// </summary>
        public void MoveByMouseClick(Point overPt, Point thisPt)
        {
            if (!this.isDragging && this.IsMovable)
            {
                //this の中心点を基準にする。
                this.overPoint = overPt;
                this.overPoint.X -= this.Width / 2;
                this.overPoint.Y -= this.Height / 2;
                Point downPt = thisPt;
                downPt.X -= this.Width / 2;
                downPt.Y -= this.Height / 2;
                // thisPt is shifted by the same half size before classifying. The area goes into
                // overArea, which the next SetDragState(true) takes as the down area.
                this.overArea = this.GetAreaType(downPt);
                //this のアクションを実行。
                Rect rect = new Rect(this.overPoint.X, this.overPoint.Y, this.Width, this.Height);
                this.KeepInMovableRegion(ref rect);
                this.RectValue = rect;
            }
        }

        protected virtual void ResizeByDrag()
        {
            if (!this.isDragging || !this.IsResizeable || this.IsUniform)
            { return; }
            //リサイズ値計算。
            Point distPoint = new Point(this.oldRect.Left, this.oldRect.Top);
            // The anchor is the drag-start corner opposite the grabbed edge: top-left by default,
            // the right side for a West grab, and the bottom for a North grab.
            if ((downArea & RectControl.AreaType.West) != 0)
            { distPoint.X = this.oldRect.Right; }
            if ((downArea & RectControl.AreaType.North) != 0)
            { distPoint.Y = this.oldRect.Bottom; }
            Point point1 = distPoint;
            //左右。
            if ((this.downArea & (RectControl.AreaType.West | RectControl.AreaType.East)) != 0)
            {
                double x, w;

                // The rectangle spans from the anchor to the pointer's clamped X and flips past
                // the anchor. Take oldRect (10,20,100,50) with a West grab, so the anchor X is
                // 110. Pointer X 40 gives x −70, left 40 and width 70; pointer X 150 gives left
                // 110 and width 40.
                point1.X = this.overPoint.X;
                this.KeepInMovableRegion(ref point1, distPoint);
                x = point1.X - distPoint.X;
                w = x < 0 ? (distPoint.X + x) : distPoint.X;
                //適用。
                this.RectValue = new Rect(w, this.RectValue.Top, Math.Abs(x), this.RectValue.Height);
            }
            //上下。
            if ((this.downArea & (RectControl.AreaType.North | RectControl.AreaType.South)) != 0)
            {
                double y, h;

                // Repeats the span rule for Y, keeping the left and width just written, so a
                // corner grab updates both axes.
                point1.Y = this.overPoint.Y;
                this.KeepInMovableRegion(ref point1, distPoint);
                y = point1.Y - distPoint.Y;
                h = y < 0 ? (distPoint.Y + y) : distPoint.Y;
                //適用。
                this.RectValue = new Rect(this.RectValue.Left, h, this.RectValue.Width, Math.Abs(y));
            }
        }

        protected virtual void ResizeUniformByDrag()
        {
            if (!this.isDragging || !this.IsResizeable || !this.IsUniform)
            { return; }
            //リサイズ値計算:ドラッグ開始時の中心点から移動点までの距離。
            Point baseCenter = new Point(
                this.oldRect.Left + this.oldRect.Width / 2,
                this.oldRect.Top + this.oldRect.Height / 2);
            // The pointer's offset from the drag-start centre is half the new size, and
            // KeepAspectRatio with isLargeScale enlarges the short side. With oldRect
            // (0,0,100,50), ratio 0.5 and pointer (90,30), the offset (40,5) becomes (40,20).
            Point size = this.overPoint;
            double width = size.X - baseCenter.X;
            double height = size.Y - baseCenter.Y;

            this.KeepAspectRatio(ref width, ref height, true);

            size.X = baseCenter.X + width;
            size.Y = baseCenter.Y + height;
            // Clamps the pointer-side corner first, then mirrors it through the centre and clamps
            // that corner too.
            this.KeepInMovableRegion(ref size, baseCenter);

            Point pt1 = size;
            pt1.Offset(-(size.X - baseCenter.X) * 2, -(size.Y - baseCenter.Y) * 2);
            this.KeepInMovableRegion(ref pt1, baseCenter);
            // If clamping moved the mirrored corner, the pointer side becomes the mirror of the
            // clamped point, so both halves stay equal and inside.
            if (pt1.X != size.X - (size.X - baseCenter.X) * 2)
            {
                size.X = pt1.X - (pt1.X - baseCenter.X) * 2;
            }
            if (pt1.Y != size.Y - (size.Y - baseCenter.Y) * 2)
            {
                size.Y = pt1.Y - (pt1.Y - baseCenter.Y) * 2;
            }

            // Continuing the example, corner (90,45) gives width 80, height 40 and the rectangle
            // (10,5,80,40), still centred on (50,25).
            width = Math.Abs(size.X - baseCenter.X) * 2;
            height = Math.Abs(size.Y - baseCenter.Y) * 2;
            double x = baseCenter.X - width / 2;
            double y = baseCenter.Y - height / 2;
            //適用。
            this.RectValue = new Rect(x, y, width, height);
        }

        /// <summary>
        /// Makes height/width equal AspectRatio while keeping each sign, with zero counted as
        /// positive. isLargeScale true keeps the larger box the inputs imply, and false keeps the
        /// smaller one. With ratio 0.5, width 40 and height 5, the first gives height 20 and the
        /// second gives width 10. Does nothing unless IsUniform.
        /// </summary>
        protected virtual void KeepAspectRatio(ref double width, ref double height, bool isLargeScale)
        {
            if (!this.IsUniform)
            { return; }

            double vx = width == 0 ? 1 : width / Math.Abs(width);
            double vy = height == 0 ? 1 : height / Math.Abs(height);

            if (isLargeScale && Math.Abs(width) * this.AspectRatio > Math.Abs(height))
            {
                height = Math.Abs(width) * this.AspectRatio * vy;
            }
            else if (!isLargeScale && Math.Abs(width) * this.AspectRatio < Math.Abs(height))
            {
                height = Math.Abs(width) * this.AspectRatio * vy;
            }
            else
            {
                width = Math.Abs(height) / this.AspectRatio * vx;
            }
        }

        /// <summary>
        /// Clamps one corner of a rectangle whose opposite corner or centre is basePoint. Inside
        /// MovableRegion each axis is clamped, and when uniform the offset from basePoint is shrunk
        /// back to AspectRatio so the clamp cannot break the ratio.
        /// </summary>
        protected virtual void KeepInMovableRegion(ref Point point, Point basePoint)
        {
            Rect movableRegion = this.MovableRegion;
            if (!movableRegion.IsEmpty)
            {
                point.X = Math.Max(point.X, this.MovableRegion.Left);
                point.X = Math.Min(point.X, this.MovableRegion.Right);
                point.Y = Math.Max(point.Y, this.MovableRegion.Top);
                point.Y = Math.Min(point.Y, this.MovableRegion.Bottom);

                if (this.IsUniform)
                {
                    double tmpX = point.X - basePoint.X;
                    double tmpY = point.Y - basePoint.Y;
                    this.KeepAspectRatio(ref tmpX, ref tmpY, false);
                    point.X = basePoint.X + tmpX;
                    point.Y = basePoint.Y + tmpY;
                }
            }
            // A side of InnerMovableRegion is enforced only when both points lie beyond it, so a
            // span from basePoint to point always reaches that side. With inner Left 100, base X
            // 20 and point X 50, the point moves to X 100.
            if (this.InnerMovableRegion != null && !this.InnerMovableRegion.IsEmpty)
            {
                if (point.X < this.InnerMovableRegion.Left && basePoint.X < this.InnerMovableRegion.Left)
                { point.X = this.InnerMovableRegion.Left; }
                if (point.X > this.InnerMovableRegion.Right && basePoint.X > this.InnerMovableRegion.Right)
                { point.X = this.InnerMovableRegion.Right; }
                if (point.Y < this.InnerMovableRegion.Top && basePoint.Y < this.InnerMovableRegion.Top)
                { point.Y = this.InnerMovableRegion.Top; }
                if (point.Y > this.InnerMovableRegion.Bottom && basePoint.Y > this.InnerMovableRegion.Bottom)
                { point.Y = this.InnerMovableRegion.Bottom; }
            }
        }

        /// <summary>
        /// Caps the size at MovableRegion's size and, when uniform, shrinks to the ratio with a
        /// half-shift toward the centre. It then shifts the rectangle inside; overflow on the right
        /// or bottom wins over the left or top.
        /// </summary>
        protected virtual void KeepInMovableRegion(ref Rect rect)
        {
            Rect movableRegion = this.MovableRegion;
            if (!movableRegion.IsEmpty)
            {
                double w = Math.Min(rect.Width, MovableRegion.Width);
                double h = Math.Min(rect.Height, MovableRegion.Height);
                if (this.IsUniform)
                {
                    this.KeepAspectRatio(ref w, ref h, false);
                    if (w != Math.Min(rect.Width, MovableRegion.Width))
                        rect.X += (rect.Width - w) / 2;
                    if (h != Math.Min(rect.Height, MovableRegion.Height))
                        rect.Y += (rect.Height - h) / 2;
                }
                rect.Width = w;
                rect.Height = h;

                // With region (0,0,400,300) and rect (350,10,100,50), the right edge 450 is cut to
                // 400, so x becomes 300 and the result is (300,10,100,50).
                double x = Math.Max(rect.Left, MovableRegion.Left);
                double y = Math.Max(rect.Top, MovableRegion.Top);
                double right = Math.Min(rect.Right, MovableRegion.Right);
                double bottom = Math.Min(rect.Bottom, MovableRegion.Bottom);
                if (right != rect.Right && !Double.IsNaN(right))
                    x = right - rect.Width;
                if (bottom != rect.Bottom && !Double.IsNaN(bottom))
                    y = bottom - rect.Height;
                rect.Location = new Point(x, y);
            }
            // Shifts the rectangle until it reaches InnerMovableRegion on each axis. With inner X
            // 100..200, a rectangle at 0..50 moves to 50..100. This runs after the MovableRegion
            // step, so where the two disagree the inner rule is the one that holds.
            if (this.InnerMovableRegion != null && !this.InnerMovableRegion.IsEmpty)
            {
                double xInner = Math.Min(rect.Left, InnerMovableRegion.Right);
                double yInner = Math.Min(rect.Top, InnerMovableRegion.Bottom);
                double rightInner = Math.Max(rect.Right, InnerMovableRegion.Left);
                double bottomInner = Math.Max(rect.Bottom, InnerMovableRegion.Top);
                if (rightInner != rect.Right && !Double.IsNaN(rightInner))
                    xInner = rightInner - rect.Width;
                if (bottomInner != rect.Bottom && !Double.IsNaN(bottomInner))
                    yInner = bottomInner - rect.Height;
                rect.Location = new Point(xInner, yInner);
            }
        }

        /// <summary>
        /// Default form, which also takes or releases mouse capture.
        /// </summary>
        protected virtual void SetDragState(bool isDrag)
        {
            this.SetDragState(isDrag, true);
        }

        protected virtual void SetDragState(bool isDrag, bool isChangeMouseCapture)
        {
            // Capture keeps mouse moves and button-up arriving while the pointer is outside the
            // control during a drag.
            if(isChangeMouseCapture)
                Mouse.Capture((isDrag ? this : null));
            this.isDragging = isDrag;
            // downPoint and downArea copy the last values MouseMove stored, so a drag starts from
            // where the pointer was last seen. Ending resets them to NaN, None and Empty.
            this.downPoint = isDrag ? this.overPoint : new Point(double.NaN, double.NaN);
            this.downArea = isDrag ? this.overArea : RectControl.AreaType.None;
            this.oldRect = isDrag ? this.RectValue : Rect.Empty;

            if (isDrag)
            {
                if (this.DragEnterCompleted != null)
                { this.DragEnterCompleted(); }
            }
            else
            {
                if (this.DragLeaveCompleted != null)
                { this.DragLeaveCompleted(); }
            }
        }

        #region イベント
        protected virtual void UserControl_MouseMove(Object sender, MouseEventArgs e)
        {
            if (this.owner == null)
            { return; }
            // The pointer is kept in the parent's coordinates for moving and resizing, but the
            // area is found in this control's coordinates.
            this.overPoint = e.GetPosition(this.owner);
            this.overArea = this.GetAreaType(e.GetPosition(this));
            // During a drag the cursor follows the grabbed area, except in a uniform resize, where
            // it follows the area under the pointer.
            this.owner.Cursor = this.GetCursor((!this.isDragging || (this.IsUniform && !this.IsMoving)) ? this.overArea : this.downArea);
            if (!this.isDragging)
            { return; }
            //内側/移動。
            if ((this.downArea & RectControl.AreaType.Inside) != 0)
            {
                if (this.IsMovable)
                {
                    this.MoveByDrag();
                    if (this.DragMoveCompleted != null)
                    { this.DragMoveCompleted(); }
                }
            }
            //拡縮。
            else if ((this.downArea & (RectControl.AreaType.North | RectControl.AreaType.South | RectControl.AreaType.West | RectControl.AreaType.East)) != 0)
            {
                // An edge grab on a control that cannot resize falls back to moving, which does
                // nothing unless IsMovable.
                if (this.IsResizeable)
                {
                    if (this.IsUniform)
                        this.ResizeUniformByDrag();
                    else
                        this.ResizeByDrag();
                }
                else
                    this.MoveByDrag();

                if (this.DragMoveCompleted != null)
                { this.DragMoveCompleted(); }
            }
        }
        protected virtual void UserControl_MouseEnter(Object sender, MouseEventArgs e)
        {
            // Saves the parent's cursor so GetCursor can fall back to it and MouseLeave can
            // restore it.
            if (this.owner != null)
            { defaultCursor = owner.Cursor; }
        }
        protected virtual void UserControl_MouseLeave(Object sender, MouseEventArgs e)
        {
            if (this.owner != null)
            { this.owner.Cursor = defaultCursor; }
            // Cleared so the next MouseEnter saves whatever cursor the parent has then.
            defaultCursor = null;
        }
        protected virtual void UserControl_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // Toggles rather than sets, so a press while a drag is still active ends it.
            this.SetDragState(!this.isDragging);
        }
        protected virtual void UserControl_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            this.SetDragState(false);
        }
        protected virtual void UserControl_LostMouseCapture(Object sender, MouseEventArgs e)
        {
            // Capture is already gone here, so the state is reset without calling Mouse.Capture
            // again. This also ends a drag when another element takes capture.
            this.SetDragState(false, false);
        }
        #endregion
    }
}
