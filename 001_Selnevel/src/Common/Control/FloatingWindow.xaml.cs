/*
 * Shows a draggable, optionally resizable panel that floats over the content of the application's
 * main window when that content is a Page. By default, opening wraps the Page content (or the
 * content of its ScrollViewer) in a named host grid and moves this control to the top of the
 * grid's children. A zero-interval dispatcher timer then clamps its Margin inside the page and
 * only then marks it open. Dragging the title rectangle rewrites Margin. When resizing is enabled,
 * edge zones on the outer border resize the control and push matching sizes into the hosted
 * Content, and the content's SizeChanged and ScrollChanged events feed sizes back. The windowState
 * field keeps dragging and resizing exclusive. Close can be vetoed by Closing, hides the control
 * and remembers its offset for the next Open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// FloatingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FloatingWindow : UserControl
    {
        /// <summary>
        /// 対象配置グリッド Name
        /// </summary>
        public const string PARENT_GRID_NAME = "GridForFloatingWindow";

        /// <summary>
        /// ウィンドウを閉じるイベントハンドラー
        /// </summary>
        public FloatingWindow.ClosingDelegate Closing = null;

        /// <summary>
        /// ウィンドウを閉じたイベント ハンドラー
        /// </summary>
        public FloatingWindow.ClosedDelegate Closed = null;

        /// <summary>
        /// ウィンドウを閉じたときのデリゲート
        /// </summary>
        public delegate void ClosedDelegate();

        /// <summary>
        /// ウィンドウを閉じるときのデリゲート（false で閉じない）
        /// </summary>
        public delegate bool ClosingDelegate();

        #region field

        /// <summary>ウィンドウの状態を管理する定数</summary>
        public enum WindowState
        {
            /// <summary>
            /// Idle state. A press on the title starts a drag, or a press in an edge zone starts a
            /// resize, only while the window is in this state.
            /// </summary>
            None,
            /// <summary>
            /// Set while the title rectangle holds mouse capture; title mouse moves change Margin
            /// only in this state.
            /// </summary>
            Draging,
            /// <summary>
            /// Set while the outer border holds mouse capture after a press in an edge zone; border
            /// mouse moves resize the window only in this state.
            /// </summary>
            Resizing,
        }

        /// <summary>ウィンドウの状態</summary>
        private WindowState windowState = WindowState.None;

        /// <summary>ウィンドウのリサイズの有効状態</summary>
        private bool isResizableHeight;

        /// <summary>ウィンドウの幅変更の有効状態</summary>
        private bool isResizableWidth;

        /// <summary>リサイズイベントの状態</summary>
        private bool isSetResizingEvents;

        /// <summary>ウィンドウサイズ変更状態の定数</summary>
        [Flags]
        public enum AreaType
        {
            /// <summary>
            /// No resize zone under the pointer; GetAreaType returns this whenever neither
            /// dimension is resizable or the point lies between the zones.
            /// </summary>
            None = 0,
            /// <summary>
            /// Top edge zone. The values are bit flags, so a press in the top-left corner gives
            /// North | West = 5, which SetCursor maps to a diagonal cursor.
            /// </summary>
            North = 1,
            /// <summary>
            /// Bottom edge zone, measured from the bottom including the knob area, not just the
            /// border.
            /// </summary>
            South = 2,
            /// <summary>
            /// Left edge zone; resizing from here also moves Margin.Left so the right edge stays
            /// put.
            /// </summary>
            West = 4,
            /// <summary>
            /// Right edge zone; resizing from here changes only the width.
            /// </summary>
            East = 8,
        }

        /// <summary>サイズ変更状態</summary>
        private AreaType resizeType = AreaType.None;

        /// <summary>ウィンドウドラッグ位置</summary>
        private Point clickPointForDrag = new Point();

        /// <summary>ウィンドウの自動位置調整タイマー</summary>
        private DispatcherTimer adjustWindowPositionInsideBrowserWindowTimer = new DispatcherTimer();

        /// <summary>ウィンドウの表示開始位置</summary>
        private Point openOffset = new Point(-1, -1);

        /// <summary>初回表示か</summary>
        private bool isFirstOpen = true;

        #region サイズ変更用のフィールド

        /// <summary>ウィンドウのサイズ変更位置</summary>
        private Point clickPointForResize = new Point();

        /// <summary>
        /// リサイズ後のスクロールバー調整タイマー
        /// </summary>
        private DispatcherTimer adjustScrollBarAndKnobTimer = new DispatcherTimer();
        #endregion サイズ変更用のフィールド

        #endregion field

        #region public method

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FloatingWindow()
        {
            // Must run first, because every line below reads named parts such as the outer border
            // and the close button that the XAML creates.
            this.InitializeComponent();

            // IsOpen stays false until the position timer's tick runs after Open, so Close does
            // nothing before then.
            this.IsOpen = false;
            // Enables the close button; Close itself does not check this flag, so code can still
            // close a window whose button is disabled.
            this.CanClose = true;

            //ウィンドウ位置の初期値設定(1つ分外にだす)
            this.Margin = new Thickness(-(1 + this.Control_Border_FloatingWindow.BorderThickness.Left), -(1 + this.Control_Border_FloatingWindow.BorderThickness.Top), 0, 0);

            //フレームワーク有りですので、ここでイベントを追加する
            this.adjustWindowPositionInsideBrowserWindowTimer.Tick += this.AdjustWindowPositionInsideBrowserWindow;
            //フレームワークにより高速動作なので初期値ですが設定
            this.adjustWindowPositionInsideBrowserWindowTimer.Interval = new TimeSpan(0);

            // The scrollbar and knob adjustment is deferred through this zero-interval timer so
            // that it runs in a later dispatcher pass, after the sizes set during a resizing mouse
            // move have been applied; the handler stops the timer itself, so each Start gives one
            // run.
            this.adjustScrollBarAndKnobTimer.Tick += this.AdjustScrollBarAndKnob;
            // A zero interval means "as soon as the dispatcher gets to it", not a fixed delay.
            this.adjustScrollBarAndKnobTimer.Interval = new TimeSpan(0);
        }

        #region "プロパティ"

        /// <summary>
        /// タイトルバーの文言
        /// </summary>
        public string Title
        {
            // The title text lives only in the title label; the getter casts the label's Content
            // to string.
            get { return (string)this.Control_Label_Title.Content; }
            set { this.Control_Label_Title.Content = value; }
        }

        /// <summary>
        /// タイトルバーの背景
        /// </summary>
        public Brush TitleBackground
        {
            // Write-only: the brush goes straight to the title border and cannot be read back
            // here.
            set { this.Control_Border_Title.Background = value; }
        }

        /// <summary>
        /// ウィンドウ本体
        /// （ポップアップの UserControl を指定）
        /// </summary>
        public UIElement Content
        {
            // Returns null when the hosted content is not a UIElement. The resize logic only
            // handles content that is a FrameworkElement, and treats a ContentControl whose
            // Content is a ScrollViewer as a separate case that is sized through MaxWidth and
            // MaxHeight.
            get { return (this.Control_ContentControl_Content.Content as UIElement); }
            set { this.Control_ContentControl_Content.Content = value; }
        }

        /// <summary>
        /// サイズ変更の最下部固定部分（高さのみ使用、背景は非固定のウィンドウ色）
        /// </summary>
        public UIElement Content2
        {
            // Content2's ActualHeight plus its margins is counted as fixed chrome in every height
            // calculation below, so it never shrinks when the window is resized.
            get { return (this.Control_ContentControl_Content2.Content as UIElement); }
            set { this.Control_ContentControl_Content2.Content = value; }
        }

        /// <summary>
        /// ウィンドウ本体の背景
        /// </summary>
        public Brush ContentBackground
        {
            // Write-only brush for the content border.
            set { this.Control_Border_Content.Background = value; }
        }

        /// <summary>
        /// ポップアップオフセット値取得プロパティ
        /// </summary>
        public Point WindowOffset
        {
            get
            {
                // The offset is the inner corner of the window: Margin plus the outer border
                // thickness. This is the inverse of the border subtraction in
                // AdjustWindowPositionInsideBrowserWindow.
                Thickness margin = this.Margin;
                // For example, with a border of 2 the constructor's initial margin of -3 gives an
                // offset of -1, the same value ResetWindowPosition uses to mean "no stored
                // position".
                return new Point(margin.Left + this.Control_Border_FloatingWindow.BorderThickness.Left, margin.Top + this.Control_Border_FloatingWindow.BorderThickness.Top);
            }
        }

        /// <summary>
        /// オープンフラグ
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// 高さ変更の有効状態
        /// </summary>
        public bool IsResizableHeight
        {
            // Reads the backing field only; the setter below also drives the knob and the resize
            // handler subscription.
            get { return this.isResizableHeight; }
            set
            {
                // The assignment inside the condition stores the new value and then tests it.
                if (this.isResizableHeight = value)
                {
                    // The resize knob is shown only when height resizing is on.
                    this.Control_Grid_Knob.Visibility = Visibility.Visible;
                    // When width resizing is already on, the handlers are attached through that
                    // flag, so the height flag leaves the subscription alone.
                    if (!this.isResizableWidth)
                    {
                        this.isResizingEvents = true;
                    }
                }
                else
                {
                    // Hidden rather than Collapsed, so the knob area keeps its place in the
                    // layout.
                    this.Control_Grid_Knob.Visibility = Visibility.Hidden;
                    // The handlers are detached only when width resizing is also off, so turning
                    // off one dimension keeps the other working.
                    if (!this.isResizableWidth)
                    {
                        this.isResizingEvents = false;
                    }
                }
            }
        }

        /// <summary>
        /// 幅変更の有効状態
        /// </summary>
        public bool IsResizableWidth
        {
            // Unlike the height flag, the width flag does not change the knob's visibility.
            get { return this.isResizableWidth; }
            set
            {
                // Stores the value and, when it is true and height resizing is off, attaches the
                // resize handlers.
                if ((this.isResizableWidth = value) && !this.isResizableHeight)
                {
                    // Only reached when height resizing is off, so this check always passes here.
                    if (!this.isResizableHeight)
                    {
                        // Attaches the border mouse handlers and the whole-control preview press
                        // and release handlers.
                        this.isResizingEvents = true;
                    }
                }
                else if (!this.isResizableHeight)
                {
                    // Reached when the width flag is cleared, or set while height is already on;
                    // it detaches only in the first case, because height is off here.
                    this.isResizingEvents = false;
                }
            }
        }

        /// <summary>
        /// サイズ変更イベントの追加削除を取得設定する
        /// </summary>
        private bool isResizingEvents
        {
            // Reports whether the five resize-related handlers are attached;
            // FloatingWindowContent_ScrollChanged also reads it to ignore events while resizing is
            // paused.
            get
            {
                // Returns the last value written by the setter.
                return this.isSetResizingEvents;
            }

            // The setter does not compare with the current state: each true adds the handlers and
            // each false removes them.
            set
            {
                // The assignment inside the condition records the new state and chooses between
                // attaching and detaching.
                if (this.isSetResizingEvents = value)
                {
                    // Border mouse moves drive both the cursor shape and the live resize.
                    this.Control_Border_FloatingWindow.MouseMove += this.Control_Border_FloatingWindow_MouseMove;
                    // Enter and Leave both refresh the cursor, so it matches the zone the pointer
                    // crosses into or out of.
                    this.Control_Border_FloatingWindow.MouseEnter += this.Control_Border_FloatingWindow_MouseEnterLeave;
                    // Leave uses the same handler as Enter; the area test on the leave position
                    // usually yields None and resets the arrow.
                    this.Control_Border_FloatingWindow.MouseLeave += this.Control_Border_FloatingWindow_MouseEnterLeave;
                    // Preview (tunnelling) events are used on the whole control, so an edge press
                    // is seen before the title's bubbling MouseLeftButtonDown and can switch to
                    // Resizing first, which blocks a drag.
                    this.PreviewMouseDown += this.FloatingWindow_PreviewMouseDown;
                    // Release on the whole control ends a resize wherever the pointer is inside
                    // it; while the border holds capture, the release still reaches this control.
                    this.PreviewMouseUp += this.FloatingWindow_PreviewMouseUp;
                }
                else
                {
                    // The removals mirror the additions one for one, so a pause followed by a
                    // resume restores the same set of handlers.
                    this.Control_Border_FloatingWindow.MouseMove -= this.Control_Border_FloatingWindow_MouseMove;
                    // Removes the enter refresh.
                    this.Control_Border_FloatingWindow.MouseEnter -= this.Control_Border_FloatingWindow_MouseEnterLeave;
                    // Removes the leave refresh.
                    this.Control_Border_FloatingWindow.MouseLeave -= this.Control_Border_FloatingWindow_MouseEnterLeave;
                    // Removes the press handler that starts a resize.
                    this.PreviewMouseDown -= this.FloatingWindow_PreviewMouseDown;
                    // Removes the release handler that ends a resize.
                    this.PreviewMouseUp -= this.FloatingWindow_PreviewMouseUp;
                }
            }
        }

        /// <summary>
        /// ウィンドウを閉じるボタンの有効状態
        /// </summary>
        public bool CanClose
        {
            // CanClose is simply the enabled state of the close button.
            get { return this.Control_Button_Close.IsEnabled; }
            // Disabling the button blocks only the user's click path through
            // Control_Button_Close_Click.
            set { this.Control_Button_Close.IsEnabled = value; }
        }

        #endregion "プロパティ"

        #region "ウィンドウ表示"

        /// <summary>
        /// ウィンドウを開く（現在の表示位置で表示：デフォルト位置を含む）
        /// </summary>
        public void Open()
        {
            // Opens at the stored offset (the last closed position, or top-left when none is
            // stored) and brings the window to the front.
            this.Open(true);
        }

        /// <summary>
        /// ウィンドウを開く（手動位置決め待ちで表示）
        /// </summary>
        /// <param name="isShowTop">最前面表示の有無</param>
        public void Open(bool isShowTop)
        {
            //ウィンドウを最前面に移動する
            if (isShowTop)
            {
                // ShowTop also calls Add, so when isShowTop is false the control is not inserted
                // into the host grid here and must already be in the page's visual tree to appear.
                this.ShowTop();
            }

            // Made visible before the timer tick so layout can measure ActualWidth and
            // ActualHeight, which the tick uses when Width or Height is not set.
            this.Visibility = Visibility.Visible;

            //サイズ変更用の処理(初回だけ)
            if (this.isFirstOpen)
            {
                // The content size hooks are attached only for resizable windows.
                if (this.IsResizableWidth || this.IsResizableHeight)
                {
                    // isFirstOpen is cleared only inside this branch, so if Content is not yet a
                    // FrameworkElement, a later Open tries the hookup again.
                    if ((this.Content != null) && (this.Content is FrameworkElement))
                    {
                        // Cleared before attaching, so later opens do not attach the handlers a
                        // second time through this path.
                        this.isFirstOpen = false;

                        ((FrameworkElement)this.Content).SizeChanged += this.FloatingWindowContent_SizeChanged;     //ウィンドウ内コンテンツのサイズ変更

                        //スクロールビューア（テキスト表示あり）の場合は、これが不可欠
                        if ((this.Content is ContentControl) && (((ContentControl)this.Content).Content is ScrollViewer))
                        {
                            ((ScrollViewer)((ContentControl)this.Content).Content).ScrollChanged += this.FloatingWindowContent_ScrollChanged;       //スクロールビューアのスクロールバー変更時（ウィンドウサイズ連動用）
                        }
                    }
                }
            }

            // Positioning and the IsOpen flag are deferred to the timer tick, so they run after
            // the visibility change and any re-parenting above have been laid out.
            this.adjustWindowPositionInsideBrowserWindowTimer.Start();
        }

        /// <summary>
        /// ウィンドウを開く（指定位置に表示）
        /// </summary>
        /// <param name="offsetX">ウィンドウオフセットＸ指定値</param>
        /// <param name="offsetY">ウィンドウオフセットＹ指定値</param>
        public void Open(double offsetX, double offsetY)
        {
            // Uses the default of bringing the window to the front.
            this.Open(offsetX, offsetY, true);
        }

        /// <summary>
        /// ウィンドウを開く（指定位置に表示）
        /// </summary>
        /// <param name="offsetX">ウィンドウオフセットＸ指定値</param>
        /// <param name="offsetY">ウィンドウオフセットＹ指定値</param>
        /// <param name="isShowTop">最前面表示の有無</param>
        public void Open(double offsetX, double offsetY, bool isShowTop)
        {
            // Packs the coordinates into a Point; a NaN in either one keeps the stored offset.
            this.Open(new Point(offsetX, offsetY), isShowTop);
        }

        /// <summary>
        /// ウィンドウを開く（指定位置に表示）
        /// </summary>
        /// <param name="offset">ブラウザ左上から表示座標までのオフセット値</param>
        public void Open(Point offset)
        {
            // Offset in page coordinates of the window's inner corner; the border is subtracted
            // later when Margin is computed.
            this.Open(offset, true);
        }

        /// <summary>
        /// ウィンドウを開く（指定位置に表示）
        /// </summary>
        /// <param name="offset">オフセット値</param>
        /// <param name="isShowTop">最前面表示の有無</param>
        public void Open(Point offset, bool isShowTop)
        {
            // Both coordinates must be numbers; Open(double.NaN, 50) keeps the whole previous
            // offset, not just X.
            if (!double.IsNaN(offset.X) && !double.IsNaN(offset.Y))
            {
                // A negative coordinate is still stored here but is treated as 0 when the window
                // is positioned.
                this.openOffset = offset;
            }

            // The rest of the sequence (bring to front, show, first-time hooks, positioning timer)
            // is shared with Open(bool).
            this.Open(isShowTop);
        }

        /// <summary>
        /// ウィンドウを最前面に移動する
        /// </summary>
        public void ShowTop()
        {
            // Does nothing unless the main window shows a Page, the only host layout this control
            // supports.
            if ((Application.Current != null) && (Application.Current.MainWindow != null) && (Application.Current.MainWindow.Content is Page))
            {
                // Add guarantees that the named host grid exists and contains this control before
                // the casts below assume that layout.
                this.Add();

                // Chooses the same two layouts as Add: the host grid is either the ScrollViewer's
                // content or the Page's direct content.
                if (((Page)Application.Current.MainWindow.Content).Content is ScrollViewer)
                {
                    ((Grid)((ScrollViewer)((Page)Application.Current.MainWindow.Content).Content).Content).Children.Remove(this);    //z-indexの関係で一度取り外して最前面に表示させる
                    ((Grid)((ScrollViewer)((Page)Application.Current.MainWindow.Content).Content).Content).Children.Add(this);    //取り外したポップアップメニューを表示
                }
                else
                {
                    ((Grid)((Page)Application.Current.MainWindow.Content).Content).Children.Remove(this);   //z-indexの関係で一度取り外して最前面に表示させる
                    ((Grid)((Page)Application.Current.MainWindow.Content).Content).Children.Add(this);    //取り外したポップアップメニューを表示
                }
            }
        }

        /// <summary>
        /// ウィンドウを閉じる
        /// </summary>
        public void Close()
        {
            // Not open yet (including the gap between Open and the timer tick) or already closed:
            // nothing happens and no callbacks run.
            if (this.IsOpen)
            {
                // A null Closing means no veto; a Closing that returns false leaves the window
                // open and skips Closed.
                if ((this.Closing == null) || this.Closing())
                {
                    // Cleared before the callbacks run, so Closed sees the window as closed.
                    this.IsOpen = false;

                    // For example, a window at margin (98, 38) with a border of 2 stores (100,
                    // 40), and a later Open() reproduces margin (98, 38).
                    this.openOffset = this.WindowOffset;     //閉じた場所に次回表示させるためにオフセットを保管しておく

                    // Hidden keeps the control in the host grid's children, so a later Open or
                    // ShowTop finds it in place.
                    this.Visibility = Visibility.Hidden;

                    // Closed runs only after a close that was not vetoed.
                    if (this.Closed != null)
                    {
                        // Runs synchronously after the window is hidden.
                        this.Closed();     //イベントがあれば、イベント発行しておく
                    }
                }
            }
        }

        /// <summary>
        /// 親画面の端っこ（左端、上端）に表示するため、もしくは一時的に非表示にするために、
        /// borderthiknessの値分だけ、外に表示させているので、ここで表示位置を再設定する。
        /// </summary>
        public void ResetWindowPosition()
        {
            // (-1, -1) marks "no stored position"; the positioning step treats negative values as
            // 0, so the next Open places the inner corner at the page's top-left.
            this.openOffset = new Point(-1, -1);
            // Puts the margin back to the constructor's value, one pixel beyond the border outside
            // the top-left corner, until the next positioning.
            this.Margin = new Thickness(-(1 + this.Control_Border_FloatingWindow.BorderThickness.Left), -(1 + this.Control_Border_FloatingWindow.BorderThickness.Top), 0, 0);
        }

        /// <summary>
        /// ポップアップウィンドウ追加
        /// </summary>
        private void Add()
        {
            // Only a Page as main window content is handled; otherwise the control is left where
            // it is.
            if ((Application.Current != null) && (Application.Current.MainWindow != null) && (Application.Current.MainWindow.Content is Page))
            {
                // Already parented by a host grid: nothing to move.
                if ((this.Parent is Grid) && (((Grid)this.Parent).Name == FloatingWindow.PARENT_GRID_NAME))
                {
                    //親が対象配置グリッドならすでに移動ずみとして終了
                    return;
                }

                // Two host layouts exist: Page, then ScrollViewer, then content; or Page, then
                // content directly.
                if (((Page)Application.Current.MainWindow.Content).Content is ScrollViewer)
                {
                    //ウインドウ追加先が「スクロールビュー」なら、Ｐａｇｅ－＞スクロールビューア－＞配置グリッドとして取得する。

                    if ((((ScrollViewer)((Page)Application.Current.MainWindow.Content).Content).Content is Grid) && (((Grid)((ScrollViewer)((Page)Application.Current.MainWindow.Content).Content).Content).Name == FloatingWindow.PARENT_GRID_NAME))
                    {
                        //スクロールビュー－＞配置グリッドまで取得できたできたのでそのまま処理

                        if (!((Grid)((ScrollViewer)((Page)Application.Current.MainWindow.Content).Content).Content).Children.Contains(this))
                        {
                            ((Grid)((ScrollViewer)((Page)Application.Current.MainWindow.Content).Content).Content).Children.Add(this);
                        }
                    }
                    else
                    {
                        //対象配置グリッドオブジェクト生成
                        Grid grid = new Grid()
                        {
                            Name = FloatingWindow.PARENT_GRID_NAME,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                            VerticalAlignment = System.Windows.VerticalAlignment.Top,
                        };

                        // Only existing UIElement content is moved into the new grid; otherwise
                        // the grid holds just this control.
                        if (((ScrollViewer)((Page)Application.Current.MainWindow.Content).Content).Content is UIElement)
                        {
                            // The old content is taken out and the ScrollViewer's Content is set
                            // to null first, because WPF lets an element have only one parent, and
                            // adding it to the grid while it is still attached would throw.
                            UIElement oldPage = (UIElement)((ScrollViewer)((Page)Application.Current.MainWindow.Content).Content).Content;
                            ((ScrollViewer)((Page)Application.Current.MainWindow.Content).Content).Content = null;

                            // Added before the window, so the original content sits below the
                            // floating window in z-order.
                            grid.Children.Add(oldPage);   //元のページを配置グリッドにセット
                        }

                        // As the last child, the window draws above the page content.
                        grid.Children.Add(this);    //配置グリッドにウィンドウをセット

                        ((ScrollViewer)((Page)Application.Current.MainWindow.Content).Content).Content = grid;    //スクロールビュー２にウインドウ付配置グリッドを埋め込む
                    }
                }
                else
                {
                    //ウインドウ追加先が「スクロールビュー」以外なら、Ｐａｇｅ－＞元コンテンツ（大概はグリッド）なのでそのまま処理する。

                    if ((((Page)Application.Current.MainWindow.Content).Content is Grid) && (((Grid)((Page)Application.Current.MainWindow.Content).Content).Name == FloatingWindow.PARENT_GRID_NAME))
                    {
                        //元コンテンツ自体配置グリッドならそのまま処理

                        if (!((Grid)((Page)Application.Current.MainWindow.Content).Content).Children.Contains(this))
                        {
                            ((Grid)((Page)Application.Current.MainWindow.Content).Content).Children.Add(this);
                        }
                    }
                    else
                    {
                        //対象配置グリッドオブジェクト生成
                        Grid grid = new Grid()
                        {
                            Name = FloatingWindow.PARENT_GRID_NAME,
                            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                            VerticalAlignment = System.Windows.VerticalAlignment.Top,
                        };

                        //元コンテンツを配置  削除監視のためMainWindowに一旦nullを挿入
                        UIElement contentPage = (UIElement)((Page)Application.Current.MainWindow.Content).Content;
                        ((Page)Application.Current.MainWindow.Content).Content = null;

                        // The page's content was detached just before this line for the same
                        // single-parent reason; the grid is created with top-left alignment, so
                        // margins are measured from the page's top-left corner.
                        grid.Children.Add(contentPage);   //元のコンテンツを配置グリッドにセット
                        // Added last so the window draws over the original content; ShowTop later
                        // re-adds it to stay above other floating windows.
                        grid.Children.Add(this);  //ウィンドウを配置グリッドにセット

                        ((Page)Application.Current.MainWindow.Content).Content = grid;    //ページにウインドウ付配置グリッドを埋め込む
                    }
                }
            }
        }

        /// <summary>
        /// ウィンドウ表示座標調整
        /// </summary>
        /// <param name="sender">送り元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void AdjustWindowPositionInsideBrowserWindow(object sender, EventArgs e)
        {
            // Stopped first, so each Start from Open causes exactly one positioning pass.
            this.adjustWindowPositionInsideBrowserWindowTimer.Stop();

            // Without a Page host, only the visibility and IsOpen steps below run and Margin is
            // left unchanged.
            if ((Application.Current != null) && (Application.Current.MainWindow != null) && (Application.Current.MainWindow.Content is Page))
            {
                // Negative stored offsets count as 0; the border is subtracted so the inner corner
                // lands on the offset. For example, offset (100, 40) with a border of 2 gives x =
                // 98 and y = 38.
                double x = Math.Max(this.openOffset.X >= 0 ? this.openOffset.X : 0, 0) - this.Control_Border_FloatingWindow.BorderThickness.Left;
                // Same rule vertically, using the top border.
                double y = Math.Max(this.openOffset.Y >= 0 ? this.openOffset.Y : 0, 0) - this.Control_Border_FloatingWindow.BorderThickness.Top;

                // An explicit Width wins; an auto-sized window (Width NaN) uses its measured
                // ActualWidth.
                double width = (double.IsNaN(this.Width) ? this.ActualWidth : this.Width);
                // Same choice for height.
                double height = (double.IsNaN(this.Height) ? this.ActualHeight : this.Height);

                // The page's rendered size is the area the window is kept inside.
                double maxWidth = ((Page)Application.Current.MainWindow.Content).ActualWidth;
                // Page height bounds the vertical position.
                double maxHeight = ((Page)Application.Current.MainWindow.Content).ActualHeight;

                // The check also fires when the right edge lands exactly on the page's right edge.
                if (x + width >= maxWidth)
                {
                    // Slides the window left so its right border fits. Example: page 800, width
                    // 300, border 2, x 598 gives max(-2, 498) = 498. A window wider than the page
                    // (900) gives max(-2, -102) = -2, so the left edge wins.
                    x = Math.Max(-this.Control_Border_FloatingWindow.BorderThickness.Left, maxWidth - width - this.Control_Border_FloatingWindow.BorderThickness.Right);
                }

                // Same test against the page height.
                if (y + height >= maxHeight)
                {
                    // Same clamp vertically: the top edge never goes above -border.
                    y = Math.Max(-this.Control_Border_FloatingWindow.BorderThickness.Top, maxHeight - height - this.Control_Border_FloatingWindow.BorderThickness.Bottom);
                }

                // Only left and top are set; right and bottom stay 0 because the host grid aligns
                // its children top-left.
                this.Margin = new Thickness(x, y, 0, 0);
            }

            // Resizable windows get their scrollbars and knob fixed right away instead of through
            // the deferred timer.
            if (this.IsResizableWidth || this.IsResizableHeight)
            {
                // Called directly, because the timer here is only a way to defer the call.
                this.AdjustScrollBarAndKnob(null, null);
            }

            // Visibility was already set in Open; it is repeated here for the case where no Page
            // host was found.
            this.Visibility = Visibility.Visible;
            // This is the only place IsOpen becomes true, so Close works only after this tick has
            // run.
            this.IsOpen = true;
        }

        #endregion "ウィンドウ表示"

        #region サイズ変更用のメソッド

        /// <summary>
        /// ウィンドウ幅最小変更値を取得する
        /// </summary>
        private double resizableMinWidth
        {
            get
            {
                // Minimum width is the horizontal thickness of the outer and title borders plus
                // the larger of the content's MinWidth and the close button's width with margins.
                // Example: borders 2+2+1+1 = 6 and a 20-pixel button with margins 2 and 2 give 30
                // when MinWidth is 0.
                return (this.Control_Border_FloatingWindow.BorderThickness.Left + this.Control_Border_FloatingWindow.BorderThickness.Right + this.Control_Border_Title.BorderThickness.Left + this.Control_Border_Title.BorderThickness.Right + Math.Max(((this.Content is FrameworkElement) && !double.IsNaN(((FrameworkElement)this.Content).MinWidth)) ? ((FrameworkElement)this.Content).MinWidth : 0, (this.Control_Button_Close.Width + this.Control_Button_Close.Margin.Left + this.Control_Button_Close.Margin.Right)));
            }
        }

        /// <summary>
        /// ウィンドウ高さ最小変更値を取得する
        /// （高さ最小の場合タイトルテキストが表示されるのでタイトルバーは非表示しない / マージン分は引かれない）
        /// </summary>
        private double resizableMinHeight
        {
            get
            {
                // Minimum height is the title height, the content border, Content2 with margins,
                // the knob with margins, and the content's MinHeight, so the title bar and the
                // knob always stay visible.
                return this.windowTitleHeight + this.Control_Border_Content.BorderThickness.Top + this.Control_Border_Content.BorderThickness.Bottom + (this.Control_ContentControl_Content2.ActualHeight + this.Control_ContentControl_Content2.Margin.Top + this.Control_ContentControl_Content2.Margin.Bottom) + (this.Control_Grid_Knob.Height + this.Control_Grid_Knob.Margin.Top + this.Control_Grid_Knob.Margin.Bottom) + ((this.Content is FrameworkElement) && !double.IsNaN(((FrameworkElement)this.Content).MinHeight) ? ((FrameworkElement)this.Content).MinHeight : 0);
            }
        }

        /// <summary>
        /// タイトル部分の高さを取得
        /// </summary>
        private double windowTitleHeight
        {
            get
            {
                // The title height counts the outer border's top and bottom plus the title
                // border's explicit Height; a NaN title Height would make every height bound NaN.
                return this.Control_Border_FloatingWindow.BorderThickness.Top + this.Control_Border_FloatingWindow.BorderThickness.Bottom + this.Control_Border_Title.Height;
            }
        }

        /// <summary>
        /// スクロールビュー対象のウィンドウサイズ最大変更値を取得する
        /// </summary>
        /// <remarks>※スクロールビューの拡大値より多く描画部のサイズが大きい場合は最大変更値が指定数以上大きくわずかな変更でスクロールビューが拡大してしまう</remarks>
        private Size windowSizeMax
        {
            get
            {
                // Both values stay NaN when there is no FrameworkElement content.
                double width = double.NaN;
                // Height starts at NaN for the same case.
                double height = double.NaN;

                // Checking for null is covered by the type test, which is false for null.
                if ((this.Content != null) && (this.Content is FrameworkElement))
                {
                    // The horizontal chrome is the same sum used in resizableMinWidth.
                    width = this.Control_Border_FloatingWindow.BorderThickness.Left + this.Control_Border_FloatingWindow.BorderThickness.Right + this.Control_Border_Title.BorderThickness.Left + this.Control_Border_Title.BorderThickness.Right;
                    // The vertical chrome matches resizableMinHeight without the content's
                    // MinHeight.
                    height = this.windowTitleHeight + this.Control_Border_Content.BorderThickness.Top + this.Control_Border_Content.BorderThickness.Bottom + (this.Control_ContentControl_Content2.ActualHeight + this.Control_ContentControl_Content2.Margin.Top + this.Control_ContentControl_Content2.Margin.Bottom) + (this.Control_Grid_Knob.Height + this.Control_Grid_Knob.Margin.Top + this.Control_Grid_Knob.Margin.Bottom);

                    // For a ScrollViewer inside a ContentControl, the largest useful size is the
                    // scroll extent, so the window cannot grow past what the viewer can show.
                    if ((this.Content is ContentControl) && (((ContentControl)this.Content).Content is ScrollViewer))
                    {
                        // ExtentWidth is the full width of the scrolled content, not the visible
                        // viewport.
                        width += ((ScrollViewer)((ContentControl)this.Content).Content).ExtentWidth;
                        // ExtentHeight likewise.
                        height += ((ScrollViewer)((ContentControl)this.Content).Content).ExtentHeight;
                    }
                    else
                    {
                        // For other content the content's MaxWidth is the limit. WPF's default
                        // MaxWidth is positive infinity, which leaves the width uncapped;
                        // ActualWidth is used only when MaxWidth is NaN.
                        width += double.IsNaN(((FrameworkElement)this.Content).MaxWidth) ? ((FrameworkElement)this.Content).ActualWidth : ((FrameworkElement)this.Content).MaxWidth;
                        // Same rule for height.
                        height += double.IsNaN(((FrameworkElement)this.Content).MaxHeight) ? ((FrameworkElement)this.Content).ActualHeight : ((FrameworkElement)this.Content).MaxHeight;
                    }
                }

                // Returned with NaN parts when there is no FrameworkElement content.
                return new Size(width, height);
            }
        }

        /// <summary>
        /// ウィンドウのフレームにカーソルがきた時に、サイズ変更できる場所によってカーソルを切替える
        /// </summary>
        private void Control_Border_FloatingWindow_MouseEnterLeave(object sender, MouseEventArgs e)
        {
            // Position relative to the whole control, the same frame GetAreaType uses for its
            // zones.
            AreaType type = this.GetAreaType(e.GetPosition(this));
            // Refreshes the cursor for the zone just entered or left.
            this.SetCursor(type);
        }

        /// <summary>
        /// ウィンドウのサイズ変更位置の特定、ドラッグ開始位置の取得を行なう
        /// </summary>
        private void FloatingWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // None is the default result when the window is not idle.
            AreaType type = AreaType.None;
            // Filled only while the window is idle.
            Point p = new Point();

            // 通常状態であれば
            if (this.windowState == WindowState.None)
            {
                // サイズ変更が可能か判断する
                type = this.GetAreaType(p = e.GetPosition(this));
                // A press outside every zone is left to the normal click and drag handlers.
                if (type != AreaType.None)
                {
                    // サイズ変更モード
                    this.resizeType = type;
                    // 移動領域も加味して変更する側の一辺の距離を算出する
                    if ((this.resizeType & (AreaType.West)) != 0)
                    {
                        // Left grab offset: how far inside the left edge the press landed.
                        this.clickPointForResize.X = p.X;
                    }
                    if ((this.resizeType & (AreaType.East)) != 0)
                    {
                        // Right grab offset measured from the right edge. Example: ActualWidth 300
                        // and p.X 297 give 3, so later widths equal pointer X + 3.
                        this.clickPointForResize.X = this.ActualWidth - p.X;
                    }
                    // Top edge: the offset is measured from the top.
                    if ((this.resizeType & (AreaType.North)) != 0)
                    {
                        // Top grab offset, used like the left one for height.
                        this.clickPointForResize.Y = p.Y;
                        // The dragging-knob image is shown for any vertical resize, from the top
                        // edge as well as the bottom.
                        this.Control_Image_KnobDragging.Visibility = Visibility.Visible;   //ノブがドラッグ開始ならドラッグ中ノブ表示
                    }
                    // Bottom edge: the offset is measured from the bottom.
                    if ((this.resizeType & (AreaType.South)) != 0)
                    {
                        // Bottom grab offset measured from the bottom edge, like the right one.
                        this.clickPointForResize.Y = this.ActualHeight - p.Y;
                        // Also set here for bottom and corner presses.
                        this.Control_Image_KnobDragging.Visibility = Visibility.Visible;   //ノブがドラッグ開始ならドラッグ中ノブ表示
                    }
                    // Resizing blocks title drags until the release handler resets the state.
                    this.windowState = WindowState.Resizing;
                    // Capturing on the border keeps move and release events coming when the
                    // pointer leaves the window during a resize.
                    this.Control_Border_FloatingWindow.CaptureMouse();

                    //サイズ変更中はスクロールビウアイベントは無効にする
                    if ((this.Content != null) && (this.Content is FrameworkElement))
                    {
                        ((FrameworkElement)this.Content).SizeChanged -= this.FloatingWindowContent_SizeChanged;

                        //スクロールビューア（テキスト表示あり）の場合は、これが不可欠
                        if ((this.Content is ContentControl) && (((ContentControl)this.Content).Content is ScrollViewer))
                        {
                            ((ScrollViewer)((ContentControl)this.Content).Content).ScrollChanged -= this.FloatingWindowContent_ScrollChanged;       //スクロールビューアのスクロールバー変更時（ウィンドウサイズ連動用）
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ウィンドウのサイズ変更を終了する
        /// </summary>
        private void FloatingWindow_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases that do not end a resize, such as ordinary clicks, are ignored.
            if (this.windowState == WindowState.Resizing)
            {
                // Clears the grab offsets so the next resize starts fresh.
                this.clickPointForResize = new Point();
                // Clears the zone so the next press recomputes it.
                this.resizeType = AreaType.None;
                // Hides the image shown while dragging the knob.
                this.Control_Image_KnobDragging.Visibility = Visibility.Hidden;      //ノブのドラッグ状態を非表示にする
                // Back to idle, so title drags and new resizes are allowed again.
                this.windowState = WindowState.None;
                // Releases the capture taken on the border when the resize started.
                this.Control_Border_FloatingWindow.ReleaseMouseCapture();

                //サイズ変更が終わったので、サイズ変更用スクロールビウアイベントを有効にする
                if ((this.Content != null) && (this.Content is FrameworkElement))
                {
                    ((FrameworkElement)this.Content).SizeChanged += this.FloatingWindowContent_SizeChanged;     //ウィンドウ内コンテンツのサイズ変更

                    //スクロールビューア（テキスト表示あり）の場合は、これが不可欠
                    if ((this.Content is ContentControl) && (((ContentControl)this.Content).Content is ScrollViewer))
                    {
                        ((ScrollViewer)((ContentControl)this.Content).Content).ScrollChanged += this.FloatingWindowContent_ScrollChanged;       //スクロールビューアのスクロールバー変更時（ウィンドウサイズ連動用）
                    }
                }
            }
        }

        /// <summary>
        /// ウィンドウのサイズ変更中
        /// </summary>
        private void Control_Border_FloatingWindow_MouseMove(object sender, MouseEventArgs e)
        {
            // Pointer position relative to the whole control; the grab offsets from the press are
            // in the same frame.
            Point p = e.GetPosition(this);

            // 通常状態であれば
            if (this.windowState == WindowState.None)
            {
                // Idle: only the cursor is updated.
                this.SetCursor(this.GetAreaType(p));
            }
            else if (this.windowState == WindowState.Resizing)
            {
                // int.MinValue marks "width not changed by this move", checked before Width is
                // assigned.
                int newWidth = int.MinValue;
                // Same marker for height.
                int newHeight = int.MinValue;

                // Left-edge drag: the width grows as the pointer moves left, and the left margin
                // moves by the same amount.
                if ((this.resizeType & (AreaType.West)) != 0)
                {
                    // New width = current width - pointer X + grab offset, clamped to
                    // windowSizeMax then raised to the minimum. Example: width 300, grab 2,
                    // pointer at -18 gives 300 + 18 + 2 = 320.
                    int draggedWidth = (int)Math.Max(Math.Min(this.ActualWidth - p.X + this.clickPointForResize.X, this.windowSizeMax.Width), this.resizableMinWidth);
                    // The current width is truncated to int so it can be compared with the dragged
                    // width.
                    int width = (int)this.ActualWidth;

                    // Margin moves only when the width really changes, so hitting a limit does not
                    // slide the window.
                    if (width != draggedWidth)
                    {
                        //最小値の調整も同時にやる必要があるので移動する
                        int newLeft = (int)(this.Margin.Left + p.X - this.clickPointForResize.X);

                        // With margin 100 in the example, newLeft = 100 - 18 - 2 = 80; a negative
                        // result means the left edge would leave the page.
                        if (newLeft < 0)
                        {
                            // The overflow is taken back from the width: newLeft -10 shrinks the
                            // dragged width by 10 and pins the left at 0.
                            draggedWidth += newLeft;
                            // Pinned at 0, unlike the top edge, which may reach -border.
                            newLeft = 0;
                        }

                        // Only the left margin changes; the others are kept.
                        this.Margin = new Thickness(newLeft, this.Margin.Top, this.Margin.Right, this.Margin.Bottom);
                        // The width to apply after any pinning.
                        width = draggedWidth;
                    }

                    // When the width is unchanged, newWidth is the current ActualWidth, which also
                    // fixes an auto width to its present value.
                    newWidth = width;      //元サイズとおなじならウィンドウサイズの変更はしない
                }
                // Right-edge drag: only the width changes.
                if ((this.resizeType & (AreaType.East)) != 0)
                {
                    // New width = pointer X + right grab offset. Example: grab 3 and pointer at
                    // 347 give 350, clamped between the minimum and windowSizeMax.
                    newWidth = (int)Math.Max(Math.Min(p.X + this.clickPointForResize.X, this.windowSizeMax.Width), this.resizableMinWidth);
                }
                // Top-edge resizing stops once the window is pinned at top -border and the pointer
                // is above the border, so the window cannot grow further upward.
                if ((this.resizeType & (AreaType.North)) != 0 && (this.Margin.Top > -this.Control_Border_FloatingWindow.BorderThickness.Top || p.Y > this.Control_Border_FloatingWindow.BorderThickness.Top))
                {
                    // Same formula as the left edge, using heights and the top grab offset.
                    int draggedHeight = (int)Math.Max(Math.Min(this.ActualHeight - p.Y + this.clickPointForResize.Y, this.windowSizeMax.Height), this.resizableMinHeight);
                    // The current height is truncated to int for the comparison.
                    int height = (int)this.ActualHeight;

                    // Margin moves only when the height really changes.
                    if (height != draggedHeight)
                    {
                        //最小値の調整も同時にやる必要があるので移動する
                        int newTop = (int)(this.Margin.Top + p.Y - this.clickPointForResize.Y);

                        // The top may reach -border (border outside the page edge) but not beyond.
                        if (newTop < -this.Control_Border_FloatingWindow.BorderThickness.Top)
                        {
                            // newTop is negative here, so adding it shrinks the dragged height by
                            // the overflow.
                            draggedHeight += newTop;
                            // Pinned at -border, matching the lower limit that dragging uses.
                            newTop = -(int)this.Control_Border_FloatingWindow.BorderThickness.Top;
                        }

                        // Only the top margin changes.
                        this.Margin = new Thickness(this.Margin.Left, newTop, this.Margin.Right, this.Margin.Bottom);
                        // The height to apply after any pinning.
                        height = draggedHeight;
                    }

                    // As for width, the unchanged case pins Height to the present ActualHeight.
                    newHeight = height;     //元サイズとおなじならウィンドウサイズの変更はしない
                }
                // Bottom-edge drag: only the height changes.
                if ((this.resizeType & (AreaType.South)) != 0)
                {
                    // New height = pointer Y + bottom grab offset, clamped the same way as the
                    // other edges.
                    newHeight = (int)Math.Max(Math.Min(p.Y + this.clickPointForResize.Y, this.windowSizeMax.Height), this.resizableMinHeight);
                }

                // Width is assigned only when a horizontal zone was dragged.
                if (newWidth != int.MinValue)
                {
                    //ウィンドウ本体のサイズ変更
                    this.Width = newWidth;
                }

                // Height is assigned only when a vertical zone was dragged.
                if (newHeight != int.MinValue)
                {
                    //ウィンドウ本体のサイズ変更
                    this.Height = newHeight;
                }

                // サイズ変更に連動した「Content」部サイズの変更
                if ((this.Content != null) && (this.Content is FrameworkElement))
                {
                    // A ScrollViewer wrapper is limited through MaxWidth and MaxHeight so it can
                    // scroll inside; other content gets a fixed Width and Height. Example:
                    // newWidth 320 with 6 of horizontal chrome gives 314, floored at 0.
                    if ((this.Content is ContentControl) && (((ContentControl)this.Content).Content is ScrollViewer))
                    {
                        //幅変更が伴うときだけ変更する
                        if (newWidth != int.MinValue)
                        {
                            //プロパティ値 MaxWidth MaxHeight を操作するのは、プロパティに連結される値が存在しない前提
                            //コードから外部プロパティ MaxWidth MaxHeight を変更するのは、コード値＋外部プロパティがまとめて一定の値になることを期待してのこと
                            ((FrameworkElement)this.Content).MaxWidth = (int)Math.Max((newWidth - this.Control_Border_FloatingWindow.BorderThickness.Left - this.Control_Border_FloatingWindow.BorderThickness.Right - this.Control_Border_Title.BorderThickness.Left - this.Control_Border_Title.BorderThickness.Right), 0);
                        }

                        //高さ変更が伴うときだけ変更する
                        if (newHeight != int.MinValue)
                        {
                            ((FrameworkElement)this.Content).MaxHeight = (int)Math.Max((newHeight - this.windowTitleHeight - this.Control_Border_Content.BorderThickness.Top - this.Control_Border_Content.BorderThickness.Bottom - (this.Control_ContentControl_Content2.ActualHeight + this.Control_ContentControl_Content2.Margin.Top + this.Control_ContentControl_Content2.Margin.Bottom) - (this.Control_Grid_Knob.Height + this.Control_Grid_Knob.Margin.Top + this.Control_Grid_Knob.Margin.Bottom)), 0);
                        }
                    }
                    else
                    {
                        //幅変更が伴うときだけ変更する
                        if (newWidth != int.MinValue)
                        {
                            //プロパティ値 MaxWidth MaxHeight を操作するのは、プロパティに連結される値が存在しない前提
                            //コードから外部プロパティ MaxWidth MaxHeight を変更するのは、コード値＋外部プロパティがまとめて一定の値になることを期待してのこと
                            ((FrameworkElement)this.Content).Width = (int)Math.Max((newWidth - this.Control_Border_FloatingWindow.BorderThickness.Left - this.Control_Border_FloatingWindow.BorderThickness.Right - this.Control_Border_Title.BorderThickness.Left - this.Control_Border_Title.BorderThickness.Right), 0);
                        }

                        //高さ変更が伴うときだけ変更する
                        if (newHeight != int.MinValue)
                        {
                            ((FrameworkElement)this.Content).Height = (int)Math.Max((newHeight - this.windowTitleHeight - this.Control_Border_Content.BorderThickness.Top - this.Control_Border_Content.BorderThickness.Bottom - (this.Control_ContentControl_Content2.ActualHeight + this.Control_ContentControl_Content2.Margin.Top + this.Control_ContentControl_Content2.Margin.Bottom) - (this.Control_Grid_Knob.Height + this.Control_Grid_Knob.Margin.Top + this.Control_Grid_Knob.Margin.Bottom)), 0);
                        }
                    }

                    //スクロールバーの表示状態を状況に応じて変更する
                    this.adjustScrollBarAndKnobTimer.Start();
                }
            }
        }

        /// <summary>
        /// スクロールバーの状態をトリガーにウィンドウサイズの変更を行なう。
        /// サイズ変更に連動した「Content」部サイズの変更（幅・高さは自動調整）
        /// 「MaxHeight」プロパティ値と「Height」値を操作するのは、プロパティに連結される値が存在しない前提
        /// 「Max-」ではなく「デフォルト値」を操作するのは、コード値＋外部プロパティがまとめて一定の値になることを期待してのこと
        /// </summary>
        private void FloatingWindowContent_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // While resizing is paused through PauseResizingEvents, scroll changes neither reset
            // offsets nor resize the window.
            if (!this.isResizingEvents)
            {
                return;     //サイズ変更イベント無効中は適用外
            }

            // The sender is the inner ScrollViewer this handler was attached to in Open.
            ScrollViewer scrollViewer = sender as ScrollViewer;
            // The offset resets below apply only when the sender really is a ScrollViewer.
            if (scrollViewer != null)
            {
                //スクロールバーの表示がなしなのにスクロールしてしまう場合のスクロール初期化
                if ((e.HorizontalChange != 0) && (scrollViewer.HorizontalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Hidden))
                {
                    // A hidden horizontal bar should not leave content scrolled, so any horizontal
                    // change is reset to the origin.
                    scrollViewer.ScrollToHorizontalOffset(0);
                }

                //スクロールバーの表示がなしなのにスクロールしてしまう場合のスクロール初期化
                if ((e.VerticalChange != 0) && (scrollViewer.VerticalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Hidden))
                {
                    // Same rule for the vertical offset.
                    scrollViewer.ScrollToVerticalOffset(0);
                }
            }

            // Only changes of content size trigger resizing; plain scrolling does not.
            if ((e.ExtentHeightChange != 0) || (e.ExtentWidthChange != 0))
            {
                // The size work below needs content of type FrameworkElement.
                if ((this.Content != null) && (this.Content is FrameworkElement))
                {
                    // Before the first positioning tick, growth is not added to the window height.
                    if (this.IsOpen)
                    {
                        //表示後のスクロールは高さが増加分だけ動かす
                        //scrollViewer.ExtentHeightChangeだとスクロールしていくたびに拡大量の調節ができなくなる
                        if (e.ExtentHeightChange > 12)
                        {
                            // Growth above 12 pixels is added to the window height; smaller growth
                            // is left to the scroll bar. Example: a 16-pixel extent increase
                            // raises Height by 16, and a 10-pixel increase leaves it.
                            this.Height += e.ExtentHeightChange;
                        }
                    }

                    // Only the ScrollViewer wrapper gets its limits recomputed from the window's
                    // current explicit size.
                    if ((this.Content is ContentControl) && (((ContentControl)this.Content).Content is ScrollViewer))
                    {
                        // An auto width (NaN) sets no limit.
                        if (!double.IsNaN(this.Width))
                        {
                            ((FrameworkElement)this.Content).MaxWidth = Math.Max((this.Width - this.Control_Border_FloatingWindow.BorderThickness.Left - this.Control_Border_FloatingWindow.BorderThickness.Right - this.Control_Border_Title.BorderThickness.Left - this.Control_Border_Title.BorderThickness.Right), 0);
                        }

                        // Uses the same chrome subtraction as the resize path, so the viewer fills
                        // exactly the inner area.
                        if (!double.IsNaN(this.Height))
                        {
                            ((FrameworkElement)this.Content).MaxHeight = Math.Max((this.Height - this.windowTitleHeight - this.Control_Border_Content.BorderThickness.Top - this.Control_Border_Content.BorderThickness.Bottom - (this.Control_ContentControl_Content2.ActualHeight + this.Control_ContentControl_Content2.Margin.Top + this.Control_ContentControl_Content2.Margin.Bottom) - (this.Control_Grid_Knob.Height + this.Control_Grid_Knob.Margin.Top + this.Control_Grid_Knob.Margin.Bottom)), 0);
                        }
                    }
                }
            }

            //スクロールバーの表示状態を状況に応じて変更する
            this.AdjustScrollBarAndKnob(null, null);
        }

        /// <summary>
        /// サイズ変更に連動したウィンドウサイズ変更（トリガーはスクロールビューに配置された描画部のSizeChanged）
        /// </summary>
        private void FloatingWindowContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //サイズ変更に伴うコントロールサイズ変更時に連動してウィンドウサイズの変更を行なう

            if (this.IsResizableWidth)
            {
                // 内部コンテンツの変更による場合と
                // ユーザー操作による場合
                if ((e.NewSize.Width < e.PreviousSize.Width) || double.IsNaN(this.Width))
                {
                    // New window width = new content width + horizontal chrome. This runs only
                    // when the content shrinks or the window width is still auto, so growing
                    // content never widens an explicitly sized window.
                    double w = e.NewSize.Width + this.Control_Border_FloatingWindow.BorderThickness.Left + this.Control_Border_FloatingWindow.BorderThickness.Right + this.Control_Border_Title.BorderThickness.Left + this.Control_Border_Title.BorderThickness.Right;
                    // An auto window takes w as it is; an explicit one is capped at windowSizeMax.
                    // Both are raised to resizableMinWidth and truncated. Example: content 314
                    // shrinking to 250 with chrome 6 gives 256.
                    this.Width = (int)Math.Max((double.IsNaN(this.Width) ? w : Math.Min(w, this.windowSizeMax.Width)), this.resizableMinWidth);

                    // Only the ScrollViewer wrapper is limited to follow the new size.
                    if ((this.Content is ContentControl) && (((ContentControl)this.Content).Content is ScrollViewer))
                    {
                        //ウィンドウサイズが変更になった場合は、スクロールビューアの中のウィンドウ描画部の変更も行なう
                        ((FrameworkElement)this.Content).MaxWidth = e.NewSize.Width;
                    }
                }
            }

            // The height branch mirrors the width branch.
            if (this.IsResizableHeight)
            {
                // 内部コンテンツの変更による場合と
                // ユーザー操作による場合
                if ((e.NewSize.Height < e.PreviousSize.Height) || double.IsNaN(this.Height))
                {
                    // New window height = content height + title, content border, Content2 and
                    // knob heights.
                    double h = e.NewSize.Height + this.windowTitleHeight + this.Control_Border_Content.BorderThickness.Top + this.Control_Border_Content.BorderThickness.Bottom + (this.Control_ContentControl_Content2.ActualHeight + this.Control_ContentControl_Content2.Margin.Top + this.Control_ContentControl_Content2.Margin.Bottom) + (this.Control_Grid_Knob.Height + this.Control_Grid_Knob.Margin.Top + this.Control_Grid_Knob.Margin.Bottom);
                    // Same cap, floor and truncation as the width.
                    this.Height = (int)Math.Max((double.IsNaN(this.Height) ? h : Math.Min(h, this.windowSizeMax.Height)), this.resizableMinHeight);

                    // Mirrors the MaxWidth step for height.
                    if ((this.Content is ContentControl) && (((ContentControl)this.Content).Content is ScrollViewer))
                    {
                        //ウィンドウサイズが変更になった場合は、スクロールビューアの中のウィンドウ描画部の変更も行なう
                        ((FrameworkElement)this.Content).MaxHeight = e.NewSize.Height;
                    }
                }
            }

            //スクロールバーの表示状態を状況に応じて変更する
            this.AdjustScrollBarAndKnob(null, null);
        }

        /// <summary>
        /// (外部から) ウィンドウサイズの変更
        /// </summary>
        /// <param name="contentSize">ウィンドウ描画部に使用するサイズ</param>
        public void SetWindowSize(Size contentSize)
        {
            // Size.Empty is skipped whole. Each dimension also needs a positive, non-NaN value, so
            // (0, 200) changes only the height.
            if (contentSize != Size.Empty)
            {
                // Each dimension changes only when its resize flag is on.
                if (this.IsResizableWidth)
                {
                    // A zero, negative or NaN width leaves the width untouched.
                    if (!double.IsNaN(contentSize.Width) && (contentSize.Width > 0))
                    {
                        // Only the content width is truncated before the chrome is added; the
                        // height below truncates the whole sum. Expects Content to be a
                        // FrameworkElement, as the casts below require.
                        this.Width = (int)contentSize.Width + this.Control_Border_FloatingWindow.BorderThickness.Left + this.Control_Border_FloatingWindow.BorderThickness.Right + this.Control_Border_Title.BorderThickness.Left + this.Control_Border_Title.BorderThickness.Right;

                        // The content's MaxWidth is set when it is a ScrollViewer wrapper or when
                        // its MaxWidth is NaN; other content keeps its own MaxWidth.
                        if (((this.Content is ContentControl) && (((ContentControl)this.Content).Content is ScrollViewer)) || double.IsNaN(((FrameworkElement)this.Content).MaxWidth))
                        {
                            //ウィンドウのサイズ自体はウィンドウ描画部が更新のためにメッセージで幅高さだけ受け取り、
                            //描画部は受け取った値により自分自身を変更する。
                            ((FrameworkElement)this.Content).MaxWidth = contentSize.Width;
                        }
                    }
                }

                // Height is handled only when height resizing is on.
                if (this.IsResizableHeight)
                {
                    // A zero, negative or NaN height leaves the height untouched.
                    if (!double.IsNaN(contentSize.Height) && (contentSize.Height > 0))
                    {
                        // Window height = requested content height + all vertical chrome,
                        // truncated as a whole.
                        this.Height = (int)(contentSize.Height + this.windowTitleHeight + this.Control_Border_Content.BorderThickness.Top + this.Control_Border_Content.BorderThickness.Bottom + (this.Control_ContentControl_Content2.ActualHeight + this.Control_ContentControl_Content2.Margin.Top + this.Control_ContentControl_Content2.Margin.Bottom) + (this.Control_Grid_Knob.Height + this.Control_Grid_Knob.Margin.Top + this.Control_Grid_Knob.Margin.Bottom));

                        // Same condition as for width, applied to MaxHeight.
                        if (((this.Content is ContentControl) && (((ContentControl)this.Content).Content is ScrollViewer)) || double.IsNaN(((FrameworkElement)this.Content).MaxHeight))
                        {
                            //ウィンドウのサイズ自体はウィンドウ描画部が更新のためにメッセージで幅高さだけ受け取り、同時にスクロールビュアのサイズも受け取ったサイズに変更している号、
                            //それを受信してウィンドウサイズが描画部のサイズ変更に連動して、ウィンドウサイズの再度変更が行なわれるのでそれを受けて描画部サイズを再度設定する。
                            ((FrameworkElement)this.Content).MaxHeight = contentSize.Height;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// スクロールバーの表示状態、サイズ変更ノブの位置の調節
        /// </summary>
        private void AdjustScrollBarAndKnob(object sender, EventArgs e)
        {
            // Stopped first so one Start gives one run; direct calls with null arguments also stop
            // a pending tick. After the scrollbars, the knob's left margin is set to (ActualWidth
            // - knob width) / 2, truncated: 300 and 40 give 130.
            this.adjustScrollBarAndKnobTimer.Stop();

            //スクロールのバーの表示(スクロールバーは縦も横もスクロールビューによるスクロールが動く移動値が1未満なら非表示にしている)
            if ((this.Content is ContentControl) && (((ContentControl)this.Content).Content is ScrollViewer))
            {
                // Bars marked Disabled are left as the content set them; only Hidden and Visible
                // are switched here.
                if (((ScrollViewer)((ContentControl)this.Content).Content).HorizontalScrollBarVisibility != System.Windows.Controls.ScrollBarVisibility.Disabled)
                {
                    // Under one pixel of scroll range counts as nothing to scroll. Example: extent
                    // 300.5 in a 300 viewport gives 0.5, so the bar is hidden.
                    if (((ScrollViewer)((ContentControl)this.Content).Content).ScrollableWidth < 1)
                    {
                        ((ScrollViewer)((ContentControl)this.Content).Content).HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
                    }
                    else
                    {
                        ((ScrollViewer)((ContentControl)this.Content).Content).HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
                    }
                }
                // The vertical bar follows the same rule, using ScrollableHeight.
                if (((ScrollViewer)((ContentControl)this.Content).Content).VerticalScrollBarVisibility != System.Windows.Controls.ScrollBarVisibility.Disabled)
                {
                    // Under one pixel of vertical range hides the bar.
                    if (((ScrollViewer)((ContentControl)this.Content).Content).ScrollableHeight < 1)
                    {
                        ((ScrollViewer)((ContentControl)this.Content).Content).VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
                    }
                    else
                    {
                        ((ScrollViewer)((ContentControl)this.Content).Content).VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
                    }
                }
            }

            //ノブを中央に配置
            this.Control_Grid_Knob.Margin = new Thickness((int)((this.ActualWidth - this.Control_Grid_Knob.Width) / 2), this.Control_Grid_Knob.Margin.Top, this.Control_Grid_Knob.Margin.Right, this.Control_Grid_Knob.Margin.Bottom);
        }

        /// <summary>
        /// 引数座標のサイズ変更の位置判断値を返す
        /// </summary>
        private AreaType GetAreaType(Point p)
        {
            // The result combines one horizontal and one vertical flag at most per axis, so a
            // corner yields two flags.
            AreaType type = AreaType.None;
            // Reused for both axes: the zone limit near the origin and the one near the far edge.
            double nearEdge, farEdge;
            // The left and right zones exist only when width resizing is on.
            if (this.IsResizableWidth)
            {
                //左側の移動可能領域
                nearEdge = Math.Min(this.Control_Border_FloatingWindow.BorderThickness.Left + this.Control_Border_Content.BorderThickness.Left + 2, this.ActualWidth / 2);
                //右側の移動可能領域
                farEdge = Math.Max(this.ActualWidth - (this.Control_Border_FloatingWindow.BorderThickness.Right + this.Control_Border_Content.BorderThickness.Right + 2), this.ActualWidth / 2);
                // Zone width is the outer border plus the content border plus 2, capped at half
                // the width. Example: borders 2 and 1 on a 300-wide window give West for 0 to 5
                // and East for 295 to 300.
                if (p.X <= nearEdge && 0 <= p.X)
                {
                    // Adds the left-edge flag.
                    type |= AreaType.West;
                }
                // Points beyond the control (negative or past ActualWidth) fall in no zone.
                if (farEdge <= p.X && p.X <= this.ActualWidth)
                {
                    // Adds the right-edge flag.
                    type |= AreaType.East;
                }
            }

            // The top and bottom zones exist only when height resizing is on.
            if (this.IsResizableHeight)
            {
                //上側の移動可能領域
                nearEdge = Math.Min(this.Control_Border_FloatingWindow.BorderThickness.Top + this.Control_Border_Content.BorderThickness.Top + 2, this.ActualHeight / 2);

                //下側の移動可能領域
                farEdge = Math.Max(this.ActualHeight - (this.Control_Border_FloatingWindow.BorderThickness.Bottom + this.Control_Border_Content.BorderThickness.Bottom + (this.Control_Grid_Knob.Height + this.Control_Grid_Knob.Margin.Top + this.Control_Grid_Knob.Margin.Bottom)), this.ActualHeight / 2);

                // The top zone uses the same border + 2 rule, capped at half the height.
                if (p.Y <= nearEdge && 0 <= p.Y)
                {
                    // Adds the top-edge flag.
                    type |= AreaType.North;
                }
                // The bottom zone spans the borders plus the whole knob height and margins, so
                // grabbing the knob starts a bottom resize.
                if (farEdge <= p.Y && p.Y <= this.ActualHeight)
                {
                    // Adds the bottom-edge flag.
                    type |= AreaType.South;
                }
            }

            // None when no zone matched.
            return type;
        }

        /// <summary>
        /// サイズ変更の位置によって、カーソルタイプの変更を行なう
        /// </summary>
        private void SetCursor(AreaType type)
        {
            // The arrow cursor is the default outside any zone.
            Cursor setCursor = Cursors.Arrow;

            // None keeps the arrow.
            if (type != AreaType.None)
            {
                // Corners are tested before single edges, so North | West gives the diagonal
                // cursor rather than a vertical one.
                if (((type & (AreaType.North | AreaType.West)) == (AreaType.North | AreaType.West)) ||
                    ((type & (AreaType.South | AreaType.East)) == (AreaType.South | AreaType.East)))
                {
                    // Top-left and bottom-right corners share this cursor.
                    setCursor = Cursors.SizeNWSE;
                }
                else if (((type & (AreaType.North | AreaType.East)) == (AreaType.North | AreaType.East)) ||
                    ((type & (AreaType.South | AreaType.West)) == (AreaType.South | AreaType.West)))
                {
                    // Top-right and bottom-left corners share this cursor.
                    setCursor = Cursors.SizeNESW;
                }
                else if (((type & AreaType.North) != 0) ||
                    ((type & AreaType.South) != 0))
                {
                    // Any remaining vertical flag gives the up-down cursor.
                    setCursor = Cursors.SizeNS;
                }
                else if (((type & AreaType.West) != 0) ||
                    ((type & AreaType.East) != 0))
                {
                    // Any remaining horizontal flag gives the left-right cursor.
                    setCursor = Cursors.SizeWE;
                }
            }
            // Applied to the whole control, so the cursor also holds over the content while the
            // pointer is in a zone.
            this.Cursor = setCursor;
        }

        /// <summary>
        /// スクロールバーウィンドウ連動中のサイズ再調整の一時停止　（全ウィンドウとも共通対象のサイズ再調整のみ一時的に停止）
        /// 
        /// 使用法　（連動プロパティ外で描画サイズを変更するならもしウィンドウサイズに影響あれば停止、すべての変更のあとかならず初期化）
        /// PauseResizingEvent(ture);
        /// ウィンドウ画面描画　
        /// PauseResizingEvent(false);
        /// </summary>
        /// <param name="isPause">一時停止（true:停止、false:初期化）</param>
        public void PauseResizingEvents(bool isPause)
        {
            // Switches only when the current state equals isPause: true while attached detaches,
            // false while detached attaches. Repeating the same value does nothing, so this method
            // never attaches the handlers twice.
            if (this.isResizingEvents == isPause)
            {
                // Resuming restores the handlers and lets ScrollChanged act again.
                this.isResizingEvents = !isPause;
            }
        }

        #endregion サイズ変更用のメソッド

        #endregion public method

        /// <summary>
        /// ウィンドウをクリックした時に最前面に移動する
        /// </summary>
        private void Control_UserControl_FloatingWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any left click brings the window to the front by removing it from the host grid and
            // adding it back.
            this.ShowTop();
        }

        /// <summary>
        /// メインウィンドウを閉じます。
        /// </summary>
        private void Control_Button_Close_Click(object sender, RoutedEventArgs e)
        {
            // Goes through Close, so a Closing callback can still veto the click.
            this.Close();
        }

        /// <summary>
        /// ユーザーが左クリックでメインウィンドウをドラッグし始める時
        /// </summary>
        private void Control_Rectangle_Title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press during a resize is ignored, so dragging and resizing never overlap.
            if (this.windowState == WindowState.None)       //ウィンドウサイズ変更中は除外
            {
                // マウスのキャプチャ
                this.Control_Rectangle_Title.CaptureMouse();
                // Together with the capture taken above, this makes title mouse moves act until
                // the release.
                this.windowState = WindowState.Draging;

                // Grab point inside the title border, so the window keeps the same offset under
                // the pointer while it moves.
                this.clickPointForDrag = e.GetPosition(this.Control_Border_Title);
            }
        }

        /// <summary>
        /// ユーザーが左クリックでメインウィンドウをドラッグし終わる時
        /// </summary>
        private void Control_Rectangle_Title_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releases outside a drag are ignored.
            if (this.windowState == WindowState.Draging)
            {
                // Back to idle, so new drags and resizes are allowed.
                this.windowState = WindowState.None;
                // Releases the capture taken when the drag started.
                this.Control_Rectangle_Title.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// カーソルの移動先に従って、すべての子ウィンドウ配置位置を計算。
        /// </summary>
        private void Control_Rectangle_Title_MouseMove(object sender, MouseEventArgs e)
        {
            // ドラッグ状態であれば
            if (this.windowState == WindowState.Draging && (Application.Current != null) && (Application.Current.MainWindow != null) && (Application.Current.MainWindow.Content is Page))
            {
                //ドラッグ中にスクロールするので、ここには空白を発生させない為に、ドラッグ中にスクロール数値を反映する事
                Point relativePoint = new Point(double.NaN, double.NaN);
                // Pointer in page coordinates, the frame the host grid's margins are measured in.
                relativePoint = e.GetPosition((Page)Application.Current.MainWindow.Content);
                // Null when the page content is not a ScrollViewer, which makes the scroll offsets
                // 0 below.
                ScrollViewer scrollViewer = ((Page)Application.Current.MainWindow.Content).Content as ScrollViewer;

                // When the page content is a ScrollViewer, the scroll offsets are added because
                // the host grid scrolls with the page; with the grid itself they are 0. The margin
                // never goes below -border, so the panel cannot be dragged off the top or left.
                if (!double.IsNaN(relativePoint.X) && !double.IsNaN(relativePoint.Y))
                {
                    // Example: pointer (250, 120), grab (30, 8), no scroll and a border of 2 give
                    // margin (220, 112). Only the top and left are limited here; the page-size
                    // clamp of AdjustWindowPositionInsideBrowserWindow runs only on Open.
                    this.Margin = new Thickness(Math.Max(((relativePoint.X - this.clickPointForDrag.X) + (scrollViewer != null ? scrollViewer.HorizontalOffset : 0)), (0 - this.Control_Border_FloatingWindow.BorderThickness.Left)), Math.Max(((relativePoint.Y - this.clickPointForDrag.Y) + (scrollViewer != null ? scrollViewer.VerticalOffset : 0)), (0 - this.Control_Border_FloatingWindow.BorderThickness.Top)), (0 - this.Control_Border_FloatingWindow.BorderThickness.Right), (0 - this.Control_Border_FloatingWindow.BorderThickness.Bottom));
                }
            }
        }
    }
}
