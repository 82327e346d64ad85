/*
 * Shows and changes a camera's shade correction setting through a panel of mode radio buttons
 * (auto, on, off) and a row of parameter radio buttons. CameraInformationCompleted reads five
 * camera values by position into fields. If any of the first four arrived, it redraws the panel on
 * the UI thread through SetControlStatus. The click handlers build a ControlCameraParameter and
 * pass it to the ControlCamera delegate, but only when the choice differs from the stored field.
 * The same fields therefore drive both the display and the suppression of repeated requests.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// ShadeCorrectionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ShadeCorrectionControl : AdminControlBase
    {
        /// <summary>
        /// Called with false and the changed parameters. While it is null, the click handlers send
        /// nothing, and the mode handler also leaves currentShadeCorrectionMode unchanged.
        /// </summary>
        public AdminControl.ControlCameraDelegate ControlCamera;
        private bool isControlRight = false;
        private bool isExposureModeManual = false;
        /// <summary>
        /// Starts as none, which keeps Control_StackPanel_Root disabled until the camera reports a
        /// shade mode.
        /// </summary>
        private ControlCameraParameter.ShadeCorrectionMode currentShadeCorrectionMode = ControlCameraParameter.ShadeCorrectionMode.none;
        /// <summary>
        /// int.MinValue marks "not yet received". No button Uid matches it, so no parameter button
        /// is checked.
        /// </summary>
        private int currentShadeParam = int.MinValue;
        private ControlCameraParameter.DefogMode currentDefogMode = ControlCameraParameter.DefogMode.off;

        /// <summary>
        /// Order must match CameraInfoParameter and cameraInfoParametersType, because
        /// CameraInformationCompleted casts index i of the returned array to the enum.
        /// </summary>
        string[] cameraInfoParameters = new string[]{ "s.control", "c.1.shade", "c.1.shade.param", "c.1.exp", "c.1.defog" };
        //type of camera information parameters
        Type[] cameraInfoParametersType = new Type[]{ typeof(string), typeof(string), typeof(int), typeof(string), typeof(string)};
        private enum CameraInfoParameter { ControlRight = 0, Shade = 1, ShadeParam = 2, Exp = 3, Defog = 4};

        public ShadeCorrectionControl()
        {
            InitializeComponent();
           
            Control_ToggleButton_Title.Content = ((string)(this.FindResource("CMN_Content_ShadeCorrectionControlToggleButton_DetailSettingSSC")));

            // Only the first parameter button gets this width. For example, a width of 300 with
            // margins of 10 and 10 gives 280 / 7 = 40.
            Control_RadioButton_ShadeCorrectionButton1.Width = (int)((this.Width - Control_StackPanel_ShadeCorrectionParameterButtons.Margin.Left - Control_StackPanel_ShadeCorrectionParameterButtons.Margin.Right) / 7);
            SetControlStatus();
        }


        /// <summary>
        /// Set control information received from camera
        /// </summary>
        /// <param name="cameraInfo">value of control information</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] containsCameraOperators;
            // Entries the camera has not supplied come back null and are skipped below.
            object[] values = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out containsCameraOperators);

            bool isSetView = false;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null)
                {
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.ControlRight: isControlRight = ((string)values[i]).Contains("enabled"); isSetView = true; break;
                        case CameraInfoParameter.Shade:
                            // A value that fails to parse becomes off, not none, so the panel can
                            // still be enabled with Off selected.
                            try { currentShadeCorrectionMode = (ControlCameraParameter.ShadeCorrectionMode)Enum.Parse(typeof(ControlCameraParameter.ShadeCorrectionMode), ((string)values[i]), true); }
                            catch { currentShadeCorrectionMode = ControlCameraParameter.ShadeCorrectionMode.off; }
                            isSetView = true;
                            break;
                        // The unboxing cast relies on index 2 being requested as typeof(int).
                        case CameraInfoParameter.ShadeParam: currentShadeParam = (int)values[i]; isSetView = true; break;
                        case CameraInfoParameter.Exp:
                            try { isExposureModeManual = (ControlCameraParameter.ExposureMode)Enum.Parse(typeof(ControlCameraParameter.ExposureMode), ((string)values[i]), true) == ControlCameraParameter.ExposureMode.manual; }
                            catch { isExposureModeManual = false; }
                            isSetView = true;
                            break;
                        // Handles the defog value at index 4. It leaves isSetView unchanged
                        // because defog is not displayed; it is only kept so the mode handler can
                        // switch it off.
                        default:
                            try
                            {
                                currentDefogMode = (ControlCameraParameter.DefogMode)Enum.Parse(typeof(ControlCameraParameter.DefogMode), ((string)values[i]), true);
                            }
                            catch { currentDefogMode = ControlCameraParameter.DefogMode.off; }
                            break;
                    }
                }
            }
            if (isSetView)
            {
                // Invoke runs SetControlStatus on the UI thread and waits for it to finish.
                Dispatcher.Invoke((Action)(() =>
                {
                    SetControlStatus();
                }));
            }
        }

        /// <summary>
        /// Enable/Disable control
        /// </summary>
        protected override void SetControlStatus()
        {
            // The assignment sets IsEnabled and also serves as the test. When
            // IsCheckedControlRight is true, the camera's control right decides; otherwise
            // IsEnabledControl does. A mode of none always disables the panel.
            if (Control_StackPanel_Root.IsEnabled = ((IsCheckedControlRight ? isControlRight : IsEnabledControl) && currentShadeCorrectionMode != ControlCameraParameter.ShadeCorrectionMode.none))
            {
                // Auto shade is not offered while exposure is manual.
                Control_RadioButton_ShadeAuto.IsEnabled = !isExposureModeManual;
                //update current shade mode
                switch (currentShadeCorrectionMode)
                {
                    case ControlCameraParameter.ShadeCorrectionMode.auto:
                        Control_RadioButton_ShadeAuto.IsChecked = true;
                        Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = false;
                        break;
                    case ControlCameraParameter.ShadeCorrectionMode.on:
                        Control_RadioButton_ShadeOn.IsChecked = true;
                        Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = true;
                        break;
                    default:
                        Control_RadioButton_ShadeOff.IsChecked = true;
                        Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = false;
                        break;
                }
                //update current shade parameter
                foreach (UIElement element in Control_StackPanel_ShadeCorrectionParameterButtons.Children)
                {
                    // Matches the parameter value against each button's Uid. If nothing matches,
                    // the previously checked button stays checked.
                    if (element is RadioButton && element.Uid == currentShadeParam.ToString())
                    {
                        ((RadioButton)element).IsChecked = true;
                        break;
                    }
                }
            }
        }

        #region event handler

        /// <summary>
        /// Control for shade correction mode
        /// </summary>
        private void Control_RadioButton_ShadeMode_Click(object sender, RoutedEventArgs e)
        {
            ControlCameraParameter controlCameraParam = new ControlCameraParameter();
            if(Control_RadioButton_ShadeAuto.IsChecked == true)
            {
                Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = false;
                controlCameraParam.Shade = ControlCameraParameter.ShadeCorrectionMode.auto;
            }
            else if(Control_RadioButton_ShadeOn.IsChecked == true)
            {
                Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = true;
                controlCameraParam.Shade = ControlCameraParameter.ShadeCorrectionMode.on;
            }
            else
            {                
                Control_StackPanel_ShadeCorrectionParameterButtons.IsEnabled = false;
                controlCameraParam.Shade = ControlCameraParameter.ShadeCorrectionMode.off;
            }

            // Re-clicking the current mode sends nothing.
            if (ControlCamera != null && currentShadeCorrectionMode != controlCameraParam.Shade)
            {
                currentShadeCorrectionMode = controlCameraParam.Shade;
                // Switching shade to auto or on also turns defog off within the same request, so
                // the two are never requested on together.
                if (currentShadeCorrectionMode != ControlCameraParameter.ShadeCorrectionMode.off && currentDefogMode != ControlCameraParameter.DefogMode.off)
                {

                    // Updates the stored defog mode as well, so the next mode change does not send
                    // defog again.
                    controlCameraParam.Defog = currentDefogMode = ControlCameraParameter.DefogMode.off;
                }
                ControlCamera(false, controlCameraParam);
            }
        }

        /// <summary>
        /// Control for shade correction parameter
        /// </summary>
        private void Control_RadioButton_ShadeCorrectionButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton && ControlCamera != null)
            {
                ControlCameraParameter controlCameraParam = new ControlCameraParameter();
                // Each parameter button's Uid must hold an integer, otherwise int.Parse throws
                // here.
                controlCameraParam.ShadeParam = int.Parse(((RadioButton)sender).Uid);
                // Clicking the already selected parameter sends no request.
                if (currentShadeParam != controlCameraParam.ShadeParam)
                {
                    currentShadeParam = controlCameraParam.ShadeParam;
                    ControlCamera(false, controlCameraParam);
                }
            }
        }
        #endregion
    }
}
