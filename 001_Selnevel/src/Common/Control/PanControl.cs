/*
 * A WPF user control that lets the user set a camera's pan angle with one horizontal slider.
 * Camera information results set the slider's range and position and decide whether the camera may
 * be controlled. Releasing the mouse or an arrow key sends the slider value through the ControlPan
 * delegate. ControlCameraCompleted moves the slider to the pan the camera reports back. Whether
 * the control is enabled depends on two dependency properties together with the isControlRight
 * flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;


namespace Selnevel.Common.Control
{
  /// <summary>
  /// Pan 控件
  /// </summary>
  public class PanControl : UserControl
  {
    #region 变量
    /// <summary>
    /// 是否可操作控件
    /// </summary>
    public static readonly DependencyProperty IsCheckedControlRightProperty = DependencyProperty.Register("IsCheckedControlRight", typeof(bool), typeof(PanControl), new PropertyMetadata(new PropertyChangedCallback(OnIsCheckedControlRightChanged)));

    /// <summary>
    /// Both dependency properties share this path, so changing either one recomputes IsEnabled
    /// through SetControlEnable.
    /// </summary>
    private static void OnIsCheckedControlRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      PanControl oControl = d as PanControl;
      if (oControl != null)
      {
        oControl.SetControlEnable();
      }
    }

    public bool IsCheckedControlRight
    {
      get { return (bool)GetValue(IsCheckedControlRightProperty); }
      set { SetValue(IsCheckedControlRightProperty, value); }
    }

    /// <summary>
    /// 是否可操作
    /// </summary>
    public static readonly DependencyProperty IsEnabledControlProperty = DependencyProperty.Register("IsEnabledControl", typeof(bool), typeof(PanControl), new PropertyMetadata(new PropertyChangedCallback(OnIsEnabledControlChanged)));

    private static void OnIsEnabledControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      PanControl oControl = d as PanControl;
      if (oControl != null)
      {
        oControl.SetControlEnable();
      }
    }

    public bool IsEnabledControl
    {
      get { return (bool)GetValue(IsEnabledControlProperty); }
      set { SetValue(IsEnabledControlProperty, value); }
    }

    /// <summary>
    /// Created in the constructor and used as the whole Content; Value and every camera update read
    /// or write this slider.
    /// </summary>
    public Slider Control_Slider_PanControl;

    /// <summary>
    /// 控制事件
    /// </summary>
    public ControlPanDelegate ControlPan;

    /// <summary>
    /// 是否有摄像机控制权
    /// </summary>
    protected bool isControlRight;

    /// <summary>
    /// 获取值
    /// </summary>
    public double Value
    {
      get { return Control_Slider_PanControl.Value; }
    }

    /// <summary>
    /// 摄像机信息需要获取的信息参数
    /// </summary>
    protected string[] cameraInfoParameters = new string[]
    {
      "s.control",
      "c.1.pan.limit.min",
      "c.1.pan.limit.max",
      "c.1.pan" 

    };

    /// <summary>
    /// 摄像机信息需要获取的信息参数类型
    /// </summary>
    protected Type[] cameraInfoParametersType = new Type[]
    {
      typeof(string), 
      typeof(int),
      typeof(int),
      typeof(int),
    };

    /// <summary>
    /// Each value is an index into both cameraInfoParameters and cameraInfoParametersType, so all
    /// three must stay in the same order.
    /// </summary>
    protected enum CameraInfoParameter : int
    {
      /// <summary>
      /// 是否可控制对应摄像机
      /// </summary>
      ControlRight = 0,

      /// <summary>
      /// min
      /// </summary>
      PanMovableLimitMin = 1,

      /// <summary>
      /// max
      /// </summary>
      PanMovableLimitMax = 2,

      /// <summary>
      /// Pan
      /// </summary>
      Pan = 3
    }
    #endregion

    #region 代理
    /// <summary>
    /// 控制摄像机(Pan控件)
    /// </summary>
    public delegate void ControlPanDelegate(ControlCameraParameter controlCameraParam);
    #endregion

    /// <summary>
    /// 构造函数
    /// </summary>
    public PanControl()
    {
      Name = "Control_CommonControl_PanControl";

      IsEnabled = false;
      Resources = new ResourceDictionary();
      // The dictionary must be loaded before the slider is built, because
      // FindResource("PT_Slider") throws if the style cannot be found.
      Resources.Source = new Uri("pack://application:,,,/CommonUI;component/CommonUI.xaml");

      Control_Slider_PanControl = new Slider()
      {
        Name = "Control_Slider_PanControl",
        Style = (Style)FindResource("PT_Slider"),
        Margin = new Thickness(0, 8, 0, 0),
        Orientation = System.Windows.Controls.Orientation.Horizontal,
        Focusable = true,
        IsTabStop = false
      };

      // Preview handlers run before the slider's own key handling, so keys can be filtered and the
      // command is sent only on release.
      Control_Slider_PanControl.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Control_Slider_PanControl_PreviewMouseLeftButtonUp);
      Control_Slider_PanControl.PreviewKeyDown += new KeyEventHandler(Control_Slider_PanControl_PreviewKeyDown);
      Control_Slider_PanControl.PreviewKeyUp += new KeyEventHandler(Control_Slider_PanControl_PreviewKeyUp);

      Content = Control_Slider_PanControl;

      // Both defaults are false, so these setters fire the callbacks; with IsCheckedControlRight
      // true, IsEnabled becomes isControlRight, which is still false, so the control stays
      // disabled until camera info reports control right.
      IsCheckedControlRight = true;
      IsEnabledControl = true;
    }

    #region 摄像机信息
    /// <summary>
    /// 获取摄像机信息完成事件
    /// </summary>
    public void CameraInformationCompleted(CameraInformation cameraInfo)
    {
      CameraInformation.CameraOperator[] notSupports;
      // Results come back in the order of cameraInfoParameters, and a null entry is skipped so the
      // slider keeps its current setting.
      object[] values = cameraInfo.GetLastCameraInformationArray(cameraInfoParameters, cameraInfoParametersType, out notSupports);
      for (int i = 0; i < values.Length; i++)
      {
        if (values[i] != null)
        {
          switch ((CameraInfoParameter)i)
          {
            case CameraInfoParameter.ControlRight:
              // Invoke is synchronous, so the lambda reads the loop variable i before the loop
              // moves on.
              Dispatcher.Invoke((Action)(() =>
              {
                // Control right is granted only when the returned text contains "enabled".
                isControlRight = ((string)values[i]).Contains("enabled");
                SetControlEnable();
              }));
              break;
            case CameraInfoParameter.PanMovableLimitMin:
              Dispatcher.Invoke((Action)(() =>
              {
                // Maximum is raised first so that Minimum never goes above it; with the default
                // range 0 to 10 and a min of 20000, Maximum becomes 20000, then Minimum becomes
                // 20000.
                if ((int)values[i] > Control_Slider_PanControl.Maximum)
                {
                  Control_Slider_PanControl.Maximum = (int)values[i];
                }
                Control_Slider_PanControl.Minimum = (int)values[i];
                // LargeChange is a tenth of the range, e.g. -17000 to 17000 gives 3400, while
                // SmallChange, the step for each arrow key, stays fixed at 1000.
                var d = Math.Abs(Control_Slider_PanControl.Maximum - Control_Slider_PanControl.Minimum);
                Control_Slider_PanControl.LargeChange = d / 10.0;
                Control_Slider_PanControl.SmallChange = 1000.0;
              }));
              break;
            case CameraInfoParameter.PanMovableLimitMax:
              Dispatcher.Invoke((Action)(() =>
              {
                // This mirrors the minimum case, lowering Minimum first so that Maximum never ends
                // up below it.
                if ((int)values[i] < Control_Slider_PanControl.Minimum)
                {
                  Control_Slider_PanControl.Minimum = (int)values[i];
                }
                Control_Slider_PanControl.Maximum = (int)values[i];
                var d = Math.Abs(Control_Slider_PanControl.Maximum - Control_Slider_PanControl.Minimum);
                Control_Slider_PanControl.LargeChange = d / 10.0;
                Control_Slider_PanControl.SmallChange = 1000.0;
              }));
              break;
            case CameraInfoParameter.Pan:
              Dispatcher.Invoke((Action)(() =>
              {
                // Setting Value in code fires none of the handlers above, so a camera-reported
                // position is not sent back to the camera.
                Control_Slider_PanControl.Value = (int)values[i];
              }));
              break;
          }
        }
      }
    }
    #endregion

    #region 控制摄像机
    /// <summary>
    /// 控制摄像机完成
    /// </summary>
    public void ControlCameraCompleted(ControlCameraParameter controlCameraParameter)
    {
      if (controlCameraParameter != null)
      {
        // int.MinValue marks a result that carries no pan, and the slider is left unchanged.
        if (controlCameraParameter.ResultPan != int.MinValue)
        {
          Dispatcher.Invoke((Action)(() =>
          {
            Control_Slider_PanControl.Value = RoundPTValue.RoundPan(controlCameraParameter.ResultPan);
          }));
        }
      }
    }
    #endregion

    #region 事件相关操作
    /// <summary>
    /// 根据当前情况设置界面是否可用
    /// </summary>
    protected void SetControlEnable()
    {
      // While IsCheckedControlRight is true, the camera's control right decides; otherwise
      // IsEnabledControl decides alone.
      IsEnabled = IsCheckedControlRight ? isControlRight : IsEnabledControl;
    }

    /// <summary>
    /// Pan 鼠标点击事件
    /// </summary>
    protected void Control_Slider_PanControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // The value is rounded before sending, so the slider shows the same whole number that the
      // command carries.
      Control_Slider_PanControl.Value = (int)Math.Round(Control_Slider_PanControl.Value);
      ControlCameraPan();
    }

    /// <summary>
    /// 键盘按下事件
    /// </summary>
    protected void Control_Slider_PanControl_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Every key except Left, Right and Tab is swallowed, so the keyboard can only step the
      // slider by SmallChange or move focus.
      if (e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Tab)
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// 键盘弹起事件
    /// </summary>
    protected void Control_Slider_PanControl_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      // The command is sent on key up, so holding an arrow key sends only the final position.
      if (e.Key == Key.Left || e.Key == Key.Right)
      {
        ControlCameraPan();
      }
    }

    /// <summary>
    /// 摄像机操作
    /// </summary>
    protected void ControlCameraPan()
    {
      // Nothing is sent unless a handler is attached and control right was granted; the pan goes
      // out as the truncated integer in text form.
      if (ControlPan != null && isControlRight)
      {
        var controlCameraParam = new ControlCameraParameter()
        {
          Pan = ((int)Control_Slider_PanControl.Value).ToString(),
        };
        ControlPan(controlCameraParam);
      }
    }
    #endregion
  }
}
