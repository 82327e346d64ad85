using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
namespace Selnevel.Common.Control
{
    /// <summary>
    /// Vertical slider control for the camera tilt.
    /// </summary>
    public class TiltControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Gets or set if the relative controls are right for the tilt control.
        /// </summary>
        public bool IsCheckedControlRight
        {
            get { return (bool)GetValue(IsCheckedControlRightProperty); }
            set 
            {
                SetValue(IsCheckedControlRightProperty, value);
            }
        }
        /// <summary>
        /// Updates the enabled state when the property changes.
        /// </summary>
        /// <param name="d">The tilt control.</param>
        /// <param name="e">The Changed event.</param>
        private static void OnIsCheckedControlRightChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            TiltControl control = d as TiltControl;

            if (control != null)
            {
                control.SetControlEnable();
            }
        }
        /// <summary>
        /// The DependencyProperty for the IsCheckedControlRight property. Flags the IsCheckedControlRight property for tilt-control and its dependants.
        /// </summary>
        public static readonly DependencyProperty IsCheckedControlRightProperty = DependencyProperty.Register("IsCheckedControlRight", typeof(bool), typeof(TiltControl), new PropertyMetadata(new PropertyChangedCallback(OnIsCheckedControlRightChanged)));
        /// <summary>
        /// Gets or set if the controls are enabled.
        /// </summary>
        public bool IsEnabledControl
        {
            get { return (bool)GetValue(IsEnabledControlProperty); }
            set
            {
                SetValue(IsEnabledControlProperty, value);
            }
        }
        /// <summary>
        /// Updates the enabled state when the property changes.
        /// </summary>
        /// <param name="d">The tilt control.</param>
        /// <param name="e">The Changed event.</param>
        private static void OnIsEnabledControlChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            TiltControl control = d as TiltControl;

            if (control != null)
            {
                control.SetControlEnable();
            }
        }
        /// <summary>
        /// The DependencyProperty for the IsEnabledControl property. Flags the IsEnabledControl property for tilt-control and its dependants.
        /// </summary>
        public static readonly DependencyProperty IsEnabledControlProperty = DependencyProperty.Register("IsEnabledControl", typeof(bool), typeof(TiltControl), new PropertyMetadata(new PropertyChangedCallback(OnIsEnabledControlChanged)));
        public Slider Control_Slider_TiltControl;
        /// <summary>
        /// Delegate to invoke changes to the tilt-value of the camera.
        /// </summary>
        /// <param name="controlCameraParam">Parameters to control the camera.</param>
        public delegate void ControlTiltDelegate(ControlCameraParameter controlCameraParam);
        public ControlTiltDelegate ControlTilt;
        /// <summary>
        /// Value of the tilt position of the tilt control.
        /// </summary>
        public double Value
        {
            get { return Control_Slider_TiltControl.Value; }
        }

        /// <summary>
        /// int.MinValue means no value has been received yet.
        /// </summary>
        protected int tilt = int.MinValue;
        protected int pan = int.MinValue;
        protected bool isControlRight = false;

        protected string[] cameraInfoParameters = new string[] { "s.control", "c.1.tilt.limit.min", "c.1.tilt.limit.max", "c.1.tilt", "c.1.pan" };
        // types of camera information parameters
        protected Type[] cameraInfoParametersType = new Type[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(int) };
        /// <summary>
        /// Sets the parameters of the camera enumeration.
        /// </summary>
        protected enum CameraInfoParameter
        {
            ControlRight = 0, TiltMovableLimitMin = 1, TiltMovableLimitMax = 2, Tilt = 3, Pan = 4
        };
        /// <summary>
        /// Creates a new instance of <see cref="TiltControl"/>.
        /// </summary>
        public TiltControl()
        {
            Name = "Control_CommonControl_TiltControl";
            // Starts disabled. The property setters below run SetControlEnable, which keeps the
            // control disabled until the camera reports control right while IsCheckedControlRight
            // stays true.
            this.IsEnabled = false;
            // The dictionary must be loaded before the slider's style is looked up, because
            // FindResource throws when the key is not found.
            Resources = new System.Windows.ResourceDictionary();
			Resources.Source = new Uri("pack://application:,,,/CommonUI;component/CommonUI.xaml");
            Control_Slider_TiltControl = new Slider
            {
                Name = "Control_Slider_TiltControl",
                Style = (Style)FindResource("PT_Slider"),
                Margin = new Thickness(8, 0, 0, 0),
                Orientation = System.Windows.Controls.Orientation.Vertical,
                Focusable = true,
                IsTabStop = false
            };
            Control_Slider_TiltControl.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Control_Slider_TiltControl_PreviewMouseLeftButtonUp);
            Control_Slider_TiltControl.PreviewKeyDown += new KeyEventHandler(Control_Slider_TiltControl_PreviewKeyDown);
            Control_Slider_TiltControl.PreviewKeyUp += new KeyEventHandler(Control_Slider_TiltControl_PreviewKeyUp);

            Content = Control_Slider_TiltControl;
            IsCheckedControlRight = true;
            IsEnabledControl = true;
        }
        /// <summary>
        /// Applies information received from the camera to the TiltControl.
        /// </summary>
        /// <param name="cameraInfo">The camera information to apply.</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] containsCameraOperators;
            object[] values = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out containsCameraOperators);
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null)
                {
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.ControlRight:
                            // Invoke is synchronous, so this lambda reads values[i] for the
                            // current i. Queuing it asynchronously would let the shared loop
                            // variable move on first. The same holds for the other cases.
                            this.Dispatcher.Invoke((Action)(() => 
                            {
                                isControlRight = ((string)values[i]).Contains("enabled");
                                SetControlEnable();

                                if (ControlTilt != null && isControlRight && tilt != int.MinValue && pan != int.MinValue)
                                {
                                    ControlCameraParameter controlCameraParam = null;
                                    // Index 0 is handled before index 3, so this uses the tilt
                                    // from an earlier update; an unset tilt or pan is never
                                    // folded or sent. A tilt past +/-9000 is folded back
                                    // and pan is shifted by 18000 toward the other sign. For
                                    // example, tilt 10000 becomes 8000, tilt -10000 becomes -8000,
                                    // pan 3000 becomes -15000 and pan -3000 becomes 15000.
                                    if (tilt > 9000)
                                    {
                                        controlCameraParam = new ControlCameraParameter
                                        {
                                            Tilt = (Control_Slider_TiltControl.Value = tilt = 18000 - tilt).ToString()
                                        };
                                    }
                                    else if (tilt < -9000)
                                    {
                                        controlCameraParam = new ControlCameraParameter
                                        {
                                            Tilt = (Control_Slider_TiltControl.Value = tilt = -18000 - tilt).ToString()
                                        };
                                    }
                                    // A request is sent only when a fold happened; otherwise
                                    // nothing goes to the camera here.
                                    if (controlCameraParam != null)
                                    {
                                        controlCameraParam.Pan = (pan + 18000 * (pan < 0 ? 1 : -1)).ToString();
                                        ControlTilt(controlCameraParam);
                                    }
                                }
                            }));
                            break;
                        case CameraInfoParameter.TiltMovableLimitMin:
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                // The limit is clamped to -9000..9000. If the limit exceeds the
                                // current Maximum, Maximum is lowered first so the range never
                                // inverts; for example, min 2000 with Maximum 0 gives Minimum =
                                // Maximum = 2000. The test uses the unclamped value.
                                int minValue = Math.Max(Math.Min((int)values[i], 9000), -9000);
                                if ((int)values[i] > Control_Slider_TiltControl.Maximum)
                                {
                                    Control_Slider_TiltControl.Maximum = minValue;
                                }
                                Control_Slider_TiltControl.Minimum = minValue;

                                // LargeChange is an eighth of the range; for example, -9000..9000
                                // gives 18000 / 8 = 2250. The arrow keys use the fixed SmallChange
                                // of 850.
                                double averageValue = Math.Abs(Control_Slider_TiltControl.Maximum - Control_Slider_TiltControl.Minimum);
                                Control_Slider_TiltControl.LargeChange = averageValue / 8;
                                Control_Slider_TiltControl.SmallChange = 850;
                            }));
                            break;
                        case CameraInfoParameter.TiltMovableLimitMax:
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                int maxValue = Math.Max(Math.Min((int)values[i], 9000), -9000);
                                // This mirrors the minimum case: a maximum below the current
                                // Minimum raises Minimum first.
                                if ((int)values[i] < Control_Slider_TiltControl.Minimum)
                                {
                                    Control_Slider_TiltControl.Minimum = maxValue;
                                }
                                Control_Slider_TiltControl.Maximum = maxValue;

                                double averageValue = Math.Abs(Control_Slider_TiltControl.Maximum - Control_Slider_TiltControl.Minimum);
                                Control_Slider_TiltControl.LargeChange = averageValue / 8;
                                Control_Slider_TiltControl.SmallChange = 850;
                            }));
                            break;
                        case CameraInfoParameter.Tilt:
                            this.Dispatcher.Invoke((Action)(() => { Control_Slider_TiltControl.Value = (tilt = (int)values[i]); }));
                            break;
                        default:
                            // This handles pan, index 4. It is stored for the fold above with no
                            // UI change, so it needs no dispatch.
                            pan = (int)values[i];
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Updates the slider from the tilt result of a camera control request.
        /// </summary>
        /// <param name="controlCameraParameter">The result of the request.</param>
        public void ControlCameraCompleted(ControlCameraParameter controlCameraParameter)
        {
            if (controlCameraParameter != null && controlCameraParameter.ResultTilt != int.MinValue)
            {
                // int.MinValue marks a result without a tilt. The second argument is true when the
                // upper limit is farther from zero than the lower one.
                Control_Slider_TiltControl.Value = (tilt = RoundPTValue.RoundTilt(controlCameraParameter.ResultTilt, (Math.Abs(Control_Slider_TiltControl.Minimum) < Math.Abs(Control_Slider_TiltControl.Maximum))));
            }
        }
        /// <summary>
        /// Sets the enabled state of the TiltControl.
        /// </summary>
        protected void SetControlEnable()
        {
            this.IsEnabled = IsCheckedControlRight ? isControlRight : IsEnabledControl;
        }

        /// <summary>
        /// Event Handler which fires with mouse click on the control.
        /// </summary>
        protected void Control_Slider_TiltControl_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Rounds to the nearest whole number before sending, because ControlCameraTilt casts
            // with (int), which truncates. For example, 1234.6 is sent as 1235 rather than 1234.
            Control_Slider_TiltControl.Value = (double)(int)Math.Round(Control_Slider_TiltControl.Value);
            ControlCameraTilt();
        }
        /// <summary>
        /// Key event handler which handles the PreviewKeyDown event.
        /// </summary>
        protected void Control_Slider_TiltControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key but Tab is marked handled, so the slider's own key handling never runs.
            // Only Up and Down move it, by SmallChange, and Tab still moves focus.
            if (e.Key != Key.Tab)
            {
                if (e.Key == Key.Up)
                {
                    Control_Slider_TiltControl.Value += Control_Slider_TiltControl.SmallChange;
                }
                else if (e.Key == Key.Down)
                {
                    Control_Slider_TiltControl.Value -= Control_Slider_TiltControl.SmallChange;
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Key event handler which handles the PreviewKeyUp event.
        /// </summary>
        protected void Control_Slider_TiltControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // The tilt is sent once on release, not on each repeated key-down.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                ControlCameraTilt();
            }
        }

        /// <summary>
        /// Sends the current slider tilt value to the camera.
        /// </summary>
        protected void ControlCameraTilt()
        {
            // Sending needs the camera-reported right even when IsCheckedControlRight is false and
            // the control is enabled through IsEnabledControl.
            if (ControlTilt != null && isControlRight)
            {
                ControlTilt(new ControlCameraParameter()
                {
                    Tilt = ((int)(tilt = (int)Control_Slider_TiltControl.Value)).ToString()
                });
            }
        }
    }
}
