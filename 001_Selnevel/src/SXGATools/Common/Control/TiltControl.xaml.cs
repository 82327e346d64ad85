/*
 * Lets the user drive a camera's tilt with a vertical slider and reports the chosen position
 * through the ControlTilt delegate as a ControlCameraParameter. The range and the current value
 * arrive through setters that use Dispatcher.Invoke, so any thread can set them. A command is sent
 * when the user releases the mouse button over the slider or releases Up or Down. Intermediate
 * slider movement sends nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Selnevel.SXGATools.Common.NetWork.WVHttp;

namespace Selnevel.SXGATools.Common.Control {
	/// <summary>
	/// TiltControl.xaml の相互作用ロジック
	/// </summary>
	public partial class TiltControl : UserControl {

		public TiltControl() {
			InitializeComponent();
		}

		public delegate void ControlTiltDelegate(ControlCameraParameter controlCameraParam);
		public ControlTiltDelegate ControlTilt;

		private bool isEnabled;
		public new bool IsEnabled {
			get {
				return base.IsEnabled;
			}
			set {
				isEnabled = value;
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ControlProperty.SetControlPropertyDelegate(SetTiltControlProperty),
					ControlProperty.PropertyType.Enabled, null);
			}
		}

		public int Minimum {
			get {
				return (int)this.Control_Slider_TiltControl.Minimum;
			}
			set {
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ControlProperty.SetControlPropertyDelegate(SetTiltControlProperty),
					ControlProperty.PropertyType.PTZMinimum, (double)value);
			}
		}

		

		public int Maximum {
			get {
				return (int)this.Control_Slider_TiltControl.Maximum;
			}
			set {
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ControlProperty.SetControlPropertyDelegate(SetTiltControlProperty),
					ControlProperty.PropertyType.PTZMaximum, (double)value);
			}
		}

		private int currentTilt = Int32.MinValue;
		public int Value {
			get {
				return (int)this.Control_Slider_TiltControl.Value;
			}
			set {
				currentTilt = value;
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ControlProperty.SetControlPropertyDelegate(SetTiltControlProperty),
					ControlProperty.PropertyType.PTZ, (double)value);
			}
		}

		private void SetTiltControlProperty(ControlProperty.PropertyType propType, object propValue) {
			switch (propType) {

				case ControlProperty.PropertyType.Enabled:
					base.IsEnabled = this.isEnabled;
					break;

				// If the new minimum is above the current maximum, the maximum is raised first so
				// the range stays ordered. A page step is one eighth of the range, for example
				// −9000 to 9000 gives 2250. The arrow step is a fixed 850.
				case ControlProperty.PropertyType.PTZMinimum:
					if ((double)propValue > Control_Slider_TiltControl.Maximum) {
						Control_Slider_TiltControl.Maximum = (double)propValue;
					}
					Control_Slider_TiltControl.Minimum = (double)propValue;
					double largeChange = Math.Abs(
						Control_Slider_TiltControl.Maximum - Control_Slider_TiltControl.Minimum);
					Control_Slider_TiltControl.LargeChange = largeChange / 8.0;
					Control_Slider_TiltControl.SmallChange = 850;
					break;

				case ControlProperty.PropertyType.PTZMaximum:
					// This is the mirror of the minimum case: a maximum below the current minimum
					// pulls the minimum down before the steps are recomputed.
					if ((double)propValue < Control_Slider_TiltControl.Minimum) {
						Control_Slider_TiltControl.Minimum = (double)propValue;
					}
					Control_Slider_TiltControl.Maximum = (double)propValue;
					double largeChange2 = Math.Abs(
						Control_Slider_TiltControl.Maximum - Control_Slider_TiltControl.Minimum);
					Control_Slider_TiltControl.LargeChange = largeChange2 / 8.0;
					Control_Slider_TiltControl.SmallChange = 850;
					break;

				case ControlProperty.PropertyType.PTZ:
					Control_Slider_TiltControl.Value = (double)propValue;
					break;
			}
		}

		/// <summary>
		/// Maps the release point to a value, with the top edge as Maximum and the bottom as
		/// Minimum. For example, a range of −9000 to 9000, a height of 180 and Y = 45 give 9000 −
		/// 18000 × 45 / 180 = 4500. The clamps cover a release above or below the slider.
		/// </summary>
		private void Control_Slider_TiltControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			int value = (int)(this.Maximum - Math.Abs(this.Maximum - this.Minimum) * e.GetPosition(this.Control_Slider_TiltControl).Y / this.Control_Slider_TiltControl.ActualHeight);
			value = Math.Min(value, this.Maximum);
			value = Math.Max(value, this.Minimum);
			this.Control_Slider_TiltControl.Value = value;
			ControlCameraTilt();
		}

		private void Control_Slider_TiltControl_PreviewKeyDown(object sender, KeyEventArgs e) {
			// Every key but Tab is swallowed, so the slider's own key handling never runs while
			// Tab can still move focus. Up and Down move by SmallChange.
			if (e.Key != Key.Tab) {
				if (e.Key == Key.Up) {
					this.Control_Slider_TiltControl.Value += this.Control_Slider_TiltControl.SmallChange;
				} else if (e.Key == Key.Down) {
					this.Control_Slider_TiltControl.Value -= this.Control_Slider_TiltControl.SmallChange;
				}
				e.Handled = true;
			}
		}

		private void Control_Slider_TiltControl_PreviewKeyUp(object sender, KeyEventArgs e) {
			// The command goes out on key release, so a held key repeats KeyDown steps but sends
			// once.
			if (e.Key == Key.Up || e.Key == Key.Down) {
				ControlCameraTilt();
			}
		}

		private void ControlCameraTilt() {
			if (this.ControlTilt != null) {
				// The slider value is truncated to an int and sent as text. Nothing is sent when
				// no handler is attached.
				ControlCameraParameter controlCameraParam = new ControlCameraParameter { Tilt = ((int)Control_Slider_TiltControl.Value).ToString() };
				this.ControlTilt(controlCameraParam);
			}
		}
	}
}
