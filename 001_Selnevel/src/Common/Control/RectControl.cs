/*
 * Draws a selection rectangle inside its parent element and lets the user move or resize it with
 * the mouse. Mouse-move events sort the pointer into edge or inside zones with GetAreaType and set
 * the parent's cursor through GetCursor. A left-button press makes SetDragState save the pointer,
 * the zone and the current rectangle. Later moves then go to MoveByDrag, ResizeByDrag or one of
 * the uniform resize methods. Each of these builds a new rectangle from that saved state and the
 * live pointer, clamps it with KeepInMovableRegion, and writes it back through RectValue, which
 * turns it into this control's Margin and size. Mouse handling stays off until Loaded has set
 * owner, because MouseMove returns early while owner is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// 範囲指定機能つきコントロール
    /// </summary>
    /// <remarks>
    /// コントロールを操作するサンプル
    /// <![CDATA[
    /// < UserControl x:Class="..." >
    ///     < Selnevel.Common.Control:RectControl >
    ///     < Grid Background="White" />
    ///     < /Selnevel.Common.Control:RectControl >
    /// < /UserControl >
    /// ]]>
    /// </remarks>
    public class RectControl : UserControl
    {
        /// <summary>
        /// ドラッグ開始完了通知デリゲートです。
        /// </summary>
        public delegate void DragDelegate();
        /// <summary>
        /// ドラッグ開始完了の通知を行います。
        /// </summary>
        public DragDelegate DragEnterCompleted;
        /// <summary>
        /// ドラッグ終了完了の通知を行います。
        /// </summary>
        public DragDelegate DragLeaveCompleted;
        /// <summary>
        /// ドラッグ移動完了の通知を行います。
        /// </summary>
        public DragDelegate DragMoveCompleted;

        /// <summary>
        /// 矩形領域の移動可能領域
        /// </summary>
        protected Rect movableRegion = Rect.Empty;

        /// <summary>
        /// 矩形領域の移動不可領域
        /// </summary>
        protected Region innerMovableRegion = Region.Empty;

        /// <summary>
        /// 矩形(親要素)
        /// </summary>
        protected FrameworkElement owner;

        /// <summary>
        /// 矩形(フォーカス線)
        /// </summary>
        protected Rectangle drawRect = new Rectangle() { Width = 0, Height = 0 };

        /// <summary>
        /// 矩形(非フォーカス線)
        /// </summary>
        protected Rectangle drawRectBase = new Rectangle() { Width = 0, Height = 0, Stroke = new SolidColorBrush(Colors.Black) };

        /// <summary>
        /// 描画用Grid
        /// </summary>
        protected Grid drawRects;

        /// <summary>
        /// マウスカーソル情報の読み込み領域
        /// </summary>
        protected Cursor defaultCursor;

        /// <summary>
        /// ドラッグ中かどうか
        /// </summary>
        protected bool isDragging = false;

        /// <summary>
        /// マウス位置情報
        /// </summary>
        protected Point overPoint;

        /// <summary>
        /// マウス位置エリア情報
        /// </summary>
        protected AreaType overArea = new AreaType();

        /// <summary>
        /// ドラッグ開始点情報
        /// </summary>
        protected Point downPoint;

        /// <summary>
        /// ドラッグ開始エリア情報
        /// </summary>
        protected AreaType downArea = new AreaType();

        /// <summary>
        /// ドラッグ開始時点情報
        /// </summary>
        protected Rect oldRect = Rect.Empty;

        /// <summary>
        /// Width of the invisible grab band on each side of the drawn rectangle. The outer control
        /// is the drawn size plus twice this value, and GetAreaType counts the band as part of the
        /// edge zones.
        /// </summary>
        protected double assistThickness = 2.0;

        /// <summary>
        /// アスペクト比
        /// </summary>
        protected double aspectRatio = double.NaN;

        /// <summary>
        /// 補助領域の幅を取得設定する
        /// </summary>
        public double AssistThickness
        {
            get { return this.assistThickness; }
            set { this.assistThickness = value; }
        }

        /// <summary>
        /// 幅を取得設定する
        /// </summary>
        public new double Width
        {
            get
            {
                return this.drawRect.Width;
            }
            set
            {
                // Clamps to MinWidth and MaxWidth, which are stored on drawRect. For example,
                // value 50 with AssistThickness 2 gives drawRect 50, drawRectBase 52 and an outer
                // width of 54.
                double width = Math.Max(value, this.MinWidth);
                this.drawRect.Width = Math.Min(width, this.MaxWidth);
                // Keeps the outer line rectangle 2 wider than the focus rectangle, matching the 2
                // extra stroke thickness that BorderThickness gives it.
                this.drawRectBase.Width = this.drawRect.Width + 2;
                // The outer control also takes in the grab band on both sides.
                base.Width = this.drawRect.Width + this.AssistThickness * 2;
            }
        }

        /// <summary>
        /// 高さを取得設定する
        /// </summary>
        public new double Height
        {
            get
            {
                return this.drawRect.Height;
            }
            set
            {
                // Same clamping as Width, applied to the vertical dimension.
                double height = Math.Max(value, this.MinHeight);
                this.drawRect.Height = Math.Min(height, this.MaxHeight);
                this.drawRectBase.Height = this.drawRect.Height + 2;
                base.Height = this.drawRect.Height + this.AssistThickness * 2;
            }
        }

        /// <summary>
        /// 幅最大値を取得設定する
        /// </summary>
        public new double MaxWidth
        {
            // These Min/Max members hide the base ones and store the limits on drawRect, so they
            // bound the drawn rectangle and not the outer control.
            get { return this.drawRect.MaxWidth; }
            set { this.drawRect.MaxWidth = value; }
        }

        /// <summary>
        /// 高さ最大値を取得設定する
        /// </summary>
        public new double MaxHeight
        {
            get { return this.drawRect.MaxHeight; }
            set { this.drawRect.MaxHeight = value; }
        }

        /// <summary>
        /// 幅最小値を取得設定する
        /// </summary>
        public new double MinWidth
        {
            get { return this.drawRect.MinWidth; }
            set { this.drawRect.MinWidth = value; }
        }

        /// <summary>
        /// 高さ最小値を取得設定する
        /// </summary>
        public new double MinHeight
        {
            get { return this.drawRect.MinHeight; }
            set { this.drawRect.MinHeight = value; }
        }

        /// <summary>
        /// 線幅を取得設定する
        /// </summary>
        public new double BorderThickness
        {
            get { return this.drawRect.StrokeThickness; }
            set 
            { 
                this.drawRect.StrokeThickness = value;
                // The outer line is always 2 thicker than the focus line.
                this.drawRectBase.StrokeThickness = this.drawRect.StrokeThickness + 2;
            }
        }

        /// <summary>
        /// 線色を取得設定する
        /// </summary>
        public new Brush BorderBrush
        {
            get { return this.drawRect.Stroke; }
            // The outer line takes the new brush only when that brush is a transparent
            // SolidColorBrush; any other brush, including a non-solid one, turns the outer line
            // black.
            set { this.drawRect.Stroke = value; this.drawRectBase.Stroke = value is SolidColorBrush && ((SolidColorBrush)value).Color == Colors.Transparent ? value : new SolidColorBrush(Colors.Black); }
        }

        /// <summary>
        /// 背景色を取得設定する
        /// </summary>
        public new Brush Background
        {
            get { return this.drawRect.Fill; }
            // Only the drawn rectangle gets filled. The control's own background stays the
            // transparent brush set in the constructor, so the grab band still receives mouse
            // hits.
            set { this.drawRect.Fill = value; }
        }

        /// <summary>
        /// サイズ変更
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public virtual bool IsResizeable { get; set; }

        /// <summary>
        /// 縦横比固定
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public virtual bool IsUniform { get; set; }

        /// <summary>
        /// 移動
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public virtual bool IsMovable { get; set; }

        /// <summary>
        /// 基準点左上
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public virtual bool IsReferencePointTopLeft { get; set; }

        /// <summary>
        /// 移動可能領域を取得設定する
        /// </summary>
        /// <remarks>親コントロールの大きさを超えては、選択枠が作れません。</remarks>
        public virtual Rect MovableRegion
        {
            get { return this.movableRegion; }
            set
            {
                // An empty region turns clamping off and leaves the rectangle as it is. Otherwise
                // the current rectangle is clamped at once, but only when it has a position.
                this.movableRegion = value;
                if (value.IsEmpty)
                {
                    return;
                }
                Rect rect = this.RectValue;
                if (!rect.IsEmpty && !double.IsNaN(rect.Left) && !double.IsNaN(rect.Top))
                {
                    this.KeepInMovableRegion(ref rect);
                    this.RectValue = rect;
                }
            }
        }

        /// <summary>
        /// 移動不可領域を取得設定する
        /// </summary>
        public virtual Region InnerMovableRegion
        {
            get { return this.innerMovableRegion; }
            set
            {
                // Null and all-NaN regions are both kept and both skip clamping;
                // KeepInMovableRegion checks for both as well.
                this.innerMovableRegion = value;
                if (value == null || value.IsEmpty)
                {
                    return;
                }
                Rect rect = this.RectValue;
                if (!rect.IsEmpty && !double.IsNaN(rect.Left) && !double.IsNaN(rect.Top))
                {
                    this.KeepInMovableRegion(ref rect);
                    this.RectValue = rect;
                }
            }
        }

        /// <summary>
        /// 矩形領域を取得設定する
        /// </summary>
        public virtual Rect RectValue
        {
            get
            {
                // Finds the centre from the Margin and half the outer size, then builds the
                // drawn-size rectangle around that centre. For example, Margin.Left 10, outer
                // width 54 and Width 50 give centre 37 and Left 12.
                Point point = new Point(this.Margin.Left + base.Width / 2.0, this.Margin.Top + base.Height / 2.0);
                return new Rect(point.X - this.Width / 2.0, point.Y - this.Height / 2.0, this.Width, this.Height);
            }
            set
            {
                // Size is set first, so the clamped sizes and the updated outer size are in place
                // before the margin is worked out.
                this.Width = value.Width;
                this.Height = value.Height;
                // A NaN Left or Top changes only the size and keeps the current Margin.
                if (!double.IsNaN(value.Left) && !double.IsNaN(value.Top))
                {
                    Point point = new Point(value.Left + value.Width / 2.0, value.Top + value.Height / 2.0);
                    // Places the outer control so its centre matches the requested rectangle's
                    // centre. Left 12 and width 50 give centre 37 and a left margin of 37 − 27 =
                    // 10. If the size was clamped, the smaller rectangle stays centred on the
                    // requested one.
                    this.Margin = new Thickness(point.X - base.Width / 2.0, point.Y - base.Height / 2.0, -this.assistThickness, -this.assistThickness);
                }
            }
        }

        /// <summary>
        /// アスペクト比、縦横比を取得設定する  
        /// 未設定の場合は現在矩形から算出(調整中は調整前矩形から算出)  
        /// </summary>
        public virtual double AspectRatio
        {
            // Uses height divided by width. While dragging it reads oldRect, so the ratio stays
            // fixed while RectValue keeps changing. A zero width yields an infinite or NaN ratio.
            get { return !double.IsNaN(this.aspectRatio) ? this.aspectRatio : (this.isDragging ? this.oldRect : this.RectValue).Height / (this.isDragging ? this.oldRect : this.RectValue).Width; }
            set { this.aspectRatio = value; }
        }

        /// <summary>
        /// ドラッグ開始時点の矩形領域を取得する
        /// </summary>
        public virtual Rect OldRect
        {
            get { return this.oldRect; }
        }

        /// <summary>
        /// ドラッグ中領域情報を取得する
        /// </summary>
        public virtual AreaType DownArea
        {
            get { return this.downArea; }
        }

        /// <summary>
        /// カーソル変更の有効/無効を取得設定する
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public virtual bool IsChangeCursor { get; set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public RectControl()
        {
            this.IsChangeCursor = true;
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Top;
            // A transparent brush is hit-testable in WPF, so the whole outer area, grab band
            // included, gets mouse events.
            base.Background = Brushes.Transparent;

            // Initialized builds the drawing layer, and Loaded later picks the owner and the
            // default movable region.
            this.Initialized += this.UserControl_Initialized;
            this.Loaded += this.UserControl_Loaded;
            this.MouseMove += this.UserControl_MouseMove;
            this.MouseEnter += this.UserControl_MouseEnter;
            this.MouseLeave += this.UserControl_MouseLeave;
            this.MouseLeftButtonDown += this.UserControl_MouseLeftButtonDown;
            this.MouseLeftButtonUp += this.UserControl_MouseLeftButtonUp;
            this.LostMouseCapture += this.UserControl_LostMouseCapture;
        }

        /// <summary>
        /// マウス移動(ドラッグ)中かどうか
        /// </summary>
        /// <returns>true:マウス移動(ドラッグ)中、false:マウス移動(ドラッグ)中以外</returns>
        public virtual bool IsMoving
        {
            get
            {
                // True only for a drag that started in the Inside zone while IsMovable is set;
                // edge drags never count.
                return (isDragging && IsMovable && (downArea & AreaType.Inside) == AreaType.Inside);
            }
        }

        /// <summary>
        /// 非フォーカス線の表示/非表示を設定する
        /// </summary>
        public bool IsShowOutsideLine
        {
            set
            {
                // This property can only be set, not read; hiding the outer line collapses it so
                // it takes no layout space.
                this.drawRectBase.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 方向を示す列挙型
        /// </summary>
        [Flags]
        public enum AreaType
        {
            /// <summary>
            /// 方向なし
            /// </summary>
            None = 0,
            /// <summary>
            /// 北
            /// </summary>
            North = 1,
            /// <summary>
            /// 南
            /// </summary>
            South = 2,
            /// <summary>
            /// 西
            /// </summary>
            West = 4,
            /// <summary>
            /// 東
            /// </summary>
            East = 8,
            /// <summary>
            /// 内部
            /// </summary>
            Inside = 16,
        }

        /// <summary>
        /// 領域定義用クラス
        /// </summary>
        public class Region
        {
            /// <summary>
            /// 左を取得設定する
            /// </summary>
            public double Left { get; set; }

            /// <summary>
            /// 上を取得設定する
            /// </summary>
            public double Top { get; set; }

            /// <summary>
            /// 右を取得設定する
            /// </summary>
            public double Right { get; set; }

            /// <summary>
            /// 下を取得設定する
            /// </summary>
            public double Bottom { get; set; }

            /// <summary>
            /// 未設定を取得する
            /// </summary>
            public static Region Empty
            {
                get
                {
                    // Each call returns a new instance, so changing the result never affects
                    // another caller's Empty.
                    return new Region()
                    {
                        Left = double.NaN,
                        Top = double.NaN,
                        Right = double.NaN,
                        Bottom = double.NaN
                    };
                }
            }

            /// <summary>
            /// 未設定かどうかを取得する
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    // A single NaN side is enough to make the region count as unset.
                    return (double.IsNaN(this.Left) || double.IsNaN(this.Top) || double.IsNaN(this.Right) || double.IsNaN(this.Bottom));
                }
            }
        }

        /// <summary>
        /// 矩形(フォーカス線、非フォーカス線)の初期化イベントです。
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">引数</param>
        protected virtual void UserControl_Initialized(object sender, EventArgs e)
        {
            // Both rectangles are made with their fields, so the size setters work before this runs.
            this.IsShowOutsideLine = false;

            // The focus rectangle is added after the outer line, so it is drawn on top of it.
            this.drawRects = new Grid();
            this.drawRects.Children.Add(this.drawRectBase);
            this.drawRects.Children.Add(this.drawRect);
            // Content that is not a Panel is wrapped in a new Grid, so the drawing layer can be
            // inserted at index 0 and drawn beneath the user's content.
            if (this.Content == null || !(this.Content is Panel))
            {
                Grid panel = new Grid();
                UIElement trgVisual = this.Content as UIElement;
                if (trgVisual != null)
                {
                    // The element is detached from Content before it is added to the new Grid,
                    // because a WPF element can have only one logical parent.
                    this.Content = null;
                    panel.Children.Add(trgVisual);
                }
                this.Content = panel;
            }
            ((Panel)this.Content).Children.Insert(0, this.drawRects);
        }

        /// <summary>
        /// 矩形(親要素等情報)の初期化イベントです。
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">引数</param>
        protected virtual void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The movable region is set to the owner's size at load time. Without an owner it
            // stays empty, and MouseMove then does nothing.
            this.owner = this.Parent as FrameworkElement;
            this.MovableRegion = this.owner == null ? Rect.Empty : new Rect(0, 0, this.owner.ActualWidth, this.owner.ActualHeight);
        }

        #region マウスカーソル操作

        /// <summary>
        /// 指定座標のマウスカーソル領域(参照：AreaType型)を算出する
        /// AreaType型内での組合せを検討し、欲しい情報を返す(オーバーライド可能）
        /// </summary>
        /// <param name="p">座標</param>
        /// <returns>指定座標のマウスカーソル領域情報(参照：AreaType型)</returns>
        protected virtual AreaType GetAreaType(Point p)
        {
            // The edge zone depth is the stroke plus twice the grab band, but no more than half
            // the outer size. For example, stroke 1, band 2 and outer width 54 give west for x ≤ 5
            // and east for x ≥ 49.
            double width = Math.Min(this.BorderThickness + this.AssistThickness * 2, base.Width / 2);
            double height = Math.Min(this.BorderThickness + this.AssistThickness * 2, base.Height / 2);
            double clientWidth = Math.Max(base.Width - this.BorderThickness - this.AssistThickness * 2, base.Width / 2);
            double clientHeight = Math.Max(base.Height - this.BorderThickness - this.AssistThickness * 2, base.Height / 2);

            AreaType type = AreaType.None;
            // With the top-left reference point set, West and North are never reported, so only
            // the right and bottom edges can be grabbed.
            if (p.X <= width && !this.IsReferencePointTopLeft)
            {
                type |= AreaType.West;
            }
            if (clientHeight <= p.Y)
            {
                type |= AreaType.South;
            }
            if (clientWidth <= p.X)
            {
                type |= AreaType.East;
            }
            if (p.Y <= height && !this.IsReferencePointTopLeft)
            {
                type |= AreaType.North;
            }

            // A point in no edge zone is Inside, so this method never returns None.
            return type == AreaType.None ? AreaType.Inside : type;
        }

        /// <summary>
        /// 指定エリアに対応するマウスカーソルを算出する(オーバーライド可能）
        /// </summary>
        /// <param name="type">マウスカーソル領域(参照：AreaType型)</param>
        /// <returns>指定座標のマウスカーソル領域に対応するカーソル</returns>
        protected virtual Cursor GetCursor(AreaType type)
        {
            // None, such as downArea outside a drag, gives back the cursor saved on mouse enter.
            if (type == AreaType.None)
            {
                return this.defaultCursor;
            }
            else if ((type & AreaType.Inside) == AreaType.Inside)
            {
                return this.IsMovable ? Cursors.SizeAll : this.defaultCursor;
            }
            else if (!this.IsResizeable)
            {
                // When resizing is off, edges act like the inside: a move cursor if movable,
                // otherwise the default cursor.
                return this.IsMovable ? Cursors.SizeAll : this.defaultCursor;
            }
            else if ((type & (AreaType.North | AreaType.West)) == (AreaType.North | AreaType.West) || (type & (AreaType.South | AreaType.East)) == (AreaType.South | AreaType.East))
            {
                return Cursors.SizeNWSE;
            }
            else if ((type & (AreaType.North | AreaType.East)) == (AreaType.North | AreaType.East) || (type & (AreaType.South | AreaType.West)) == (AreaType.South | AreaType.West))
            {
                return Cursors.SizeNESW;
            }
            else if ((type & AreaType.North) == AreaType.North || (type & AreaType.South) == AreaType.South)
            {
                return Cursors.SizeNS;
            }
            else if ((type & AreaType.West) == AreaType.West || (type & AreaType.East) == AreaType.East)
            {
                return Cursors.SizeWE;
            }
            return this.defaultCursor;
        }

        #endregion

        #region 選択枠操作

        /// <summary>
        /// マウスドラッグ操作で選択枠を移動する(オーバーライド可能）
        /// </summary>
        protected virtual void MoveByDrag()
        {
            if (!this.isDragging || !this.IsMovable)
            {
                return;
            }

            // The offset is measured from the press point and applied to oldRect, not to the
            // current rectangle. For example, a press at (100,100), a pointer at (130,90) and an
            // oldRect at (20,20) give a new Left/Top of (50,10).
            double x = this.overPoint.X - this.downPoint.X;
            double y = this.overPoint.Y - this.downPoint.Y;

            Rect newRect = new Rect(this.oldRect.Left + x, this.oldRect.Top + y, this.oldRect.Width, this.oldRect.Height);
            this.KeepInMovableRegion(ref newRect);
            this.RectValue = newRect;
        }

        /// <summary>
        /// クリック操作で選択枠を移動する(外部から矩形を操作するとき用）  
        /// (リサイズ、Uniformは考慮していない。)
        /// </summary>
        public void MoveByMouseClick(Point overPt, Point thisPt)
        {
            // Ignored while a drag is under way, so it cannot fight the mouse handlers over the
            // rectangle.
            if (this.isDragging || !this.IsMovable) return;

            var _thisPt = thisPt;

            this.overPoint = overPt;

            // Unless the reference point is top-left, both points are shifted by half the size, so
            // the rectangle ends up centred on overPt.
            if (!this.IsReferencePointTopLeft)
            {
                this.overPoint.X -= Width / 2;
                this.overPoint.Y -= Height / 2;
                _thisPt.X -= Width / 2;
                _thisPt.Y -= Height / 2;
            }

            // The area is computed from the shifted thisPt and stored in overArea, which a
            // following button press copies into downArea.
            this.overArea = GetAreaType(_thisPt);

            // overPt (100,100) with size 50×30 gives a rectangle at (75,85) when centred, or at
            // (100,100) with the top-left reference.
            Rect rect = new Rect(this.overPoint.X, this.overPoint.Y, this.Width, this.Height);
            this.KeepInMovableRegion(ref rect);
            this.RectValue = rect;
        }

        /// <summary>
        /// マウスドラッグ操作で選択枠のサイズを変更する(オーバーライド可能）
        /// </summary>
        protected virtual void ResizeByDrag()
        {
            // Uniform resizing is left to the two uniform methods, which MouseMove calls instead.
            if (!this.isDragging || !this.IsResizeable || this.IsUniform)
            {
                return;
            }

            // The anchor is the corner opposite the grabbed edges: a West grab pins the right
            // side, and a North grab pins the bottom.
            Point basePoint = new Point(this.oldRect.Left, this.oldRect.Top);
            if ((this.downArea & AreaType.West) == AreaType.West)
            {
                basePoint.X = this.oldRect.Right;
            }
            if ((this.downArea & AreaType.North) == AreaType.North)
            {
                basePoint.Y = this.oldRect.Bottom;
            }

            Point p = basePoint;
            if ((this.downArea & (AreaType.West | AreaType.East)) != AreaType.None)
            {
                // Width is signed from the anchor, so dragging past it flips the side. With anchor
                // 100 and pointer 60, width is −40, giving left 60 and width 40.
                p.X = overPoint.X;
                this.KeepInMovableRegion(ref p, basePoint);
                double width = p.X - basePoint.X;
                double left = width < 0 ? basePoint.X + width : basePoint.X;
                // The vertical part is applied in a second write that reads the now-updated
                // RectValue, so a corner drag changes both axes in turn.
                this.RectValue = new Rect(left, this.RectValue.Top, Math.Abs(width), this.RectValue.Height);
            }
            if ((this.downArea & (AreaType.North | AreaType.South)) != AreaType.None)
            {
                // p still holds the clamped X from the horizontal step, so this second clamp sees
                // both coordinates.
                p.Y = overPoint.Y;
                this.KeepInMovableRegion(ref p, basePoint);
                double height = p.Y - basePoint.Y;
                double top = height < 0 ? basePoint.Y + height : basePoint.Y;
                this.RectValue = new Rect(this.RectValue.Left, top, this.RectValue.Width, Math.Abs(height));
            }
        }

        /// <summary>
        /// マウスドラッグ操作で選択枠のサイズを変更（拡大・縮小）する(オーバーライド可能）
        /// </summary>
        protected virtual void ResizeUniformByDrag()
        {
            if (!this.isDragging || !this.IsResizeable || !this.IsUniform)
            {
                return;
            }

            // The anchor is the centre of the starting rectangle, so the rectangle grows and
            // shrinks evenly on both sides.
            Point basePoint = new Point(this.oldRect.Left + this.oldRect.Width / 2, this.oldRect.Top + this.oldRect.Height / 2);
            Point p = overPoint;
            
            double dx = p.X - basePoint.X;
            double dy = p.Y - basePoint.Y;
            // The large-scale mode grows the short side to fit the ratio. With ratio 0.5, dx 40
            // and dy 10, dy becomes 20.
            this.KeepAspectRatio(ref dx, ref dy, true);
            p.X = basePoint.X + dx;
            p.Y = basePoint.Y + dy;
            this.KeepInMovableRegion(ref p, basePoint);
            Point mirroredPoint = p;
            // mirroredPoint mirrors p through the centre; clamping it too keeps the opposite corner inside
            // the region.
            mirroredPoint.Offset(-(p.X - basePoint.X) * 2, -(p.Y - basePoint.Y) * 2);
            this.KeepInMovableRegion(ref mirroredPoint, basePoint);
            // If clamping moved the mirrored point, p is rebuilt as its reflection through the
            // centre. For example, centre 50, p.X 90 and a region left edge of 20 move the mirror
            // from 10 to 20, so p.X becomes 80.
            if (mirroredPoint.X != p.X - (p.X - basePoint.X) * 2)
            {
                p.X = mirroredPoint.X - (mirroredPoint.X - basePoint.X) * 2;
            }
            if (mirroredPoint.Y != p.Y - (p.Y - basePoint.Y) * 2)
            {
                p.Y = mirroredPoint.Y - (mirroredPoint.Y - basePoint.Y) * 2;
            }
            
            // Each size is twice the distance from the centre, and left/top are measured back from
            // the centre.
            double width = Math.Abs(p.X - basePoint.X) * 2;
            double height = Math.Abs(p.Y - basePoint.Y) * 2;
            double left = basePoint.X - width / 2;
            double top = basePoint.Y - height / 2;

            this.RectValue = new Rect(left, top, width, height);
        }

        /// <summary>
        /// マウスドラッグ操作で選択枠のサイズを変更（拡大・縮小）する(基準点：左上(オーバーライド可能）)
        /// </summary>
        protected virtual void ResizeUniformReferencePointTopLeftByDrag()
        {
            if (!this.isDragging || !this.IsResizeable || !this.IsUniform || !this.IsReferencePointTopLeft)
            {
                return;
            }

            // The anchor is the starting top-left corner, and the rectangle always begins there.
            Point basePoint = new Point(this.oldRect.Left, this.oldRect.Top);
            Point p = overPoint;


            double dx = p.X - basePoint.X;
            double dy = p.Y - basePoint.Y;
            this.KeepAspectRatio(ref dx, ref dy, true);
            p.X = basePoint.X + dx;
            p.Y = basePoint.Y + dy;

            this.KeepInMovableRegion(ref p, basePoint);

            // The size uses the pointer's distance from the anchor in either direction, so a
            // pointer above or left of the anchor still gives the rectangle a positive size.
            this.RectValue = new Rect(basePoint.X, basePoint.Y, Math.Abs(p.X - basePoint.X), Math.Abs(p.Y - basePoint.Y));
        }

        /// <summary>
        /// 縦横比の固定処理を行う(オーバーライド可能）
        /// </summary>
        /// <param name="width">算出値</param>
        /// <param name="height">算出値</param>
        /// <param name="isLargeScale">大きいほうを採用かどうか</param>
        protected virtual void KeepAspectRatio(ref double width, ref double height, bool isLargeScale)
        {
            if (!this.IsUniform)
            {
                return;
            }
                                    
            // Sign factors of ±1 let the sizes be rebuilt from their absolute values without
            // losing direction; a zero counts as positive.
            double widthP = width == 0 ? 1 : width / Math.Abs(width);
            double heightP = height == 0 ? 1 : height / Math.Abs(height);
            
            // Large scale grows the short side to match the ratio. Small scale shrinks the long
            // side instead: with ratio 0.5, w 100 and h 80, h becomes 50; with w 100 and h 30, w
            // becomes 60.
            if (isLargeScale && Math.Abs(width) * this.AspectRatio > Math.Abs(height))
            {
                height = Math.Abs(width) * this.AspectRatio * heightP;
            }
            else if (!isLargeScale && Math.Abs(width) * this.AspectRatio < Math.Abs(height))
            {
                height = Math.Abs(width) * this.AspectRatio * heightP;
            }
            else
            {
                width = Math.Abs(height) / this.AspectRatio * widthP;
            }
        }

        /// <summary>
        /// 移動可能/不可領域内であるように補正する(オーバーライド可能）
        /// </summary>
        /// <param name="point">座標</param>
        /// <param name="basePoint">基準座標</param>
        protected virtual void KeepInMovableRegion(ref Point point, Point basePoint)
        {
            if (!this.MovableRegion.IsEmpty)
            {
                // The point is first clamped into the movable region.
                point.X = Math.Max(point.X, this.MovableRegion.Left);
                point.X = Math.Min(point.X, this.MovableRegion.Right);
                point.Y = Math.Max(point.Y, this.MovableRegion.Top);
                point.Y = Math.Min(point.Y, this.MovableRegion.Bottom);
                // In uniform mode the ratio is then refit with the shrinking mode, so clamping one
                // axis shortens the other.
                if (this.IsUniform)
                {
                    double widthP = point.X - basePoint.X;
                    double heightP = point.Y - basePoint.Y;
                    this.KeepAspectRatio(ref widthP, ref heightP, false);
                    point.X = basePoint.X + widthP;
                    point.Y = basePoint.Y + heightP;
                }
            }
            if (InnerMovableRegion != null && !InnerMovableRegion.IsEmpty)
            {
                // A coordinate is moved only when both the point and the anchor lie beyond the
                // same side of the inner region. It is then set to that side, so the span from the
                // anchor reaches it. For example, with inner Left 100, anchor 20 and point 60, the
                // point becomes 100.
                if (point.X < InnerMovableRegion.Left && basePoint.X < InnerMovableRegion.Left)
                {
                    point.X = InnerMovableRegion.Left;
                }
                if (point.X > InnerMovableRegion.Right && basePoint.X > InnerMovableRegion.Right)
                {
                    point.X = InnerMovableRegion.Right;
                }
                if (point.Y < InnerMovableRegion.Top && basePoint.Y < InnerMovableRegion.Top)
                {
                    point.Y = InnerMovableRegion.Top;
                }
                if (point.Y > InnerMovableRegion.Bottom && basePoint.Y > InnerMovableRegion.Bottom)
                {
                    point.Y = InnerMovableRegion.Bottom;
                }
            }
        }

        /// <summary>
        /// 移動可能/不可領域内であるように補正する(オーバーライド可能）
        /// </summary>
        /// <param name="rect">矩形</param>
        protected virtual void KeepInMovableRegion(ref Rect rect)
        {
            if (!this.MovableRegion.IsEmpty)
            {
                // The size is capped at the region's size first.
                double width = Math.Min(rect.Width, this.MovableRegion.Width);
                double height = Math.Min(rect.Height, this.MovableRegion.Height);
                if (this.IsUniform)
                {
                    // In uniform mode the ratio is refit by shrinking the long side. The rectangle
                    // is then moved by half the size removed, so it stays centred on the original.
                    this.KeepAspectRatio(ref width, ref height, false);
                    if (width != Math.Min(rect.Width, this.MovableRegion.Width))
                    {
                        rect.X += (rect.Width - width) / 2;
                    }
                    if (height != Math.Min(rect.Height, this.MovableRegion.Height))
                    {
                        rect.Y += (rect.Height - height) / 2;
                    }
                }
                rect.Width = width;
                rect.Height = height;
                
                // The position is clamped next. A right or bottom overflow is fixed by shifting
                // the rectangle back. With region 0..200, left 180 and width 50, right becomes 200
                // and left becomes 150.
                double left = Math.Max(rect.Left, this.MovableRegion.Left);
                double top = Math.Max(rect.Top, this.MovableRegion.Top);
                double right = Math.Min(rect.Right, this.MovableRegion.Right);
                double bottom = Math.Min(rect.Bottom, this.MovableRegion.Bottom);
                if (right != rect.Right && !double.IsNaN(right))
                {
                    left = right - rect.Width;
                }
                if (bottom != rect.Bottom && !double.IsNaN(bottom))
                {
                    top = bottom - rect.Height;
                }
                rect.Location = new Point(left, top);
            }

            if (InnerMovableRegion != null && !InnerMovableRegion.IsEmpty)
            {
                // The inner region only requires the rectangle to reach or overlap it. With inner
                // 100..150, left 0 and width 50, right becomes 100 and left becomes 50.
                double left = Math.Min(rect.Left, InnerMovableRegion.Right);
                double top = Math.Min(rect.Top, InnerMovableRegion.Bottom);
                double right = Math.Max(rect.Right, InnerMovableRegion.Left);
                double bottom = Math.Max(rect.Bottom, InnerMovableRegion.Top);
                if (right != rect.Right && !double.IsNaN(right))
                {
                    left = right - rect.Width;
                }
                if (bottom != rect.Bottom && !double.IsNaN(bottom))
                {
                    top = bottom - rect.Height;
                }
                rect.Location = new Point(left, top);
            }
        }

        #endregion

        #region 各種イベント

        /// <summary>
        /// ドラッグ状態を変更する
        /// </summary>
        /// <param name="isDrag">ドラッグかどうか(ドラッグ状態)</param>
        protected virtual void SetDragState(bool isDrag)
        {
            // The one-argument form always changes mouse capture.
            SetDragState(isDrag, true);
        }

        /// <summary>
        /// ドラッグ状態を変更する
        /// </summary>
        /// <param name="isDrag">ドラッグかどうか(ドラッグ状態)</param>
        /// <param name="isChangeMouseCapture">マウスキャプチャをこのコントロールに(true)/解除(false)する</param>
        protected virtual void SetDragState(bool isDrag, bool isChangeMouseCapture)
        {
            this.isDragging = isDrag;

            if (isChangeMouseCapture)
            {
                // Capturing keeps move and up events coming to this control while the pointer is
                // dragged outside it, and passing null releases capture.
                Mouse.Capture(isDrag ? (IInputElement)this : null);
            }

            // ドラッグ状態
            this.downPoint = isDrag ? this.overPoint : new Point(double.NaN, double.NaN);
            this.downArea = isDrag ? this.overArea : AreaType.None;

            // The rectangle at drag start is the fixed base that every drag method computes from;
            // it is Empty when not dragging.
            this.oldRect = isDrag ? this.RectValue : Rect.Empty;

            // ドラッグイベント
            if (isDrag)
            {
                // Subscribers are told after all drag-state fields have been updated.
                if (this.DragEnterCompleted != null) { this.DragEnterCompleted(); }
            }
            else
            {
                if (this.DragLeaveCompleted != null) { this.DragLeaveCompleted(); }
            }
        }

        /// <summary>
        /// カーソルがコントロールを移動した際に発生するイベントです。
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">引数</param>
        protected virtual void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.owner == null)
            {
                return;
            }

            // Geometry uses owner coordinates, while the zone is tested in this control's own
            // coordinates.
            this.overPoint = e.GetPosition(this.owner);
            this.overArea = this.GetAreaType(e.GetPosition(this));

            // During a drag the cursor follows the grabbed zone. In uniform resizing it follows
            // the live zone instead.
            if (this.IsChangeCursor) this.owner.Cursor = GetCursor(this.isDragging ? (this.IsUniform && !this.IsMoving ? this.overArea : this.downArea) : this.overArea);
            if (!isDragging)
            {
                return;
            }

            // The zone saved at button press decides the action for the whole drag, wherever the
            // pointer moves.
            if ((this.downArea & AreaType.Inside) == AreaType.Inside)
            {
                // 内部(移動)ドラッグ処理
                if (this.IsMovable)
                {
                    this.MoveByDrag();
                    if (this.DragMoveCompleted != null) { this.DragMoveCompleted(); }
                }
            }
            else if ((this.downArea & (AreaType.North | AreaType.South | AreaType.West | AreaType.East)) != AreaType.None)
            {
                // サイズ変更ドラッグ処理
                if (this.IsResizeable)
                {
                    if (this.IsUniform)
                    {
                        if (this.IsReferencePointTopLeft)
                        {
                            this.ResizeUniformReferencePointTopLeftByDrag();
                        }
                        else
                        {
                            this.ResizeUniformByDrag();
                        }
                    }
                    else
                    {
                        this.ResizeByDrag();
                    }
                }
                else
                {
                    // An edge drag with resizing off moves the rectangle instead, provided
                    // IsMovable is set.
                    this.MoveByDrag();
                }
                if (this.DragMoveCompleted != null) { this.DragMoveCompleted(); }
            }
        }

        /// <summary>
        /// コントロールにカーソルが乗った際に発生するイベントです。
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">引数</param>
        protected virtual void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.owner != null)
            {
                // Saves the owner's cursor so MouseLeave can restore it and GetCursor can fall
                // back to it.
                this.defaultCursor = this.owner.Cursor;
            }
        }

        /// <summary>
        /// コントロールからカーソルが離れた際に発生するイベントです。
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">引数</param>
        protected virtual void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.owner != null)
            {
                this.owner.Cursor = this.defaultCursor;
            }
            // Cleared after restoring, so GetCursor returns null until the next enter.
            this.defaultCursor = null;
        }

        /// <summary>
        /// コントロール上でマウスボタンを押した際に発生するイベントです。
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">引数</param>
        protected virtual void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the drag state: a press while already dragging ends the drag.
            this.SetDragState(!isDragging);
        }

        /// <summary>
        /// コントロール上でマウスボタンを離した際に発生するイベントです。
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">引数</param>
        protected virtual void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.SetDragState(false);
        }

        /// <summary>
        /// マウスキャプチャから離れた際に発生するイベントです。
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">引数</param>
        protected virtual void UserControl_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (this.isDragging)
            {
                // Passes false because capture is already gone, so releasing it again is not
                // needed.
                this.SetDragState(false, false);
            }
        }

        #endregion
    }
}
