/*
 * Hosts the camera operation panel (control right, pan, tilt, zoom, exposure/brightness, shading
 * and focus) and connects its child controls to the outside world through public delegates that
 * the host assigns. User actions on a child control flow through ControlCamera or ControlRight to
 * the CtrlCamera, ClaimControlRight or YieldControlRight delegates, which act only when the host
 * has assigned them. Camera state flows the other way: the host calls CameraInformationCompleted,
 * which asks GetLastCameraInformationArray for one value per entry of cameraInfoParameters and
 * pushes each value into the matching child control. The child controls' enabled state depends on
 * both the current control right and the isControlsPossibleToUse flags built up from those
 * updates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Selnevel.SXGATools.Common.NetWork.ConnectionData;
using Selnevel.SXGATools.Common.NetWork.WVHttp;
using Selnevel.SXGATools.Common.Tools;

namespace Selnevel.SXGATools.Common.Control
{
  public partial class CameraControl : UserControl
  {
    /// <summary>
    /// The numeric order of these members is the index into cameraInfoParameters,
    /// cameraInfoParametersType and the arrays returned by GetLastCameraInformationArray, so adding
    /// or reordering a member requires the same change in both arrays below.
    /// </summary>
    private enum CameraInfoParameter
    {
      ControlRight,
      CameraNumber,

      Exp,
      Brightness,
      BrightnessMax,

      Shade,
      ShadeParam,
      ShadeParamMin,
      ShadeParamMax,

      Focus,
      FocusList,

      Zoom,
      ZoomDigitalBoundary,
      ZoomLimitMin,
      ZoomLimitMax,

      Pan,
      PanLimitMin,
      PanLimitMax,

      Tilt,
      TiltLimitMin,
      TiltLimitMax
    }

    /// <summary>
    /// Parameter names requested from GetLastCameraInformationArray, one per CameraInfoParameter
    /// member in the same order.
    /// </summary>
    private string[] cameraInfoParameters = new string[] {
      /*ControlRight             */ "s.control",
      /*CameraNumber             */ "c",

      /*Exp                      */ "c.1.exp",
      /*Brightness               */ "c.1.ae.brightness",
      /*BrightnessMax            */ "c.1.ae.brightness.max",

      /*Shade                    */ "c.1.shade",
      /*ShadeParam               */ "c.1.shade.param",
      /*ShadeParamMin            */ "c.1.shade.param.min",
      /*ShadeParamMax            */ "c.1.shade.param.max",

      /*Focus                    */ "c.1.focus",
      /*FocusList                */ "c.1.focus.list",

      /*Zoom                     */ "c.1.zoom",
      /*ZoomDigitalBoundary      */ "c.1.zoom.d",
      /*ZoomLimitMin             */ "c.1.zoom.limit.min",
      /*ZoomLimitMax             */ "c.1.zoom.limit.max",

      /*Pan                      */ "c.1.pan",
      /*PanLimitMin              */ "c.1.pan.limit.min",
      /*PanLimitMax              */ "c.1.pan.limit.max",

      /*Tilt                     */ "c.1.tilt",
      /*TiltLimitMin             */ "c.1.tilt.limit.min",
      /*TiltLimitMax             */ "c.1.tilt.limit.max"
    };

    /// <summary>
    /// Expected value type for each entry of cameraInfoParameters, same order; the switch in
    /// CameraInformationCompleted checks values with these types before casting.
    /// </summary>
    private Type[] cameraInfoParametersType = new Type[] {
      /*ControlRight             */ typeof(string),
      /*CameraNumber             */ typeof(int),

      /*Exp                      */ typeof(string),
      /*Brightness               */ typeof(int),
      /*BrightnessMax            */ typeof(int),

      /*Shade                    */ typeof(string),
      /*ShadeParam               */ typeof(int),
      /*ShadeParamMin            */ typeof(int),
      /*ShadeParamMax            */ typeof(int),

      /*Focus                    */ typeof(string),
      /*FocusList                */ typeof(string),

      /*Zoom                     */ typeof(int),
      /*ZoomDigitalBoundary      */ typeof(int),
      /*ZoomLimitMin             */ typeof(int),
      /*ZoomLimitMax             */ typeof(int),

      /*Pan                      */ typeof(int),
      /*PanLimitMin              */ typeof(int),
      /*PanLimitMax              */ typeof(int),

      /*Tilt                     */ typeof(int),
      /*TiltLimitMin             */ typeof(int),
      /*TiltLimitMax             */ typeof(int)
    };

    /// <summary>
    /// Set from the CameraNumber information; when false, ControlCamera sets ChangeCameraNumber to
    /// 1 on each outgoing command.
    /// </summary>
    private bool isCameraNumber1 = true;

    #region カメラ機能使用可能フラグ
    /// <summary>
    /// コントロールの使用可能フラグ
    /// </summary>
    private enum ControlType
    {
      /// <summary>パンコントロール</summary>
      Pan = 0,
      /// <summary>チルトコントロール</summary>
      Tilt,
      /// <summary>ズームコントロール</summary>
      Zoom,
      /// <summary>バックライト補正コントロール</summary>
      BacklightRevision,
      /// <summary>シェーディング補正コントロール</summary>
      ShadeCorrection,
      /// <summary>フォーカスコントロール</summary>
      Focus
    }
    /// <summary>
    /// One flag per ControlType member, indexed by its int value. A flag becomes true only when a
    /// later camera update reports the related limit or list entry with operator Unknown, and
    /// nothing in this class sets it back to false.
    /// </summary>
    private bool[] isControlsPossibleToUse
        = new bool[Enum.GetValues(typeof(ControlType)).GetLength(0)];
    #endregion

    /// <summary>
    /// メッセージボックスクラス
    /// </summary>
    public MessageBoxEx MsgBoxEx { get; set; }

    /// <summary>
    /// セッション情報を変更するデリゲート
    /// </summary>
    /// <param name="sessionParam">セッション情報</param>
    /// <returns>正しく処理が実行されたか</returns>
    public delegate bool ChangeSessionDelegate(ControlSessionParameter sessionParam);
    /// <summary>
    /// The bool results of ChangeSession and of the other host delegates below are ignored wherever
    /// this class calls them.
    /// </summary>
    public ChangeSessionDelegate ChangeSession = null;

    /// <summary>
    /// カメラ制御権を獲得するデリゲート
    /// </summary>
    /// <returns>正しく処理が実行されたか</returns>
    public delegate bool ClaimCameraControlRightDelegate();
    public ClaimCameraControlRightDelegate ClaimControlRight = null;

    /// <summary>
    /// カメラ制御権を開放するデリゲート
    /// </summary>
    /// <returns>正しく処理が実行されたか</returns>
    public delegate bool YieldCameraControlRightDelegate();
    public YieldCameraControlRightDelegate YieldControlRight = null;

    /// <summary>
    /// カメラを制御するデリゲート
    /// </summary>
    /// <param name="isSync">制御完了時に返り値を取得するか</param>
    /// <param name="controlCameraParam">制御情報</param>
    /// <returns>正しく処理が実行されたか</returns>
    public delegate bool ControlCameraDelegate(bool isSync, ControlCameraParameter controlCameraParam);
    /// <summary>
    /// Receives every camera command built by the child controls, but only after ControlCamera has
    /// checked the control right.
    /// </summary>
    public ControlCameraDelegate CtrlCamera = null;

    /// <summary>
    /// 画面ロックのデリゲート
    /// </summary>
    /// <param name="isLock">ロックするか</param>
    public delegate void ScreenLockDelegate(bool isLock);
    public ScreenLockDelegate ScreenLock = null;

    /// <summary>
    /// 画面リサイズのデリゲート
    /// </summary>
    /// <param name="width">横幅（px）</param>
    /// <param name="height">縦幅（px）</param>
    public delegate void ScreenResizeDelegate(int width, int height);
    public ScreenResizeDelegate ScreenResize = null;

    /// <summary>
    /// カメラ情報を取得完了した時のデリゲート
    /// </summary>
    public CameraInformation.InfoCompletedDelegate GetCameraInformationCompleted = null;

    /// <summary>
    /// カメラ情報を反映するためのデリゲート
    /// </summary>
    /// <param name="cameraInfo">カメラ情報クラス</param>
    /// <param name="parameter">情報取得するパラメータ</param>
    /// <param name="type">情報取得するパラメータの型</param>
    /// <returns>取得したパラメータ情報</returns>
    public delegate object[] GetLastCameraInformationArrayDelegate(CameraInformation cameraInfo, string[] parameter, Type[] type, out CameraInformation.CameraOperator[] camOperators);
    /// <summary>
    /// Called with the two parallel arrays above; the code indexes both the returned array and
    /// camOperators by CameraInfoParameter position.
    /// </summary>
    public GetLastCameraInformationArrayDelegate GetLastCameraInformationArray = null;
    
    public CameraControl()
    {
      InitializeComponent();

      MsgBoxEx = null;

      // The flags start false anyway; clearing them again makes every control unavailable until
      // camera information reports otherwise.
      Array.Clear(isControlsPossibleToUse, 0, Enum.GetValues(typeof(ControlType)).GetLength(0));

      #region カメラ操作コントロールデリゲート設定
      // All six operation controls share the single-argument ControlCamera overload, so every
      // command passes through the same control-right check.
      Control_CommonControl_ControlRightCtrl.ControlRight = ControlRight;
      Control_CommonControl_ZoomCtrl.ControlZoom = ControlCamera;
      Control_CommonControl_PanCtrl.ControlPan = ControlCamera;
      Control_CommonControl_TiltCtrl.ControlTilt = ControlCamera;
      Control_CommonControl_BacklightRevisionCtrl.ControlBacklightRevision = ControlCamera;
      Control_CommonControl_ShadeCorrectionCtrl.ControlShadeCorrection = ControlCamera;
      Control_CommonControl_FocusCtrl.ControlFocus = ControlCamera;

      // Subscribes this control's own handler, so invoking GetCameraInformationCompleted also
      // refreshes this panel, along with any handlers the host adds.
      GetCameraInformationCompleted += CameraInformationCompleted;
      #endregion
      
      // Starts with no control right and every operation control disabled.
      SetEnableCameraControl(false);
    }

    /// <summary>
    /// True claims the control right and false yields it. The call does nothing when the matching
    /// delegate is unassigned, and the visible state only changes once later camera information
    /// calls SetEnableCameraControl.
    /// </summary>
    private void ControlRight(bool isClaim)
    {
      if (isClaim)
      {
        if (ClaimControlRight != null)
        {
          ClaimControlRight();
        }
      }
      else
      {
        if (YieldControlRight != null)
        {
          YieldControlRight();
        }
      }
    }

    /// <summary>
    /// Commands from child controls are sent asynchronously (isSync false).
    /// </summary>
    private void ControlCamera(ControlCameraParameter controlCameraParam)
    {
      ControlCamera(false, controlCameraParam);
    }

    private void ControlCamera(bool isSync, ControlCameraParameter controlCameraParam)
    {
      // A command is dropped silently unless the control-right button reports the right,
      // CtrlCamera is assigned and the parameter is non-null.
      if (Control_CommonControl_ControlRightCtrl.IsControlRight)
      {
        if (CtrlCamera != null)
        {
          if (controlCameraParam != null)
          {
            // This mutates the caller's parameter object before it is sent.
            if (!isCameraNumber1)
            {
              controlCameraParam.ChangeCameraNumber = 1;
            }

            CtrlCamera(isSync, controlCameraParam);
          }
        }
      }
    }

    /// <summary>
    /// カメラを制御した時の返り値を取得し、カメラ情報を反映させます
    /// </summary>
    /// <param name="controlCameraParam">制御命令に用いたカメラ制御クラス</param>
    public void ControlCameraCompleted(ControlCameraParameter controlCameraParam)
    {
      if (controlCameraParam != null)
      {
        #region Zoom
        // int.MinValue marks an axis with no result, so only axes actually reported move their
        // sliders.
        if (controlCameraParam.ResultZoom != int.MinValue)
        {
          Control_CommonControl_ZoomCtrl.Value = controlCameraParam.ResultZoom;
        }
        #endregion

        #region Pan
        if (controlCameraParam.ResultPan != int.MinValue)
        {
          Control_CommonControl_PanCtrl.Value = controlCameraParam.ResultPan;
        }
        #endregion


        #region Tilt
        if (controlCameraParam.ResultTilt != int.MinValue)
        {
          Control_CommonControl_TiltCtrl.Value = controlCameraParam.ResultTilt;
        }
        #endregion
      }
    }

    /// <summary>
    /// カメラ情報を取得した時の返り値を取得し、カメラ情報を反映させます
    /// </summary>
    /// <param name="cameraInfo">取得したカメラ情報</param>
    public void CameraInformationCompleted(CameraInformation cameraInfo)
    {
      // Does nothing until the host assigns GetLastCameraInformationArray.
      if (GetLastCameraInformationArray != null)
      {
        CameraInformation.CameraOperator[] camOperators;
        object[] lastInformation = GetLastCameraInformationArray(cameraInfo, cameraInfoParameters, cameraInfoParametersType, out camOperators);

        // Every index is treated as a CameraInfoParameter, so the returned array is expected to be
        // no longer than the enum; any extra index falls to the default branch.
        for(int index = 0 ; index < lastInformation.Length ; index ++)
        {
          // A null entry leaves the corresponding control untouched.
          if (lastInformation[index] == null)
          {
            continue;
          }

          switch ((CameraInfoParameter)index)
          {
            // ControlRight is index 0, so it runs before the limit entries in the same pass; the
            // availability flags it reads are the ones set by earlier calls.
            case CameraInfoParameter.ControlRight:
              bool viewCtrl = false;
              if (lastInformation[index] is string)
              {
                // Any string containing "enabled" turns the controls on; a non-string value turns
                // them off.
                viewCtrl = ((string)lastInformation[index]).Contains("enabled");
              }
              SetEnableCameraControl(viewCtrl);
              break;

            case CameraInfoParameter.CameraNumber:
              bool camNumber = false;
              // Only an int equal to 1 counts as camera 1; any other value, or a non-int, sets the
              // flag false.
              if (lastInformation[index] is int && ((int)lastInformation[index] == 1))
              {
                camNumber = true;
              }
              isCameraNumber1 = camNumber;
              break;

            case CameraInfoParameter.Exp:
              // Unrecognised or non-string exposure values map to ExposureMode.None rather than
              // keeping the previous mode.
              BacklightRevisionControl.ExposureMode exp = BacklightRevisionControl.ExposureMode.None;
              if (lastInformation[index] is string)
              {
                switch ((string)lastInformation[index])
                {
                  case "auto":
                    exp = BacklightRevisionControl.ExposureMode.Auto;
                    break;

                  case "flickerfree":
                    exp = BacklightRevisionControl.ExposureMode.FlickerFree;
                    break;

                  case "tv":
                    exp = BacklightRevisionControl.ExposureMode.TV;
                    break;

                  case "manual":
                    exp = BacklightRevisionControl.ExposureMode.Manual;
                    break;

                  default:
                    break;
                }
              }
              Control_CommonControl_BacklightRevisionCtrl.Exposure = exp;
              break;

            case CameraInfoParameter.Brightness:
              if (lastInformation[index] is int)
              {
                Control_CommonControl_BacklightRevisionCtrl.Brightness = (int)lastInformation[index];
              }
              break;

            case CameraInfoParameter.BrightnessMax:
              // Operator Unknown on the maximum entry is what marks this feature as usable; the
              // maximum's value is not read here.
              if (camOperators[index] == CameraInformation.CameraOperator.Unknown)
              {
                isControlsPossibleToUse[(int)ControlType.BacklightRevision] = true;
              }
              break;

            #region シェーディング補正
            case CameraInfoParameter.Shade:
              bool isShadeCorrection = false;
              // Only the exact string "on" enables shading correction; any other value shows it as
              // off.
              if (lastInformation[index] is string &&
                  (string)lastInformation[index] == "on")
              {
                isShadeCorrection = true;
              }
              
              Control_CommonControl_ShadeCorrectionCtrl.IsShadeCorrection = isShadeCorrection;
              break;

            case CameraInfoParameter.ShadeParam:
              if (lastInformation[index] is int)
              {
                Control_CommonControl_ShadeCorrectionCtrl.ShadeParameter = (int)lastInformation[index];
              }
              break;

            case CameraInfoParameter.ShadeParamMin:
              if (lastInformation[index] is int)
              {
                Control_CommonControl_ShadeCorrectionCtrl.ShadeParameterMinimum = (int)lastInformation[index];
              }
              break;

            case CameraInfoParameter.ShadeParamMax:
              if (camOperators[index] == CameraInformation.CameraOperator.Unknown)
              {
                isControlsPossibleToUse[(int)ControlType.ShadeCorrection] = true;
              }

              if (lastInformation[index] is int)
              {
                Control_CommonControl_ShadeCorrectionCtrl.ShadeParameterMaximum = (int)lastInformation[index];
              }
              break;
            #endregion

            case CameraInfoParameter.Focus:
              FocusControl.FocusMode focusMode = FocusControl.FocusMode.None;
              if (lastInformation[index] is string)
              {
                switch ((string)lastInformation[index])
                {
                  case "auto":
                    focusMode = FocusControl.FocusMode.Auto;
                    break;

                  case "infinity":
                    focusMode = FocusControl.FocusMode.Infinity;
                    break;

                  case "manual":
                    focusMode = FocusControl.FocusMode.Manual;
                    break;

                  default:
                    break;
                }
              }
              Control_CommonControl_FocusCtrl.CameraFocusMode = focusMode;
              break;

            #region フォーカスリスト
            case CameraInfoParameter.FocusList:
              // Stays null when the value is not a string or has no entries, so the focus control
              // then receives a null list.
              FocusControl.FocusMode[] focusModes = null;

              if (camOperators[index] == CameraInformation.CameraOperator.Unknown)
              {
                isControlsPossibleToUse[(int)ControlType.Focus] = true;
              }

              if (lastInformation[index] is string)
              {
                // Splits on commas and drops empty entries, e.g. "auto,manual" gives [Auto,
                // Manual] and ",," gives nothing. An unrecognised token keeps the array element's
                // default enum value.
                string[] sequenceFocusModes = ((string)lastInformation[index]).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (sequenceFocusModes.Length > 0)
                {
                  focusModes = new FocusControl.FocusMode[sequenceFocusModes.Length];

                  for (int cnt = 0; cnt < sequenceFocusModes.Length; cnt++)
                  {
                    switch (sequenceFocusModes[cnt])
                    {
                      case "auto":
                        focusModes[cnt] = FocusControl.FocusMode.Auto;
                        break;

                      case "infinity":
                        focusModes[cnt] = FocusControl.FocusMode.Infinity;
                        break;

                      case "manual":
                        focusModes[cnt] = FocusControl.FocusMode.Manual;
                        break;

                      default:
                        break;
                    }
                  }
                }
              }
              Control_CommonControl_FocusCtrl.CameraFocusList = focusModes;
              break;
            #endregion

            case CameraInfoParameter.Zoom:
              //reload の場合はcam = 1 になるから、自分で操作するとき以外ここを通すため注意
              if ((camOperators[index] != CameraInformation.CameraOperator.Me) && (lastInformation[index] is int))
              {
                // Positions from this client's own moves are left to ControlCameraCompleted, which
                // applies the command's result.
                Control_CommonControl_ZoomCtrl.Value = (int)lastInformation[index];
              }
              break;

            #region Zoom情報
            case CameraInfoParameter.ZoomDigitalBoundary:
              if (lastInformation[index] is int)
              {
                Control_CommonControl_ZoomCtrl.DigitalZoomBoundary = (int)lastInformation[index];
              }
              break;

            case CameraInfoParameter.ZoomLimitMin:
              if (lastInformation[index] is int)
              {
                Control_CommonControl_ZoomCtrl.Minimum = (int)lastInformation[index];
              }
              break;

            case CameraInfoParameter.ZoomLimitMax:
              if (camOperators[index] == CameraInformation.CameraOperator.Unknown)
              {
                isControlsPossibleToUse[(int)ControlType.Zoom] = true;
              }

              if (lastInformation[index] is int)
              {
                Control_CommonControl_ZoomCtrl.Maximum = (int)lastInformation[index];
              }
              break;
            #endregion

            case CameraInfoParameter.Pan:
              //reload の場合はcam = 1 になるから、自分で操作するとき以外ここを通すため注意
              if ((camOperators[index] != CameraInformation.CameraOperator.Me) && (lastInformation[index] is int))
              {
                Control_CommonControl_PanCtrl.Value = (int)lastInformation[index];
              }
              break;

            #region Pan情報
            case CameraInfoParameter.PanLimitMin:
              if (lastInformation[index] is int)
              {
                Control_CommonControl_PanCtrl.Minimum = (int)lastInformation[index];
              }
              break;

            case CameraInfoParameter.PanLimitMax:
              if (camOperators[index] == CameraInformation.CameraOperator.Unknown)
              {
                isControlsPossibleToUse[(int)ControlType.Pan] = true;
              }

              if (lastInformation[index] is int)
              {
                Control_CommonControl_PanCtrl.Maximum = (int)lastInformation[index];
              }
              break;
            #endregion

            case CameraInfoParameter.Tilt:
              //reload の場合はcam = 1 になるから、自分で操作するとき以外ここを通すため注意
              if ((camOperators[index] != CameraInformation.CameraOperator.Me) && (lastInformation[index] is int))
              {
                Control_CommonControl_TiltCtrl.Value = (int)lastInformation[index];
              }
              break;

            #region Tilt情報
            case CameraInfoParameter.TiltLimitMin:
              if (lastInformation[index] is int)
              {
                Control_CommonControl_TiltCtrl.Minimum = (int)lastInformation[index];
              }
              break;

            case CameraInfoParameter.TiltLimitMax:
              if (camOperators[index] == CameraInformation.CameraOperator.Unknown)
              {
                isControlsPossibleToUse[(int)ControlType.Tilt] = true;
              }

              if (lastInformation[index] is int)
              {
                Control_CommonControl_TiltCtrl.Maximum = (int)lastInformation[index];
              }
              break;
            #endregion

            default:
              break;
          }
        }

        // The flag makes the availability pass below run once, after the first update, because
        // SetEnableCameraControl does not disable controls that were never reported as usable.
        if (isFirstCameraInformation)
        {
          isFirstCameraInformation = false;
          // Runs synchronously on this control's Dispatcher at Normal priority.
          this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new SetVisibilityCameraControlDelegate(SetVisibilityCameraControl));
        }
      }
    }

    private bool isFirstCameraInformation = true;

    private delegate void SetVisibilityCameraControlDelegate();
    /// <summary>
    /// Disables each control whose availability flag is still false; it never enables anything.
    /// </summary>
    private void SetVisibilityCameraControl()
    {
      //オプションで制御できない場合は、無効にする
      if (!isControlsPossibleToUse[(int)ControlType.Pan])
      {
        Control_CommonControl_PanCtrl.IsEnabled = false;
      }
      if (!isControlsPossibleToUse[(int)ControlType.Tilt])
      {
        Control_CommonControl_TiltCtrl.IsEnabled = false;
      }
      if (!isControlsPossibleToUse[(int)ControlType.Zoom])
      {
        Control_CommonControl_ZoomCtrl.IsEnabled = false;
      }
      if (!isControlsPossibleToUse[(int)ControlType.BacklightRevision])
      {
        Control_CommonControl_BacklightRevisionCtrl.IsEnabled = false;
      }
      if (!isControlsPossibleToUse[(int)ControlType.ShadeCorrection])
      {
        Control_CommonControl_ShadeCorrectionCtrl.IsEnabled = false;
      }
      if (!isControlsPossibleToUse[(int)ControlType.Focus])
      {
        Control_CommonControl_FocusCtrl.IsEnabled = false;
      }
    }

    /// <summary>
    /// A control is enabled only when its availability flag is true and isEnabled is true. For
    /// example, Pan with the flag false stays disabled even when the control right is held.
    /// </summary>
    private void SetEnableCameraControl(bool isEnabled)
    {
      Control_CommonControl_ControlRightCtrl.IsControlRight = isEnabled;

      Control_CommonControl_PanCtrl.IsEnabled = isControlsPossibleToUse[(int)ControlType.Pan] ? isEnabled : false;
      Control_CommonControl_TiltCtrl.IsEnabled = isControlsPossibleToUse[(int)ControlType.Tilt] ? isEnabled : false;
      Control_CommonControl_ZoomCtrl.IsEnabled = isControlsPossibleToUse[(int)ControlType.Zoom] ? isEnabled : false;
      Control_CommonControl_BacklightRevisionCtrl.IsEnabled = isControlsPossibleToUse[(int)ControlType.BacklightRevision] ? isEnabled : false;
      Control_CommonControl_ShadeCorrectionCtrl.IsEnabled = isControlsPossibleToUse[(int)ControlType.ShadeCorrection] ? isEnabled : false;
      Control_CommonControl_FocusCtrl.IsEnabled = isControlsPossibleToUse[(int)ControlType.Focus] ? isEnabled : false;
    }

    private bool isFixedReceiveVideoSize = false;
    public bool IsFixedReceiveVideoSize
    {
      get
      {
        return isFixedReceiveVideoSize;
      }
      set
      {
        isFixedReceiveVideoSize = value;
        // Hidden rather than Collapsed, so the button keeps its layout space.
        Control_Button_ScreenResize.Visibility = isFixedReceiveVideoSize ? Visibility.Hidden : Visibility.Visible;
      }
    }
    public CameraType CamType
    {
      set
      {
        // Only Type2 hides the pan, tilt and zoom controls and the lock toggle; other values do
        // not show them again. The focus control receives every value.
        if (value == CameraType.Type2)
        {
          Control_CommonControl_PanCtrl.Visibility = Visibility.Hidden;
          Control_CommonControl_TiltCtrl.Visibility = Visibility.Hidden;
          Control_CommonControl_ZoomCtrl.Visibility = Visibility.Hidden;
          Control_ToggleButton_ScreenLoc.Visibility = Visibility.Hidden;
        }

        Control_CommonControl_FocusCtrl.CamType = value;
      }
    }

    #region カスタマイズのために用意したプロパティ

    /// <summary>
    /// カメラ制御コントロールのパンコントロールの横幅
    /// </summary>
    /// <value>デフォルト:320(double)</value>
    [System.ComponentModel.DefaultValue(320)]
    public double PanCtrlWidth
    {
      get
      {
        return Control_CommonControl_PanCtrl.Width;
      }
      set
      {
        Control_CommonControl_PanCtrl.Width = value;

        // Places the tilt control at the pan control's right edge with a one-pixel overlap.
        Control_CommonControl_TiltCtrl.Margin = new Thickness(
            value - 1,
            Control_CommonControl_TiltCtrl.Margin.Top,
            Control_CommonControl_TiltCtrl.Margin.Right,
            Control_CommonControl_TiltCtrl.Margin.Bottom);

        Control_Rectangle_ViewerBase.Width = value;

        //フォーカス・シェーディングコントロール調整
        if (value >= 640)
        {
          // At 640 or wider, focus and shading sit side by side with the large shading control;
          // below 640 they stack vertically with a 4 px gap.
          Control_StackPanel_FocusShadeCtrl.Orientation = Orientation.Horizontal;
          Control_CommonControl_ShadeCorrectionCtrl.Margin = new Thickness(-1, 0, 0, 0);
          Control_CommonControl_ShadeCorrectionCtrl.IsLargeCtrl = true;
        }
        else
        {
          Control_StackPanel_FocusShadeCtrl.Orientation = Orientation.Vertical;
          Control_CommonControl_ShadeCorrectionCtrl.Margin = new Thickness(0, 4, 0, 0);
          Control_CommonControl_ShadeCorrectionCtrl.IsLargeCtrl = false;
        }
      }
    }

    /// <summary>
    /// カメラ制御コントロールのチルトコントロールの高さ
    /// </summary>
    /// <value>デフォルト:240(double)</value>
    [System.ComponentModel.DefaultValue(240)]
    public double TiltCtrlHeight
    {
      get
      {
        return Control_CommonControl_TiltCtrl.Height;
      }
      set
      {
        Control_CommonControl_TiltCtrl.Height = value;

        Control_CommonControl_PanCtrl.Margin = new Thickness(
            Control_CommonControl_PanCtrl.Margin.Left,
            value - 1,
            Control_CommonControl_PanCtrl.Margin.Right,
            Control_CommonControl_PanCtrl.Margin.Bottom);

        // Keeps the zoom control's top 32 px below its offset for a 240 px tilt height: 240 gives
        // 32 and 480 gives 272.
        Control_CommonControl_ZoomCtrl.Margin = new Thickness(
            Control_CommonControl_ZoomCtrl.Margin.Left,
            value - 240 + 32,
            Control_CommonControl_ZoomCtrl.Margin.Right,
            Control_CommonControl_ZoomCtrl.Margin.Bottom);

        Control_Rectangle_ViewerBase.Height = value;
      }
    }

    /// <summary>
    /// 画面リサイズボタンのクリックイベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Control_Button_ScreenResize_Click(object sender, RoutedEventArgs e)
    {
      if (ChangeSession != null)
      {
        // Disabled only when a handler exists, so the button cannot be left off with nothing to
        // re-enable it; ChangeSessionCompleted turns it back on.
        Control_Button_ScreenResize.IsEnabled = false;
        ChangeVideoSize();
      }
    }

    private void ChangeVideoSize()
    {
      if (ChangeSession != null)
      {
        // Width and height toggle independently: a width of exactly 320 becomes 640 and any other
        // width becomes 320, and likewise 240 becomes 480 and any other height becomes 240.
        int vidWidth = PanCtrlWidth == 320 ? 640 : 320;
        int vidHeight = TiltCtrlHeight == 240 ? 480 : 240;
        ControlSessionParameter sessionParam = new ControlSessionParameter() { VidType = new VideoType() { Width = vidWidth, Height = vidHeight } };

        PanCtrlWidth = vidWidth;
        TiltCtrlHeight = vidHeight;
        if (ScreenResize != null)
        {
          ScreenResize(vidWidth, vidHeight);
        }

        // The local layout and ScreenResize are updated before the session change is requested,
        // whatever the outcome of ChangeSession.
        ChangeSession(sessionParam);
      }
    }

    public void ChangeSessionCompleted(SessionInformation sessionInfo)
    {
      // Re-enables the resize button without looking at sessionInfo.
      Control_Button_ScreenResize.IsEnabled = true;
    }

    /// <summary>
    /// 画面ロックボタンのクリックイベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Control_ToggleButton_ScreenLoc_Click(object sender, RoutedEventArgs e)
    {
      if (ScreenLock != null)
      {
        ScreenLock(Control_ToggleButton_ScreenLoc.IsChecked.Value);
      }
    }
    #endregion


    public void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      // Wheel input is forwarded to the zoom slider only while the zoom control is visible.
      if (Control_CommonControl_ZoomCtrl.Visibility == Visibility.Visible)
      {
        Control_CommonControl_ZoomCtrl.Control_Slider_ZoomControl_MouseWheel(sender, e);
      }

      // Always marked handled, so the wheel never reaches other elements, even when zoom is
      // hidden.
      e.Handled = true;
    }


    public void ClaimControlRightCompleted(string responseValue)
    {
      // A warning is shown only when a MessageBoxEx is assigned and the response lacks the
      // substring "enabled".
      if (!responseValue.Contains("enabled") && (MsgBoxEx != null))
      {
        string warningMsg = string.Empty;
        try
        {
          // A missing resource is swallowed, and the warning is still shown with an empty text.
          warningMsg = (string)this.FindResource("Warning_CanNotGetCameraControlRight");
        }
        catch
        {
        }
        MsgBoxEx.Show(warningMsg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
    }

    public void ControlRightExcept(Exception exception)
    {
      // Handles a claim that failed with an exception by passing the literal "disabled" to
      // ClaimControlRightCompleted.
      ClaimControlRightCompleted("disabled");
    }
  }
}
