/*
 * A WPF backlight-compensation toggle button whose enabled state and look follow three inputs: an
 * enable flag, the exposure mode and the brightness value. Each property setter stores its value
 * and then runs one shared refresh on the UI thread through the Dispatcher. The refresh enables
 * the control only when the flag is set and exposure is Auto, and picks the on or off style from
 * brightness. Clicking flips the style and hands a camera-parameter object to the subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ControlProperty = Selnevel.SXGATools.Common.Control.ControlProperty;

namespace Selnevel.SXGATools.Common.Control
{
    /// <summary>
    /// BacklightRevisionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class BacklightRevisionControl : UserControl
    {
        public enum ExposureMode : int
        {
            None = 0,
            Auto = 1,
            FlickerFree = 2,
            TV = 3,
            Manual = 4
        }

        public delegate void ControlBacklightRevisionDelegate(
            Selnevel.SXGATools.Common.NetWork.WVHttp.ControlCameraParameter controlCameraParam);

        /// <summary>
        /// Click handling does nothing unless a subscriber is assigned here.
        /// </summary>
        public ControlBacklightRevisionDelegate ControlBacklightRevision;

        private bool isEnabled = false;

        /// <summary>
        /// Hides UserControl.IsEnabled: the setter records a request, while the getter returns the
        /// effective base state, which stays false unless exposure is Auto.
        /// </summary>
        public new bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                this.isEnabled = value;
                // Dispatcher.Invoke is synchronous, so the refresh has finished when the setter
                // returns, and setters may be called from non-UI threads.
                this.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new ControlProperty.SetControlPropertyDelegate(this.SetBacklightRevisionControlProperty),
                    ControlProperty.PropertyType.Enabled, null);
            }
        }

        private ExposureMode exposure = ExposureMode.None;

        public ExposureMode Exposure
        {
            get
            {
                return this.exposure;
            }
            set
            {
                this.exposure = value;
                // Passing Enabled still reaches the shared refresh branch, since Enabled and
                // Brightness are handled the same way.
                this.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new ControlProperty.SetControlPropertyDelegate(this.SetBacklightRevisionControlProperty),
                    ControlProperty.PropertyType.Enabled, null);
            }
        }

        private int brightness = 0;

        public int Brightness
        {
            get
            {
                return this.brightness;
            }
            set
            {
                this.brightness = value;
                this.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new ControlProperty.SetControlPropertyDelegate(this.SetBacklightRevisionControlProperty),
                    ControlProperty.PropertyType.Brightness, null);
            }
        }

        private Style backLightOnButton;
        private Style backLightOffButton;

        public BacklightRevisionControl()
        {
            this.InitializeComponent();

            try
            {
                // FindResource throws if a key is missing; the empty catch then leaves one or both
                // styles null.
                this.backLightOnButton = (Style)this.FindResource("Button_BackLightOn");
                this.backLightOffButton = (Style)this.FindResource("Button_BackLightOff");
            }
            catch (Exception)
            {
            }

            // Runs the refresh once, so the control starts disabled.
            IsEnabled = false;
        }

        private void SetBacklightRevisionControlProperty(ControlProperty.PropertyType propType, object propValue)
        {
            switch (propType)
            {
                case ControlProperty.PropertyType.Enabled:
                case ControlProperty.PropertyType.Brightness:
                    // Example: flag true, exposure Manual gives disabled; flag true, Auto,
                    // brightness 3 gives enabled with the on style.
                    if (this.isEnabled && exposure == ExposureMode.Auto)
                    {
                        // Zero or negative brightness counts as off.
                        if (brightness > 0)
                        {
                            Control_Button_BacklightRevisionControl.Style = backLightOnButton;
                        }
                        else
                        {
                            Control_Button_BacklightRevisionControl.Style = backLightOffButton;
                        }
                        base.IsEnabled = true;
                    }
                    else
                    {
                        base.IsEnabled = false;
                    }
                    break;
                // CtrlRight is accepted and ignored.
                case ControlProperty.PropertyType.CtrlRight:
                    break;
            }
        }

        private void Control_Button_BacklightRevisionControl_Click(object sender, RoutedEventArgs e)
        {
            if (ControlBacklightRevision != null)
            {
                Selnevel.SXGATools.Common.NetWork.WVHttp.ControlCameraParameter controlCameraParam =
                    new Selnevel.SXGATools.Common.NetWork.WVHttp.ControlCameraParameter();
                // Style is compared by reference to the cached resource, so whatever style the
                // refresh or the last click set decides the direction of the toggle.
                if (Control_Button_BacklightRevisionControl.Style == backLightOffButton)
                {
                    // Turning on sends AEBrightness 4; turning off sends 0.
                    controlCameraParam.AEBrightness = 4;
                    Control_Button_BacklightRevisionControl.Style = backLightOnButton;
                }
                else
                {
                    controlCameraParam.AEBrightness = 0;
                    Control_Button_BacklightRevisionControl.Style = backLightOffButton;
                }

                // The style is switched before the callback, so the button shows the new state
                // even if the subscriber fails.
                ControlBacklightRevision(controlCameraParam);
            }
        }
    }
}
