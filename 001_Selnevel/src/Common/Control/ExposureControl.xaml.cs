/*
 * Keeps a camera's exposure settings and a panel of WPF controls for them in step, in both
 * directions. CameraInformationCompleted reads the latest values for the attributes listed in
 * cameraInfoParameters and stores them in the current* fields. It writes slider values and ranges
 * on the UI thread through the Dispatcher, then calls SetControlStatus, SetSSStatus and
 * SetAutoSSStatus to enable controls by exposure mode and select the matching list items. The UI
 * handlers go the other way: each compares a control's value with its current* field, updates the
 * field first, and sends only the changed attribute through DoControlCamera. Keeping the fields
 * equal to what is shown stops a refresh from being sent back to the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Selnevel.Common.NetWork.WVHttp;
using System.Collections.ObjectModel;

namespace Selnevel.Common.Control
{
  /// <summary>
  /// 露出を制御するコントロールです
  /// </summary>
  public partial class ExposureControl : AdminControlBase
  {
    #region カメラ制御用デリゲート
    /// <summary>
    /// Set by the owner of this control. It is called only from DoControlCamera, which skips the
    /// call while this is null or the camera has not granted control right.
    /// </summary>
    public AdminControl.ControlCameraDelegate ControlCamera;
    #endregion

    /// <summary>遮光度の既定のAEシャッター</summary>
    private const int DEFAULT_AESS = 100;
    /// <summary>遮光度の既定のMEシャッター</summary>
    private const int DEFAULT_MESS = 100;
    /// <summary>遮光度の既定の自動遮光</summary>
    private const int DEFAULT_AUTOSS = 30;

    #region カメラの状態を保持する変数
    /// <summary>「制御権」の状態を保持する変数</summary>
    private bool isControlRight;
    /// <summary>露出の状態を保持する変数</summary>
    private ControlCameraParameter.ExposureMode currentExposureMode = ControlCameraParameter.ExposureMode.none;
    /// <summary>AE測光の状態を保持する変数</summary>
    private ControlCameraParameter.PhotometryMode currentAEPhotometry;
    /// <summary>ＡＥシャッタースピードの状態を保持する配列</summary>
    private int[] aeShutterList;
    /// <summary>遮光度ＡＥシャッターの状態を保持する変数</summary>
    private int currentAEShutter = DEFAULT_AESS;
    /// <summary>露出補正の状態を保持する変数</summary>
    private int currentAEBrightness = int.MinValue;
    /// <summary>ＭＥシャッタースピードの状態を保持する配列</summary>
    private int[] meShutterList;
    /// <summary>遮光度ＭＥシャッターの状態を保持する変数</summary>
    private int currentMEShutter = DEFAULT_MESS;

    /// <summary>ＡＥ自動遮光の状態を保持する配列</summary>
    private int[] aeAutoSSList;
    /// <summary>遮光度ＡＥ自動遮光の状態を保持する変数</summary>
    private int currentAutoSS = DEFAULT_AUTOSS;

    /// <summary>ＭＥアイリスの状態を保持する変数</summary>
    private int currentMEIris = int.MinValue;
    /// <summary>ＭＥゲインの状態を保持する変数</summary>
    private int currentMEGain = int.MinValue;

    /// <summary>逆光補正が自動かどうかを保持する変数</summary>
    private bool isShadeCorrectionModeAuto;

    /// <summary>
    /// Lists the photometry modes in the order of the items in Control_ComboBox_Photometry.
    /// SetPhotometry turns a mode into a combo box index, and the photometry handler turns the
    /// index back into a mode, so both need this order to match the XAML items.
    /// </summary>
    private ReadOnlyCollection<ControlCameraParameter.PhotometryMode> PHOTOMETRY_LIST = Array.AsReadOnly(
      new ControlCameraParameter.PhotometryMode[]
      {
        ControlCameraParameter.PhotometryMode.center,
        ControlCameraParameter.PhotometryMode.average,
        ControlCameraParameter.PhotometryMode.spot 
      });

    /// <summary>
    /// カメラから属性値取得する属性名
    /// </summary>
    private enum CameraInfoParameter
    {
      /// <summary>
      /// Each member's ordinal is its index in cameraInfoParameters and cameraInfoParametersType,
      /// and CameraInformationCompleted casts the loop index to this enum. Inserting or reordering
      /// a member therefore needs the same change in both arrays.
      /// </summary>
      ControlRight,
      Exp,
      AEShutterList,
      AEShutter,
      AEBrightness,
      AEPhotometry,
      AEAutoSSList,
      AEAutoSS,
      MEShutterList,
      MEShutter,
      MEIris,
      MEIrisMin,
      MEIrisMax,
      MEGain,
      MEGainMin,
      MEGainMax,
      Shade
    }
    /// <summary>
    /// カメラから属性値取得する属性名
    /// </summary>
    private string[] cameraInfoParameters = new string[] {
      "s.control",
      "c.1.exp",
      "c.1.ae.shutter.list",
      "c.1.ae.shutter",
      "c.1.ae.brightness",
      "c.1.ae.photometry",
      "c.1.ae.autoss.list",
      "c.1.ae.autoss",
      "c.1.me.shutter.list",
      "c.1.me.shutter",
      "c.1.me.iris",
      "c.1.me.iris.min",
      "c.1.me.iris.max",
      "c.1.me.gain",
      "c.1.me.gain.min",
      "c.1.me.gain.max",
      "c.1.shade"
    };
    /// <summary>
    /// カメラから属性値取得する属性名に対応する型 
    /// </summary>
    /// <remarks>
    /// cameraInfoParameters配列と同じ要素数で、各要素の型を設定する
    /// </remarks>
    private Type[] cameraInfoParametersType = new Type[]{
      typeof(string),
      typeof(string),
      typeof(int[]),
      typeof(int),
      typeof(int),
      typeof(string),
      typeof(int[]),
      typeof(int),
      typeof(int[]),
      typeof(int),
      typeof(int),
      typeof(int),
      typeof(int),
      typeof(int),
      typeof(int),
      typeof(int),
      typeof(string)
    };
    #endregion

    #region コンストラクタ
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ExposureControl()
    {
      this.InitializeComponent();

      // The title text comes from a resource key rather than being set in XAML.
      Control_ToggleButton_Title.Content = (string)this.FindResource("CMN_Content_ExposureControlToggleButtonDetailSettingExp");

      // The brightness slider gets whatever width is left after subtracting the grid and stack
      // panel margins, the text box, and both range labels with their margins. This runs once, so
      // it only matches the layout when this control has a fixed Width at construction.
      Control_Slider_Brightness.Width = this.Width
                                        - Control_Grid_ExposureControlSub1.Margin.Left
                                        - Control_Grid_ExposureControlSub1.Margin.Right
                                        - Control_StackPanel_ExposureCorrection1.Margin.Left
                                        - Control_StackPanel_ExposureCorrection1.Margin.Right
                                        - Control_TextBox_Brightness.Width
                                        - Control_Label_BrightnessMin.Width
                                        - Control_Label_BrightnessMin.Margin.Left
                                        - Control_Label_BrightnessMin.Margin.Right
                                        - Control_Slider_Brightness.Margin.Left
                                        - Control_Slider_Brightness.Margin.Right
                                        - Control_Label_BrightnessMax.Width
                                        - Control_Label_BrightnessMax.Margin.Left
                                        - Control_Label_BrightnessMax.Margin.Right;

      // The cast to int applies to the whole difference before the integer division, so the iris
      // slider gets half of the remaining width rounded down. For example, a remainder of 301
      // gives 150.
      Control_Slider_Iris.Width = (int)(this.Width 
                                 - Control_Grid_ExposureControlSub1.Margin.Left
                                 - Control_Grid_ExposureControlSub1.Margin.Right
                                 - Control_StackPanel_ExposureCorrection1.Margin.Left
                                 - Control_StackPanel_ExposureCorrection1.Margin.Right
                                 - Control_StackPanel_Iris.Margin.Right) / 2;

      // At this point currentExposureMode is still none, so the root panel starts disabled until
      // an exposure mode arrives from the camera.
      SetControlStatus();
    }
    #endregion

    #region カメラの現在の状態を設定/取得する関数
    /// <summary>
    /// カメラの現在の属性を取得する
    /// </summary>
    /// <param name="cameraInfo"></param>
    public void CameraInformationCompleted(CameraInformation cameraInfo)
    {
      CameraInformation.CameraOperator[] cameraOperators;
      // Returns one value per entry of cameraInfoParameters, converted to the type at the same
      // index of cameraInfoParametersType. A null entry is skipped below, leaving the matching
      // state unchanged.
      object[] values = cameraInfo
        .GetLastCameraInformationArray(
          this.cameraInfoParameters,
          this.cameraInfoParametersType,
          out cameraOperators);

      // These flags collect what changed so that each refresh method runs at most once per call,
      // after every value has been stored.
      bool isChangedAECSetting = false;
      bool isChangedSS = false;
      bool isChangedAutoSS = false;

      for (int i = 0; i < values.Length; i++)
      {
        if (values[i] != null)
        {
          switch ((CameraInfoParameter)i)
          {
            case CameraInfoParameter.ControlRight:                  // 制御権があるか
              // Control right is counted as held when the returned text contains "enabled"
              // anywhere.
              this.isControlRight = ((string)values[i]).Contains("enabled");
              isChangedAECSetting = true;
              break;
            case CameraInfoParameter.Exp:                           // 露出モード
              try
              {
                // Parsing ignores case. A text that names no ExposureMode member falls back to
                // auto, which also takes the panel out of the none state.
                this.currentExposureMode = (ControlCameraParameter.ExposureMode)Enum.Parse(typeof(ControlCameraParameter.ExposureMode), (string)values[i], true);
              }
              catch
              {
                this.currentExposureMode = ControlCameraParameter.ExposureMode.auto;
              }
              isChangedAECSetting = true;
              break;
            case CameraInfoParameter.AEShutterList:                 // AE機能時のシャッタースピードの一覧
              aeShutterList = (int[])values[i];
              isChangedAECSetting = true;
              break;
            case CameraInfoParameter.AEShutter:                     // AE機能時のシャッタースピード
              currentAEShutter = (int)values[i];
              isChangedSS = true;
              break;
            case CameraInfoParameter.AEBrightness:                  // 露出補正値
              {
                // The brightness value and slider are handled inside Dispatcher.Invoke because the
                // slider is a UI element. Invoke runs the delegate synchronously, so the captured
                // loop variable i still holds this iteration's index when the delegate reads it.
                this.Dispatcher.Invoke(
                  delegate
                  {
                    currentAEBrightness = (int)values[i];
                    int offset = 0;
                    if (currentAEBrightness >= 0)
                    {
                      // For zero or positive values, integer division already rounds down, so 5
                      // gives 2.
                      offset = currentAEBrightness / 2;
                    }
                    else if (currentAEBrightness % 2 == 0)
                    {
                      // An even negative value divides exactly, so -4 gives -2.
                      offset = currentAEBrightness / 2;
                    }
                    else
                    {
                      // C# division truncates toward zero, so subtracting 1 first rounds an odd
                      // negative value down instead. For example, -3 becomes -4 and then -2, where
                      // plain division would give -1.
                      offset = (currentAEBrightness - 1) / 2;
                    }
                    // The slider is snapped to an even position that is twice the floored half of
                    // the camera value. For example, 3 gives offset 1 and slider 2, and -3 gives
                    // offset -2 and slider -4. The held value is set with the slider so that
                    // releasing the slider without moving it sends nothing.
                    Control_Slider_Brightness.Value = currentAEBrightness = offset * 2;
                  });
              }
              break;
            case CameraInfoParameter.AEPhotometry:                  // 測光モード
              try
              {
                // If the text names no PhotometryMode, the mode becomes center, which is the first
                // entry of PHOTOMETRY_LIST.
                this.currentAEPhotometry = (ControlCameraParameter.PhotometryMode)Enum.Parse(typeof(ControlCameraParameter.PhotometryMode), (string)values[i], true);
              }
              catch
              {
                this.currentAEPhotometry = ControlCameraParameter.PhotometryMode.center;
              }
              // The combo box selection is set right away rather than through a flag. Since
              // currentAEPhotometry already equals the selected entry, the SelectionChanged
              // handler sends nothing back.
              this.Dispatcher.Invoke(
                delegate
                {
                  SetPhotometry();
                });
              break;
            case CameraInfoParameter.AEAutoSSList:                  // AE機能時の自動遮光の段階の一覧
              aeAutoSSList = (int[])values[i];
              isChangedAECSetting = true;
              break;
            case CameraInfoParameter.AEAutoSS:                      // AE機能時の自動遮光の段階
              currentAutoSS = (int)values[i];
              isChangedAutoSS = true;
              break;

            case CameraInfoParameter.MEShutterList:                 // MEシャッタースピードの一覧
              meShutterList = (int[])values[i];
              isChangedAECSetting = true;
              break;
            case CameraInfoParameter.MEShutter:                     // MEシャッタースピード
              currentMEShutter = (int)values[i];
              isChangedSS = true;
              break;
            case CameraInfoParameter.MEIris:                        // F値
              this.Dispatcher.Invoke(
                delegate 
                { 
                  // The slider and currentMEIris get the same value, so releasing the slider
                  // without moving it sends nothing.
                  Control_Slider_Iris.Value = currentMEIris = (int)values[i]; 
                });
              break;
            case CameraInfoParameter.MEIrisMin:                     // F値最小
              this.Dispatcher.Invoke(
                delegate
                {
                  // The camera's range values become the slider's Minimum and Maximum, which bound
                  // what the user can drag to.
                  Control_Slider_Iris.Minimum = ((int)values[i]);
                });
              break;
            case CameraInfoParameter.MEIrisMax:                     // F値最大
              this.Dispatcher.Invoke(
                delegate
                {
                  Control_Slider_Iris.Maximum = ((int)values[i]);
                });
              break;
            case CameraInfoParameter.MEGain:                        // ゲイン
              this.Dispatcher.Invoke(
                delegate
                {
                  // The slider and currentMEGain get the same value, for the same reason as the
                  // iris slider.
                  Control_Slider_Gain.Value = currentMEGain = (int)values[i];
                });
              break;
            case CameraInfoParameter.MEGainMin:                     // dB最小
              this.Dispatcher.Invoke(
                delegate
                {
                  Control_Slider_Gain.Minimum = ((int)values[i]);
                });
              break;
            case CameraInfoParameter.MEGainMax:                     // dB最大
              this.Dispatcher.Invoke(
                delegate
                {
                  Control_Slider_Gain.Maximum = ((int)values[i]);
                });
              break;
            case CameraInfoParameter.Shade:
              try
              {
                // Only the auto shade correction mode counts as automatic. Any unparsable text is
                // treated as not automatic, which leaves manual exposure and the brightness slider
                // available.
                this.isShadeCorrectionModeAuto = (ControlCameraParameter.ShadeCorrectionMode)Enum.Parse(typeof(ControlCameraParameter.ShadeCorrectionMode), (string)values[i], true) == ControlCameraParameter.ShadeCorrectionMode.auto;
              }
              catch
              {
                  this.isShadeCorrectionModeAuto = false;
              }
              isChangedAECSetting = true;
              break;
          }
        }
      }
      // Order matters here. SetControlStatus may rebuild the shutter list and already reselect
      // within it, and the later SetSSStatus call then selects the current shutter in whichever
      // list is present.
      if (isChangedAECSetting)
      {
        this.Dispatcher.Invoke((Action)(() => SetControlStatus()));
      }
      if (isChangedSS)
      {
        this.Dispatcher.Invoke((Action)(() => SetSSStatus()));
      }
      if (isChangedAutoSS)
      {
        this.Dispatcher.Invoke((Action)(() => SetAutoSSStatus()));
      }
    }

    /// <summary>下位コントロールのON/OFFを制御する</summary>
    protected override void SetControlStatus()
    {
      // When IsCheckedControlRight is true, the camera's control-right flag decides; otherwise
      // IsEnabledControl decides. In both cases the panel stays disabled while the exposure mode
      // is still none.
      bool enabled = (this.IsCheckedControlRight ? this.isControlRight : this.IsEnabledControl) 
        && this.currentExposureMode != ControlCameraParameter.ExposureMode.none;

      // The assignment enables or disables the whole panel and also serves as the test. While the
      // panel is disabled, the per-mode enabling is skipped, but the lists below are still
      // rebuilt.
      if (this.Control_StackPanel_Root.IsEnabled = enabled)
      {
        switch (currentExposureMode)
        {
          // AE機能時
          case ControlCameraParameter.ExposureMode.auto:
            Control_RadioButton_Auto.IsChecked = true;
            Control_Slider_Brightness.IsEnabled = true;
            Control_ComboBox_Photometry.IsEnabled = true;
            Control_ComboBox_SS.IsEnabled = false;
            Control_ComboBox_AutoSS.IsEnabled = true;
            Control_Slider_Iris.IsEnabled = false;
            Control_Slider_Gain.IsEnabled = false;
            break;
          // ME
          case ControlCameraParameter.ExposureMode.manual:
            Control_RadioButton_Manual.IsChecked = true;
            Control_Slider_Brightness.IsEnabled = false;
            Control_ComboBox_Photometry.IsEnabled = false;
            Control_ComboBox_SS.IsEnabled = true;
            Control_ComboBox_AutoSS.IsEnabled = false;
            Control_Slider_Iris.IsEnabled = true;
            Control_Slider_Gain.IsEnabled = true;
            break;
          // フリッカーフリー時
          case ControlCameraParameter.ExposureMode.flickerfree:
            Control_RadioButton_FlickerFree.IsChecked = true;
            Control_Slider_Brightness.IsEnabled = true;
            Control_ComboBox_Photometry.IsEnabled = true;
            Control_ComboBox_SS.IsEnabled = false;
            Control_ComboBox_AutoSS.IsEnabled = true;
            Control_Slider_Iris.IsEnabled = false;
            Control_Slider_Gain.IsEnabled = false;
            break;
          // TV機能時
          default:
            Control_RadioButton_TV.IsChecked = true;
            Control_Slider_Brightness.IsEnabled = true;
            Control_ComboBox_Photometry.IsEnabled = true;
            Control_ComboBox_SS.IsEnabled = true;
            Control_ComboBox_AutoSS.IsEnabled = false;
            Control_Slider_Iris.IsEnabled = false;
            Control_Slider_Gain.IsEnabled = false;
            break;
        }

        // This overrides the brightness setting made by the switch above. The slider is disabled
        // whenever shade correction is automatic, and also in manual mode.
        Control_Slider_Brightness.IsEnabled = !this.isShadeCorrectionModeAuto &&
                                              this.currentExposureMode != ControlCameraParameter.ExposureMode.manual;
        // Manual exposure cannot be chosen while shade correction is automatic, although the other
        // modes stay selectable.
        Control_RadioButton_Manual.IsEnabled = !this.isShadeCorrectionModeAuto;
      }

      // The shutter list is rebuilt on every refresh in manual and TV mode. In auto and
      // flicker-free mode it is rebuilt only while empty.
      if (currentExposureMode != ControlCameraParameter.ExposureMode.none &&
          (currentExposureMode == ControlCameraParameter.ExposureMode.manual ||
            currentExposureMode == ControlCameraParameter.ExposureMode.tv ||
            Control_ComboBox_SS.Items.Count <= 0))
      {
        // Clearing removes the selection, and the resulting SelectionChanged with index -1 is
        // ignored by the handler's check.
        Control_ComboBox_SS.Items.Clear();

        // Manual mode uses the ME shutter list. Every other mode uses the AE shutter list.
        int[] shutterList = currentExposureMode == ControlCameraParameter.ExposureMode.manual ? meShutterList : aeShutterList;
        
        if (shutterList != null)
        {
          // The handler is detached while items are added and attached again before SetSSStatus
          // selects an item. That selection then reaches the handler, which sends only if it
          // differs from the current shutter.
          Control_ComboBox_SS.SelectionChanged -= new SelectionChangedEventHandler(Control_ComboBox_SS_SelectionChanged);
          // The resource template is formatted with each shutter value as argument {0} to make the
          // item text.
          string template = (string)this.FindResource("CMN_Other_ExposureControlShutterSpeedTemplate");
          foreach (int value in shutterList)
          {
            Control_ComboBox_SS.Items.Add(new ComboBoxItem()
            {
              Name = String.Format("Control_ComboBoxItem_SS_{0}", value),
              Content = String.Format(template, value)
            });
          }
          Control_ComboBox_SS.SelectionChanged += new SelectionChangedEventHandler(Control_ComboBox_SS_SelectionChanged);
        }
        // This runs even when no list is available, and then only the fallback to index 0 applies.
        SetSSStatus();
      }

      // The auto shading list is filled only once, while the combo box is empty, so a later
      // AEAutoSSList from the camera does not replace the items already shown.
      if (aeAutoSSList != null && Control_ComboBox_AutoSS.Items.Count == 0)
      {
        Control_ComboBox_AutoSS.SelectionChanged -= new SelectionChangedEventHandler(Control_ComboBox_AutoSS_SelectionChanged);
        string template = (string)this.FindResource("CMN_Other_ExposureControlShutterSpeedTemplate");
        foreach (int value in aeAutoSSList)
        {
          Control_ComboBox_AutoSS.Items.Add(new ComboBoxItem()
          {
            Name = String.Format("Control_ComboBoxItem_AutoSS_{0}", value),
            Content = String.Format(template, value)
          });
        }
        Control_ComboBox_AutoSS.SelectionChanged += new SelectionChangedEventHandler(Control_ComboBox_AutoSS_SelectionChanged);
        SetAutoSSStatus();
      }
      
      SetPhotometry();
    }

    /// <summary>
    /// カメラの現在のシャッター速度の状態を設定する
    /// </summary>
    public void SetSSStatus()
    {
      // Every mode except manual looks the current shutter up in the AE list. Only the first equal
      // entry is selected.
      if (this.currentExposureMode != ControlCameraParameter.ExposureMode.manual)
      {
        if (this.aeShutterList != null)
        {
          for (int j = 0; j < this.aeShutterList.Length; j++)
          {
            if (this.aeShutterList[j] == currentAEShutter)
            {
              Control_ComboBox_SS.SelectedIndex = j;
              break;
            }
          }
        }
      }
      // ME機能
      else
      {
        if (this.meShutterList != null)
        {
          for (int j = 0; j < this.meShutterList.Length; j++)
          {
            if (this.meShutterList[j] == currentMEShutter)
            {
              Control_ComboBox_SS.SelectedIndex = j;
              break;
            }
          }
        }
      }
      // The fallback applies only when nothing is selected. If the current value is missing from
      // the list, an earlier selection stays. If the combo box had no selection, item 0 is chosen,
      // and in TV or manual mode the handler then sends that item's value.
      if (Control_ComboBox_SS.SelectedIndex < 0)
      {
        Control_ComboBox_SS.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// カメラの現在の自動遮光の状態を設定する
    /// </summary>
    public void SetAutoSSStatus()
    {
      // This matches the current auto shading value to the first equal entry of aeAutoSSList. The
      // fallback below only applies when nothing is selected.
      if (this.aeAutoSSList != null)
      {
        for (int j = 0; j < this.aeAutoSSList.Length; j++)
        {
          if (this.aeAutoSSList[j] == currentAutoSS)
          {
            Control_ComboBox_AutoSS.SelectedIndex = j;
            break;
          }
        }
      }
      if (Control_ComboBox_AutoSS.SelectedIndex < 0)
      {
        Control_ComboBox_AutoSS.SelectedIndex = 0;
      }
    }

    /// <summary>カメラの現在の測光の状態を設定する</summary>
    public void SetPhotometry()
    {
      // A mode that is not in PHOTOMETRY_LIST leaves the index at 0, which is center.
      int index = 0;
      for (int i = 0; i < PHOTOMETRY_LIST.Count; i++)
      {
        if (currentAEPhotometry == PHOTOMETRY_LIST[i])
        {
          index = i;
          break;
        }
      }
      Control_ComboBox_Photometry.SelectedIndex = index;
    }

    /// <summary>
    /// カメラの属性を更新する
    /// </summary>
    /// <param name="isSync">true:カメラレスポンスが返るまで待機する、false:カメラレスポンスを待たず終了する</param>
    /// <param name="controlCameraParameter">変更後のカメラ属性</param>
    /// <returns>開始/終了結果(true:開始成功、false：開始失敗)</returns>
    private bool DoControlCamera(bool isSync, ControlCameraParameter controlCameraParameter)
    {
      // The checks short-circuit, so the delegate is called only when it is set and control right
      // is held. The result is true only if the delegate reports that the request started.
      return (this.ControlCamera != null
          && this.isControlRight
          && this.ControlCamera(isSync, controlCameraParameter));
    }
    #endregion

    #region 操作系イベント
    /// <summary>
    /// 露出モード
    /// </summary>
    private void Control_RadioButton_ExposureMode_Click(object sender, RoutedEventArgs e)
    {
      // Only Exposure is set on this parameter object, so only the exposure mode is sent.
      ControlCameraParameter controlCameraParameter = new ControlCameraParameter();
      if (Control_RadioButton_Auto.IsChecked == true)
      {
        controlCameraParameter.Exposure = ControlCameraParameter.ExposureMode.auto;
      }
      else if (Control_RadioButton_Manual.IsChecked == true)
      {
        controlCameraParameter.Exposure = ControlCameraParameter.ExposureMode.manual;
      }
      else if (Control_RadioButton_FlickerFree.IsChecked == true)
      {
        controlCameraParameter.Exposure = ControlCameraParameter.ExposureMode.flickerfree;
      }
      else
      {
        // Any case where none of the three named buttons is checked is treated as TV mode.
        controlCameraParameter.Exposure = ControlCameraParameter.ExposureMode.tv;
      }

      // The new mode is stored and the panel is reconfigured before the request is sent, so the
      // controls switch even when DoControlCamera declines because of missing control right.
      if (this.currentExposureMode != controlCameraParameter.Exposure)
      {
        this.currentExposureMode = controlCameraParameter.Exposure;
        SetControlStatus();
        this.DoControlCamera(false,  controlCameraParameter);
      }
    }

    /// <summary>
    /// 露出補正スライダーの値が変わった
    /// </summary>
    private void Control_Slider_Brightness_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      int value = (int)Control_Slider_Brightness.Value;
      // This rounds an odd slider value to the even value away from zero. For example, 3 becomes 4
      // / 2 * 2 = 4, -3 becomes -4, and 2 stays 2. At 0, -1 / 2 truncates to 0, so 0 stays 0.
      Control_Slider_Brightness.Value = (value + (value > 0 ? 1 : -1)) / 2 * 2;
      // Only a value that differs from what the camera last reported, or from what was last sent,
      // is sent.
      if (this.currentAEBrightness != Control_Slider_Brightness.Value)
      {
        this.currentAEBrightness = (int)Control_Slider_Brightness.Value;
        ControlCameraParameter controlCameraParameter = new ControlCameraParameter()
        {
          AEBrightness = this.currentAEBrightness
        };
        this.DoControlCamera(false, controlCameraParameter);
      }
    }

    /// <summary>
    /// 露出補正スライダーの値を変更中
    /// </summary>
    private void Control_Slider_Brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // The text box shows half of the slider value, rounded down as in
      // CameraInformationCompleted. For example, slider 5 shows 2 and slider -3 shows -2.
      int offset = 0;
      if ((int)Control_Slider_Brightness.Value >= 0)
      {
        offset = (int)Control_Slider_Brightness.Value / 2;
      }
      else if ((int)Control_Slider_Brightness.Value % 2 == 0)
      {
        offset = (int)Control_Slider_Brightness.Value / 2;
      }
      else
      {
        offset = ((int)Control_Slider_Brightness.Value - 1) / 2;
      }
      Control_TextBox_Brightness.Text = offset.ToString();
    }
    
    /// <summary>
    /// 測光選択値が変わった
    /// </summary>
    private void Control_ComboBox_Photometry_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ControlCameraParameter controlCameraParameter = new ControlCameraParameter();
      // The selected index is mapped back to a mode through PHOTOMETRY_LIST. Nothing is sent when
      // it equals the current mode, which is what happens when SetPhotometry made the selection.
      if (currentAEPhotometry != PHOTOMETRY_LIST[Control_ComboBox_Photometry.SelectedIndex])
      {
        // The field is updated inside the assignment, before the send, so a later refresh with the
        // same mode causes no new request.
        controlCameraParameter.AEPhotometry =
          (this.currentAEPhotometry = PHOTOMETRY_LIST[Control_ComboBox_Photometry.SelectedIndex]);
        this.DoControlCamera(false, controlCameraParameter);
      }
    }

    /// <summary>
    /// 遮光度選択値が変わった
    /// </summary>
    private void Control_ComboBox_SS_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Index -1 occurs while the list is cleared or empty, and it is ignored.
      if (Control_ComboBox_SS.SelectedIndex > -1)
      {
        ControlCameraParameter controlCameraParameter = new ControlCameraParameter();
        // Only TV and manual mode send a shutter change. The list that is indexed matches the one
        // SetControlStatus filled for that mode.
        if (currentExposureMode == ControlCameraParameter.ExposureMode.tv)
        {
          // A negative current shutter value stops the send.
          if (aeShutterList != null && currentAEShutter >= 0 && currentAEShutter != aeShutterList[Control_ComboBox_SS.SelectedIndex])
          {
            currentAEShutter = aeShutterList[Control_ComboBox_SS.SelectedIndex];
            controlCameraParameter.AESS = aeShutterList[Control_ComboBox_SS.SelectedIndex];
            this.DoControlCamera(false, controlCameraParameter);
          }
        }
        else if (currentExposureMode == ControlCameraParameter.ExposureMode.manual)
        {
          if (meShutterList != null && currentMEShutter >= 0 && currentMEShutter != meShutterList[Control_ComboBox_SS.SelectedIndex])
          {
            currentMEShutter = meShutterList[Control_ComboBox_SS.SelectedIndex];
            controlCameraParameter.MESS = meShutterList[Control_ComboBox_SS.SelectedIndex];
            this.DoControlCamera(false, controlCameraParameter);
          }
        }
      }
    }

    /// <summary>
    /// 自動遮光選択値が変わった
    /// </summary>
    private void Control_ComboBox_AutoSS_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The request is sent only with a valid selection, a known list, a non-negative current
      // value and a different selected value. Selections made by SetAutoSSStatus match the current
      // value, so they send nothing.
      if (Control_ComboBox_AutoSS.SelectedIndex > -1 && 
          aeAutoSSList != null && currentAutoSS >= 0 && 
          currentAutoSS != aeAutoSSList[Control_ComboBox_AutoSS.SelectedIndex])
      {
        ControlCameraParameter controlCameraParameter = new ControlCameraParameter()
        {
          AEAutoSS = 
            (currentAutoSS = aeAutoSSList[Control_ComboBox_AutoSS.SelectedIndex])
        };
        this.DoControlCamera(false, controlCameraParameter);
      }
    }

    /// <summary>
    /// F値スライダーの値が変わった
    /// </summary>
    private void Control_Slider_Iris_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Math.Round uses banker's rounding, so a released value of 2.5 snaps to 2 and 3.5 snaps to
      // 4 before the comparison.
      Control_Slider_Iris.Value = Math.Round(Control_Slider_Iris.Value);
      if (currentMEIris != Control_Slider_Iris.Value)
      {
        // currentMEIris is updated inside the initializer, so a later refresh with the same value
        // is not sent back.
        ControlCameraParameter controlCameraParameter = new ControlCameraParameter()
        {
          MEIris =
            (currentMEIris = (int)Control_Slider_Iris.Value),
        };
        this.DoControlCamera(false, controlCameraParameter);
      }
    }

    /// <summary>
    /// ゲインスライダーの値が変わった
    /// </summary>
    private void Control_Slider_Gain_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // The gain slider is snapped to a whole number the same way as the iris slider, and only a
      // changed value is sent.
      Control_Slider_Gain.Value = Math.Round(Control_Slider_Gain.Value);
      if (currentMEGain != Control_Slider_Gain.Value)
      {
        ControlCameraParameter controlCameraParameter = new ControlCameraParameter()
        {
          MEGain =
            (currentMEGain = (int)Control_Slider_Gain.Value),
        };
        this.DoControlCamera(false, controlCameraParameter);
      }
    }
    
    /// <summary>
    /// Menu上下キー操作を無効とする
    /// 矢印キーを押下した時にｺﾝﾎﾞﾎﾞｯｸｽの選択内容を変更するため。
    /// </summary>
    private void Control_PreviewKeyUpDown(object sender, KeyEventArgs e)
    {
      // Marking the event handled stops it from routing further, so the arrow key does not reach
      // the combo box and cannot change its selection.
      e.Handled = true;
    }

    /// <summary>
    /// ﾏｳｽﾎｲｰﾙ操作を無効とする
    /// ﾏｳｽﾎｲｰﾙを動かした時にｺﾝﾎﾞﾎﾞｯｸｽの選択内容を変更するため
    /// </summary>
    private void Control_ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      // Marking the event handled stops the wheel event from changing a combo box's selection,
      // which would otherwise send a camera request through the SelectionChanged handlers.
      e.Handled = true;
    }

    #endregion
  }
}
