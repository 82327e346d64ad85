/*
 * Drives a camera's pan position from a slider. The IsEnabled, Minimum, Maximum and Value setters
 * can run on any thread: each hands a property kind and a value to SetPanControlProperty through
 * Dispatcher.Invoke, so the slider is changed on the UI thread. Going the other way, releasing the
 * mouse or the Left/Right key builds a ControlCameraParameter from the slider position and passes
 * it to the ControlPan delegate. Changing the slider through the Value setter does not call
 * ControlPan.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Selnevel.SXGATools.Common.Tools;
using Selnevel.SXGATools.Common.NetWork.WVHttp;

namespace Selnevel.SXGATools.Common.Control
{
    /// <summary>
    /// PanControl.xaml 的交互逻辑
    /// </summary>
    public partial class PanControl : UserControl
    {
        /// <summary>
        /// Called with the new pan position once the user finishes a mouse or keyboard change; a
        /// null ControlPan means no one is told.
        /// </summary>
        public delegate void ControlPanDelegate(ControlCameraParameter controlCameraParam);

        public ControlPanDelegate ControlPan;

        /// <summary>
        /// 获取/设置是否可用
        /// </summary>
        public new bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                isEnabled = value;
                // isEnabled is stored before the call because the Enabled case reads the field and
                // is passed null as its value; Dispatcher.Invoke is synchronous, so the slider is
                // updated before the setter returns.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ControlProperty.SetControlPropertyDelegate(SetPanControlProperty), ControlProperty.PropertyType.Enabled, null);
            }
        }

        private bool isEnabled;

        private int currentPan = int.MinValue;

        public int Minimum
        {
            get
            {
                return (int)this.Control_Slider_PanControl.Minimum;
            }
            set
            {
                // The int is cast to double before boxing because SetPanControlProperty unboxes
                // with (double)propValue, and unboxing a boxed int as double would throw
                // InvalidCastException.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ControlProperty.SetControlPropertyDelegate(SetPanControlProperty), ControlProperty.PropertyType.PTZMinimum, (double)value);
            }
        }

        public int Maximum
        {
            get
            {
                return (int)this.Control_Slider_PanControl.Maximum;
            }
            set
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ControlProperty.SetControlPropertyDelegate(SetPanControlProperty), ControlProperty.PropertyType.PTZMaximum, (double)value);
            }
        }

        public int Value
        {
            get
            {
                return (int)this.Control_Slider_PanControl.Value;
            }
            set
            {
                currentPan = value;

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ControlProperty.SetControlPropertyDelegate(SetPanControlProperty), ControlProperty.PropertyType.PTZ, (double)value);
            }
        }


        public PanControl()
        {
            InitializeComponent();
        }

        #region 当前控件赋值处理

        private void SetPanControlProperty(ControlProperty.PropertyType propType, object propValue)
        {
            switch (propType)
            {
                case ControlProperty.PropertyType.Enabled:
                    //设置控件的可用属性
                    base.IsEnabled = isEnabled;
                    break;
                case ControlProperty.PropertyType.PTZMinimum:
                    {
                        // Raising Maximum first keeps Minimum <= Maximum; with a 0..100 range and
                        // a new minimum of 150, both ends become 150.
                        if ((double)propValue > Control_Slider_PanControl.Maximum)
                        {
                            Control_Slider_PanControl.Maximum = (double)propValue;
                        }
                        Control_Slider_PanControl.Minimum = (double)propValue;

                        double pan_max_min = Math.Abs(Control_Slider_PanControl.Maximum - Control_Slider_PanControl.Minimum);
                        // LargeChange is a tenth of the span, so -17000..17000 gives 3400, while
                        // SmallChange stays at a fixed 1000 units per arrow key.
                        Control_Slider_PanControl.LargeChange = pan_max_min / 10;
                        Control_Slider_PanControl.SmallChange = 1000;
                    }
                    break;
                case ControlProperty.PropertyType.PTZMaximum:
                    {
                        // Mirrors the minimum case: Minimum is lowered first when the new maximum
                        // is below it.
                        if ((double)propValue < Control_Slider_PanControl.Minimum)
                        {
                            Control_Slider_PanControl.Minimum = (double)propValue;
                        }
                        Control_Slider_PanControl.Maximum = (double)propValue;

                        double pan_max_min = Math.Abs(Control_Slider_PanControl.Maximum - Control_Slider_PanControl.Minimum);
                        Control_Slider_PanControl.LargeChange = pan_max_min / 10;
                        Control_Slider_PanControl.SmallChange = 1000;
                    }
                    break;
                case ControlProperty.PropertyType.PTZ:
                    Control_Slider_PanControl.Value = (double)propValue;
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region 控件事件处理

        private void Control_Slider_PanControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Maps the click's X position over the slider's width onto the range; with
            // -17000..17000, a width of 340 and a click at 85, the value is -17000 + 34000*85/340
            // = -8500. The int cast truncates.
            int value = (int)(Minimum + Math.Abs(Maximum - Minimum) * e.GetPosition(Control_Slider_PanControl).X / Control_Slider_PanControl.ActualWidth);
            // Clamping is needed because the pointer can be released left of the slider or beyond
            // its width, which gives a ratio below 0 or above 1.
            value = Math.Min(value, Maximum);
            value = Math.Max(value, Minimum);
            // The slider jumps straight to the clicked point rather than keeping the default step,
            // and the command is sent from that value.
            Control_Slider_PanControl.Value = (double)value;
            ControlCameraPan();
        }

        private void Control_Slider_PanControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key except Left, Right and Tab is swallowed, so the value moves only by
            // SmallChange steps and focus can still leave with Tab.
            if (e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Tab)
                e.Handled = true;
        }

        private void Control_Slider_PanControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // The command is sent once on release, while the slider moves on each key-down,
            // including auto-repeats.
            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                ControlCameraPan();
            }
        }

        private void ControlCameraPan()
        {
            if (ControlPan != null)
            {
                // The pan is sent as the slider value truncated to an integer string.
                ControlCameraParameter controlCameraParam = new ControlCameraParameter
                {
                    Pan = ((int)Control_Slider_PanControl.Value).ToString()
                };

                ControlPan(controlCameraParam);
            }
        }

        #endregion
    }
}
