/*
 * Hosts a shading-correction on/off pair of radio buttons and seven level buttons, and sends the
 * user's choices out through the ControlShadeCorrection delegate as a ControlCameraParameter. The
 * owner pushes the camera's state in through IsShadeCorrection, ShadeParameter and the two bounds.
 * Each of those setters marshals the screen update onto the UI thread through Dispatcher.Invoke,
 * so they can be called from other threads. The bounds also fill shadeParameterList, which decides
 * which level clicks are forwarded.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Selnevel.SXGATools.Common.NetWork.WVHttp;

namespace Selnevel.SXGATools.Common.Control {
	/// <summary>
	/// ShadeCorrectionControl.xaml の相互作用ロジック
	/// </summary>
	public partial class ShadeCorrectionControl : UserControl {

		public ShadeCorrectionControl() {
			// InitializeComponent must run before the bound setters below, because their
			// dispatched update touches the named controls. Setting both bounds to -1 shows the
			// Off state and disables the level group.
			InitializeComponent();

			Array.Clear(shadeParameterList, 0, shadeParameterList.Length);
			ShadeParameterMinimum = -1;
			ShadeParameterMaximum = -1;
		}

		public delegate void ControlShadeCorrectionDelegate(ControlCameraParameter controlCameraParam);
		public ControlShadeCorrectionDelegate ControlShadeCorrection;

		private bool isEnabled;
		/// <summary>
		/// Hides UserControl.IsEnabled so a caller on any thread can set it. The getter reads the
		/// base value, which is current once the synchronous Invoke returns.
		/// </summary>
		public new bool IsEnabled {
			get {
				return base.IsEnabled;
			}
			set {
				isEnabled = value;
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ControlProperty.SetControlPropertyDelegate(SetShadeCorrectionControlProperty),
					ControlProperty.PropertyType.Enabled, null);
			}
		}

		private bool isShadeCorrection;
		public bool IsShadeCorrection {
			get {
				return isShadeCorrection;
			}
			set {
				isShadeCorrection = value;
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ControlProperty.SetControlPropertyDelegate(SetShadeCorrectionControlProperty),
					ControlProperty.PropertyType.ShadeCorrection, null);
			}
		}

		private int shadeParameter = -1;
		/// <summary>
		/// Selects the level button for values 0 to 6. Any other value, including -1, leaves the
		/// buttons as they are.
		/// </summary>
		public int ShadeParameter {
			get {
				return shadeParameter;
			}
			set {
				shadeParameter = value;
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ControlProperty.SetControlPropertyDelegate(SetShadeCorrectionControlProperty),
					ControlProperty.PropertyType.ShadeCorrection, null);
			}
		}

		private int shadeParameterMinimum = -1;
		public int ShadeParameterMinimum {
			get {
				return shadeParameterMinimum;
			}
			set {
				shadeParameterMinimum = value;
				SetShadeParameterList();
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ControlProperty.SetControlPropertyDelegate(SetShadeCorrectionControlProperty),
					ControlProperty.PropertyType.ShadeCorrection, null);
			}
		}

		private int shadeParameterMaximum = -1;
		public int ShadeParameterMaximum {
			get {
				return shadeParameterMaximum;
			}
			set {
				shadeParameterMaximum = value;
				SetShadeParameterList();
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
					new ControlProperty.SetControlPropertyDelegate(SetShadeCorrectionControlProperty),
					ControlProperty.PropertyType.ShadeCorrection, null);
			}
		}

		/// <summary>
		/// Index i is true when level i lies within the device's reported minimum to maximum. Only
		/// true entries are forwarded by ControlShadeParameter.
		/// </summary>
		private bool[] shadeParameterList = new bool[7];

		/// <summary>
		/// Runs on the UI thread and redraws from the cached fields. Setting IsChecked here does
		/// not raise the Click handlers, so redrawing sends no command back to the camera.
		/// </summary>
		private void SetShadeCorrectionControlProperty(ControlProperty.PropertyType propType, object propValue) {
			switch (propType) {

				case ControlProperty.PropertyType.Enabled:
					base.IsEnabled = this.isEnabled;
					break;

				case ControlProperty.PropertyType.ShadeCorrection:
					// The On state needs both bounds to be known. Until then the control shows Off
					// even if the camera reports shading on.
					if (this.isShadeCorrection && shadeParameterMinimum != -1 && shadeParameterMaximum != -1) {
						Control_RadioButton_ShadeOn.IsChecked = true;
						Control_StackPanel_ShadeCorrectionButtonGroup.IsEnabled = true;
					} else {
						Control_RadioButton_ShadeOff.IsChecked = true;
						Control_StackPanel_ShadeCorrectionButtonGroup.IsEnabled = false;
					}
					if (shadeParameter < 7) {
						switch (shadeParameter) {
							case 0:
								Control_RadioButton_ShadeCorrectionButton1.IsChecked = true;
								break;
							case 1:
								Control_RadioButton_ShadeCorrectionButton2.IsChecked = true;
								break;
							case 2:
								Control_RadioButton_ShadeCorrectionButton3.IsChecked = true;
								break;
							case 3:
								Control_RadioButton_ShadeCorrectionButton4.IsChecked = true;
								break;
							case 4:
								Control_RadioButton_ShadeCorrectionButton5.IsChecked = true;
								break;
							case 5:
								Control_RadioButton_ShadeCorrectionButton6.IsChecked = true;
								break;
							case 6:
								Control_RadioButton_ShadeCorrectionButton7.IsChecked = true;
								break;
							default:
								break;
						}
					}
					break;
			}
		}

		private void SetShadeParameterList() {
			// Marks each index within the inclusive range, for example minimum 2 and maximum 4 set
			// indices 2, 3 and 4. If either bound is still -1, nothing is marked.
			if (shadeParameterMinimum > -1 && shadeParameterMaximum > -1) {
				for (int i = 0; i < shadeParameterList.Length; i++) {
					if (i >= shadeParameterMinimum && i <= shadeParameterMaximum) {
						shadeParameterList[i] = true;
					}
				}
			}
		}

		private void Control_RadioButton_ShadeOn_Click(object sender, RoutedEventArgs e) {
			Control_StackPanel_ShadeCorrectionButtonGroup.IsEnabled = true;
			ControlShade(true);
		}

		private void Control_RadioButton_ShadeOff_Click(object sender, RoutedEventArgs e) {
			Control_StackPanel_ShadeCorrectionButtonGroup.IsEnabled = false;
			ControlShade(false);
		}

		private void Control_RadioButton_ShadeCorrectionButton1_Click(object sender, RoutedEventArgs e) {
			ControlShadeParameter(0);
		}

		private void Control_RadioButton_ShadeCorrectionButton2_Click(object sender, RoutedEventArgs e) {
			ControlShadeParameter(1);
		}

		private void Control_RadioButton_ShadeCorrectionButton3_Click(object sender, RoutedEventArgs e) {
			ControlShadeParameter(2);
		}

		private void Control_RadioButton_ShadeCorrectionButton4_Click(object sender, RoutedEventArgs e) {
			ControlShadeParameter(3);
		}

		private void Control_RadioButton_ShadeCorrectionButton5_Click(object sender, RoutedEventArgs e) {
			ControlShadeParameter(4);
		}

		private void Control_RadioButton_ShadeCorrectionButton6_Click(object sender, RoutedEventArgs e) {
			ControlShadeParameter(5);
		}

		private void Control_RadioButton_ShadeCorrectionButton7_Click(object sender, RoutedEventArgs e) {
			ControlShadeParameter(6);
		}

		/// <summary>
		/// Sends a command only when the request differs from the last state the owner reported, so
		/// clicking the option that is already active sends nothing. isShadeCorrection is not
		/// changed here; it follows only the IsShadeCorrection setter.
		/// </summary>
		private void ControlShade(bool isShadeCorrectionOn) {
			if (this.ControlShadeCorrection != null 
		    	&& this.isShadeCorrection != isShadeCorrectionOn) {
				ControlCameraParameter controlCameraParam = new ControlCameraParameter();
				controlCameraParam.Shade = (isShadeCorrectionOn ? Common.NetWork.WVHttp.ControlCameraParameter.OnOff.ON : Common.NetWork.WVHttp.ControlCameraParameter.OnOff.OFF);
				this.ControlShadeCorrection(controlCameraParam);
			}
		}

		private void ControlShadeParameter(int shadeParameter) {
			// A click is dropped unless shading is on and the level is in range. For example, with
			// minimum 1 and maximum 3, the fifth button (index 4) sends nothing.
			if (this.ControlShadeCorrection != null 
				&& this.isShadeCorrection
				&& shadeParameterList.Length > shadeParameter
				&& shadeParameterList[shadeParameter]) {
				ControlCameraParameter controlCameraParam = new ControlCameraParameter { ShadeParam = shadeParameter };
				this.ControlShadeCorrection(controlCameraParam);
			}
		}

		/// <summary>
		/// Write-only and not dispatched, so it has to be set on the UI thread. It switches between
		/// a 112 and a 96 pixel height and shifts the level group's top margin to match.
		/// </summary>
		public bool IsLargeCtrl {
			set {
				if(value){
					this.Height = 112;
					
					this.Control_StackPanel_ShadeCorrectionButtonGroup.Margin = 
						new Thickness(12, 16, 0, 0);
				}else{
					this.Height = 96;
										
					this.Control_StackPanel_ShadeCorrectionButtonGroup.Margin = 
						new Thickness(12, 10, 0, 0);
				}
			}
		}
	}
}
