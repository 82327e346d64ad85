/*
 * Vertical zoom slider that mirrors the camera's zoom range and position and sends a zoom command
 * through ControlZoom after a click, an Up/Down key release or a pause in wheel turning. The
 * Minimum, Maximum, Value and IsEnabled setters marshal onto the dispatcher and meet in
 * SetZoomControlProperty, which keeps the range ordered and updates step sizes and enabled state.
 * When DigitalZoomBoundary lies strictly inside the range, SetDigitalZoom squeezes the span below
 * the boundary into a slider section one third as long as the span above it. Two reciprocal
 * factors then convert between slider positions and camera values. CameraInformationCompleted sets
 * the boundary before the range and value so the squeeze is in place when they arrive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// ZoomControl.xaml に相互作用ロジック
    /// </summary>
    public partial class ZoomControl : UserControl
    {
        /// <summary>
        /// Called by ControlCameraZoom only while the control right is held.
        /// </summary>
        public delegate void ControlZoomDelegate(ControlCameraParameter controlCameraParam);
        public ControlZoomDelegate ControlZoom;

        /// <summary>
        /// Camera value read from "c.1.zoom.d"; 0 or a value outside the open range leaves the
        /// squeezed section off.
        /// </summary>
        public int DigitalZoomBoundary { get; set; }

        /// <summary>
        /// Holds the camera's own minimum while the slider Minimum is moved to the start of the
        /// squeezed section; 0 when the section is off.
        /// </summary>
        private double realZoomMinimum = 0;
        /// <summary>
        /// Reciprocal scales. Example with min 0, max 160 and boundary 100: section = (160 - 100) /
        /// 3 = 20, slider minimum = 80, slider-to-camera = 100 / 20 = 5, camera-to-slider = 0.2.
        /// </summary>
        private double scrollBarValueToDigitalZoomValueUnit = 0;
        private double digitalZoomValueToScrollBarValueUnit = 0;

        /// <summary>
        /// Requested state; the effective base.IsEnabled also requires a non-empty range.
        /// </summary>
        private bool isEnabled;
        /// <summary>
        /// カメラ制御権の有無（s.control）
        /// </summary>
        private bool isControlRight;
        /// <summary>
        /// int.MinValue marks that no zoom value has been received yet.
        /// </summary>
        private int currentZoom = int.MinValue;
        /// <summary>
        /// Debounce timer for wheel input; its tick sends the command.
        /// </summary>
        private DispatcherTimer checkZoomTimer = new DispatcherTimer();

        /// <summary>
        /// The getter returns the effective enabled state, which can read false right after setting
        /// true if Minimum equals Maximum.
        /// </summary>
        public bool IsEnabled
        {
            get { return base.IsEnabled; }

            set
            {
                this.isEnabled = value;

                // Invoke blocks a calling thread until the dispatcher has applied the change.
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new ControlProperty.SetControlPropertyDelegate(SetZoomControlProperty), ControlProperty.PropertyType.Enabled, null);
            }
        }

        /// <summary>
        /// Icons swapped in SetDigitalZoom; they stay null if the resource lookup in the
        /// constructor failed.
        /// </summary>
        private DataTemplate digitalZoomOnIcon, digitalZoomOffIcon;

        /// <summary>
        /// While the squeezed section is on, this returns the section start rather than the
        /// camera's minimum.
        /// </summary>
        public int Minimum
        {
            get { return (int)this.Control_Slider_ZoomControl.Minimum; }

            set
            {

                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new ControlProperty.SetControlPropertyDelegate(SetZoomControlProperty), ControlProperty.PropertyType.PTZMinimum, (double)value);
            }
        }

        public int Maximum
        {
            get { return (int)this.Control_Slider_ZoomControl.Maximum; }

            set
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new ControlProperty.SetControlPropertyDelegate(SetZoomControlProperty), ControlProperty.PropertyType.PTZMaximum, (double)value);
            }
        }

        /// <summary>
        /// Returns the slider position, which differs from the camera value inside the squeezed
        /// section.
        /// </summary>
        public int Value
        {
            get { return (int)this.Control_Slider_ZoomControl.Value; }

            set
            {
                // Recorded before dispatch so SetDigitalZoom can place the value again when the
                // range changes later.
                this.currentZoom = value;

                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new ControlProperty.SetControlPropertyDelegate(SetZoomControlProperty), ControlProperty.PropertyType.PTZ, (double)value);
            }
        }

        public ZoomControl()
        {
            InitializeComponent();

            // FindResource throws when a key is missing; the catch leaves the templates null.
            try
            {
                // テンプレートを見つける.
                digitalZoomOnIcon = (DataTemplate)FindResource("Icon_DegitalZoomIn");
                digitalZoomOffIcon = (DataTemplate)FindResource("Icon_ZoomIn");
            }
            catch { }

            // Wheel events within 400 ms of each other are merged into one command.
            checkZoomTimer.Interval = TimeSpan.FromMilliseconds(400);
            checkZoomTimer.Tick += new EventHandler(ControlCameraZoom);
        }

        private void SetZoomControlProperty(ControlProperty.PropertyType propType, object propValue)
        {
            object syncObj = new object();

            lock (syncObj)
            {
                switch (propType)
                {
                    // A range with Minimum equal to Maximum always disables the control, whatever
                    // was requested.
                    case ControlProperty.PropertyType.Enabled: base.IsEnabled = this.isEnabled && !(this.Minimum == this.Maximum); break;

                    case ControlProperty.PropertyType.PTZMinimum:

                        if (propValue != null && propValue is double)
                        {
                            // Raising the maximum first keeps Minimum <= Maximum when the new
                            // minimum is above the old maximum.
                            if ((double)propValue > this.Control_Slider_ZoomControl.Maximum)
                            {
                                this.Control_Slider_ZoomControl.Maximum = (double)propValue;
                            }

                            this.Control_Slider_ZoomControl.Minimum = (double)propValue;

                            // Recomputes the squeezed section from the new minimum.
                            SetDigitalZoom();

                            // Both steps are a tenth of the slider span; a span of 20 gives 2 per
                            // Up/Down press.
                            double diff = Math.Abs(this.Control_Slider_ZoomControl.Maximum - this.Control_Slider_ZoomControl.Minimum);

                            this.Control_Slider_ZoomControl.LargeChange = diff / 10;
                            this.Control_Slider_ZoomControl.SmallChange = diff / 10;

                            base.IsEnabled = this.isEnabled && !(this.Minimum == this.Maximum);
                        }

                        break;

                    case ControlProperty.PropertyType.PTZMaximum:

                        if (propValue != null && propValue is double)
                        {
                            // Restores the real camera minimum before the range is recomputed.
                            if (Control_ContentControl_DigitalZoomBoundary.Visibility == Visibility.Visible)
                            {
                                // Without this restore, SetDigitalZoom would take the section
                                // start as the camera minimum and squeeze the range a second time.
                                this.Control_Slider_ZoomControl.Minimum = realZoomMinimum;
                            }

                            // Lowers the minimum when the new maximum falls below it, so the range
                            // stays ordered.
                            if ((double)propValue < this.Control_Slider_ZoomControl.Minimum)
                            {
                                this.Control_Slider_ZoomControl.Minimum = (double)propValue;
                            }

                            this.Control_Slider_ZoomControl.Maximum = (double)propValue;


                            SetDigitalZoom();

                            double diff = Math.Abs(this.Control_Slider_ZoomControl.Maximum - this.Control_Slider_ZoomControl.Minimum);

                            this.Control_Slider_ZoomControl.LargeChange = diff / 10;
                            this.Control_Slider_ZoomControl.SmallChange = diff / 10;

                            base.IsEnabled = this.isEnabled && !(this.Minimum == this.Maximum);
                        }

                        break;

                    case ControlProperty.PropertyType.PTZ:

                        if (propValue != null && propValue is double)
                        {
                            double zoomValue = (double)propValue;

                            if (Control_ContentControl_DigitalZoomBoundary.Visibility == Visibility.Visible)
                            {
                                if (this.DigitalZoomBoundary > zoomValue)
                                {
                                    // Camera value to slider position. With the example factors,
                                    // zoom 50 gives 80 + (50 - 0) * 0.2 = 90.
                                    Control_Slider_ZoomControl.Value = (this.Control_Slider_ZoomControl.Minimum + ((zoomValue - realZoomMinimum) * digitalZoomValueToScrollBarValueUnit));
                                }
                                else
                                {
                                    // 「デジタルズーム終了位置」より上記の場合、実際の値と「デジタルズーム終了位置」を同じにする.
                                    Control_Slider_ZoomControl.Value = zoomValue;
                                }
                            }
                            else
                            {
                                Control_Slider_ZoomControl.Value = zoomValue;
                            }
                        }

                        break;
                }
            }
        }

        private void SetDigitalZoom()
        {
            // Needs a non-empty range, a non-zero boundary above the slider minimum and below
            // the maximum. Otherwise the digital mapping is cleared.
            if (Control_Slider_ZoomControl.Minimum != Control_Slider_ZoomControl.Maximum && DigitalZoomBoundary != 0 && Control_Slider_ZoomControl.Minimum < DigitalZoomBoundary && Control_Slider_ZoomControl.Maximum > DigitalZoomBoundary)
            {
                // 現在のズームコントロールの単位や最大値から「デジタルズーム終了位置」を計算
                double digitalSectionLength = (Control_Slider_ZoomControl.Maximum - DigitalZoomBoundary) / 3;

                // 光学ズームの最小値を保存
                realZoomMinimum = Control_Slider_ZoomControl.Minimum;

                // 「デジタルズーム終了位置」を光学ズーム最小位置に設定する.
                Control_Slider_ZoomControl.Minimum = DigitalZoomBoundary - digitalSectionLength;

                // 1デジタルズームの実際の値.
                scrollBarValueToDigitalZoomValueUnit = (DigitalZoomBoundary - realZoomMinimum) / digitalSectionLength;
                // 1デジタルズームの画面の数値.
                digitalZoomValueToScrollBarValueUnit = digitalSectionLength / (DigitalZoomBoundary - realZoomMinimum);

                // Places the last received value inside the new section; values at or above the
                // boundary keep the same position.
                if (currentZoom != int.MinValue && this.DigitalZoomBoundary > this.currentZoom)
                {
                    Control_Slider_ZoomControl.Value = (Control_Slider_ZoomControl.Minimum + ((this.currentZoom - realZoomMinimum) * digitalZoomValueToScrollBarValueUnit));
                }

                Control_ContentControl_DigitalZoomBoundary.Visibility = Visibility.Visible;

                Control_ContentControl_ZoomIn.ContentTemplate = digitalZoomOnIcon;
            }
            else
            {
                // The factors are cleared only when a section was active.
                if (realZoomMinimum != 0)
                {
                    realZoomMinimum = 0;
                    scrollBarValueToDigitalZoomValueUnit = 0;
                    digitalZoomValueToScrollBarValueUnit = 0;
                }

                // This marker's visibility also serves as the flag that the other methods test to
                // see whether the squeezed section is active.
                Control_ContentControl_DigitalZoomBoundary.Visibility = Visibility.Hidden;

                Control_ContentControl_ZoomIn.ContentTemplate = digitalZoomOffIcon;
            }
        }

        // クリックされた場所のズームに変更.
        private void Control_Slider_ZoomControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Maps the click height linearly across the slider range. Example with Minimum 80,
            // Maximum 160, height 200 and Y = 50: 80 + 80 * 50 / 200 = 100.
            int zoom = (int)(this.Minimum + Math.Abs(this.Maximum - this.Minimum) * e.GetPosition(Control_Slider_ZoomControl).Y / Control_Slider_ZoomControl.ActualHeight);

            zoom = Math.Min(zoom, this.Maximum);
            zoom = Math.Max(zoom, this.Minimum);

            Control_Slider_ZoomControl.Value = zoom;

            // A click sends at once, without the debounce timer.
            ControlCameraZoom(null, null);
        }

        private void Control_Slider_ZoomControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tabキー以外はスライダー既定のキー処理を行わない.
            if (e.Key != Key.Tab)
            {
                //　↑キーを押された → ズーム値を変更します.
                if (e.Key == Key.Up)
                {
                    // Up subtracts and Down adds a step; every non-Tab key is marked handled, so
                    // the slider's own keyboard handling never runs.
                    Control_Slider_ZoomControl.Value -= Control_Slider_ZoomControl.SmallChange;
                }
                //　↓キーを押された → ズーム値を変更します.
                else if (e.Key == Key.Down)
                {
                    Control_Slider_ZoomControl.Value += Control_Slider_ZoomControl.SmallChange;
                }

                e.Handled = true;
            }
        }

        private void Control_Slider_ZoomControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // The command goes out on key release, so holding a key sends only once.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                // Sends whatever position the key presses reached.
                ControlCameraZoom(null, null);
            }
        }

        // マウスホール回したところ
        public void Control_Slider_Zoom_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Control_Slider_ZoomControl.IsEnabled)
            {
                // A notch of 120 moves 1% of the camera's full span. Example with max 160 and real
                // minimum 0: one notch away from the user (Delta +120) subtracts 1.6.
                double zoomValue = Control_Slider_ZoomControl.Value -
                    // (回転方向 / 120) * (ズーム範囲 / 100)
                    e.Delta / 120.0 * (Control_Slider_ZoomControl.Maximum - (Control_ContentControl_DigitalZoomBoundary.Visibility == Visibility.Visible ? realZoomMinimum : Control_Slider_ZoomControl.Minimum)) / 100;

                // Values past either end are clamped to the slider limits.
                if (Control_Slider_ZoomControl.Minimum > zoomValue)
                {
                    Control_Slider_ZoomControl.Value = Control_Slider_ZoomControl.Minimum;
                }
                else if (Control_Slider_ZoomControl.Maximum < zoomValue)
                {
                    Control_Slider_ZoomControl.Value = Control_Slider_ZoomControl.Maximum;
                }
                else
                {
                    // 現在の値がデジタルズーム開始値より大きい且、計算の値がデジタルズーム開始値より小さい場合はデジタルズーム開始値に設定する.
                    if (Control_ContentControl_DigitalZoomBoundary.Visibility == Visibility.Visible && Control_Slider_ZoomControl.Value > this.DigitalZoomBoundary && zoomValue < this.DigitalZoomBoundary)
                    {
                        // Moving down across the boundary stops at the boundary first, so the next
                        // notch enters the squeezed section from its edge.
                        Control_Slider_ZoomControl.Value = this.DigitalZoomBoundary;
                    }
                    else
                    {
                        Control_Slider_ZoomControl.Value = zoomValue;
                    }
                }

                // マウスホールイベントはマウス移動イベントと違い、短時間で連続的に発生することが無い（かつマウスホールを続けて回してもひとつづつ）ので、最後のイベントから0.4秒経過したら、
                // 発生したと判定し、Zoom変更値をカメラにコマンドを送る.
                checkZoomTimer.Stop();
                // Restarting on every event means the command goes out 400 ms after the last wheel
                // notch.
                checkZoomTimer.Start();
            }
        }

        /// <summary>
        /// カメラ情報で取得する項目（制御権、デジタルズーム境界、ズーム範囲、ズーム値の順）
        /// </summary>
        private readonly string[] cameraInfoParameters = { "s.control", "c.1.zoom.d", "c.1.zoom.limit.min", "c.1.zoom.limit.max", "c.1.zoom" };
        /// <summary>
        /// Paired by index with cameraInfoParameters; values[0] … values[4] below rely on this
        /// order.
        /// </summary>
        private readonly Type[] cameraInfoParametersType = { typeof(string), typeof(int), typeof(int), typeof(int), typeof(int) };

        /// <summary>
        /// カメラ情報取得完了：範囲と値を反映し、制御権があるときだけ操作可能にする
        /// </summary>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] notSupports;
            object[] values = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out notSupports);
            // The boundary is applied by the next Minimum or Maximum set, so it is taken first.
            if (values[1] != null) { DigitalZoomBoundary = (int)values[1]; }
            // Each setter dispatches synchronously, so the range is in place before Value is
            // applied.
            if (values[2] != null) { Minimum = (int)values[2]; }
            if (values[3] != null) { Maximum = (int)values[3]; }
            if (values[4] != null) { Value = (int)values[4]; }
            if (values[0] != null)
            {
                // Unlike the exact match in the video control, any string containing "enabled"
                // grants the right.
                isControlRight = ((string)values[0]).Contains("enabled");
                // Enabled state follows the control right only when the camera returned a value
                // for it.
                IsEnabled = isControlRight;
            }
        }

        /// <summary>
        /// カメラ制御完了：ズーム結果があればスライダーに反映する
        /// </summary>
        public void ControlCameraCompleted(ControlCameraParameter controlCameraParameter)
        {
            // int.MinValue in ResultZoom means the command returned no zoom position.
            if (controlCameraParameter != null && controlCameraParameter.ResultZoom != int.MinValue)
            {
                Value = controlCameraParameter.ResultZoom;
            }
        }

        private void ControlCameraZoom(object sender, EventArgs e)
        {
            // Stopping here makes a timer tick send only once per burst of wheel events.
            checkZoomTimer.Stop();

            if (ControlZoom != null && isControlRight)
            {
                ControlCameraParameter controlCameraParam = new ControlCameraParameter();

                if (this.Control_ContentControl_DigitalZoomBoundary.Visibility == Visibility.Visible)
                {
                    if (this.Control_Slider_ZoomControl.Value <= this.DigitalZoomBoundary)
                    {
                        // Slider position to camera value. With the example factors, position 90
                        // gives 0 + (90 - 80) * 5 = 50, and position 100 gives exactly 100.
                        controlCameraParam.Zoom = ((int)(realZoomMinimum + ((Control_Slider_ZoomControl.Value - Control_Slider_ZoomControl.Minimum) * scrollBarValueToDigitalZoomValueUnit))).ToString();
                    }
                    else
                    {
                        // 「デジタルズーム終了位置」よりズームの値が上記の場合、「デジタルズーム終了位置」をズームの値に設定する.
                        controlCameraParam.Zoom = ((int)this.Control_Slider_ZoomControl.Value).ToString();
                    }
                }
                else
                {
                    // With the section off, the slider position is the camera value.
                    controlCameraParam.Zoom = ((int)this.Control_Slider_ZoomControl.Value).ToString();
                }

                ControlZoom(controlCameraParam);
            }
        }
    }
}
