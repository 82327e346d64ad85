/*
 * Builds camera HTTP request paths from parameter objects, sends them through the inherited
 * connection, and parses the line-based replies back into typed results. ChangeSession and
 * ControlCamera use the same asynchronous path. A Start method refuses a busy worker or a null
 * parameter and packs the parameter and request settings into an object array. It then runs a
 * BackgroundWorker whose DoWork handler connects, reads lines until an empty one, and disconnects
 * in a finally block. The completed handler raises the inherited Cancelled or Except callbacks, or
 * else the class's own completion delegate with the parsed result. ControlCameraParameter carries
 * both what to send and what was read back, using -1, int.MinValue, empty strings and none enum
 * members to mean "not set", and ControlCamera also offers a blocking call that sends the same
 * command and discards the reply.
 */
using System;
using System.Net.Sockets;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.WVHttp
{
  /// <summary>
  /// Class for related to obtain session information, and describes the method of communication control
  /// </summary>
  public class ChangeSession : HttpProtocol
  {
    /// <summary>
    /// Process when command reicived
    /// </summary>
    /// <param name="sessionInfo">Session information</param>
    public delegate void ChangeSessionCompletedDelegate(SessionInformation sessionInfo);

    /// <summary>
    /// Communication completion event
    /// </summary>
    public ChangeSessionCompletedDelegate ChangeSessionCompleted;

    /// <summary>
    /// Initiating object
    /// </summary>
    /// <param name="connectionData">Connection setting</param>
    public ChangeSession(ConnectionData connectionData) : base(connectionData)
    {
    }

    #region CommuAsync

    /// <summary>
    /// MEthod for start communication(Asynchronous process)
    /// </summary>
    /// <param name="sessionParam">Session setting information</param>
    /// <returns>Result of Success(True), Fail(False)</returns>
    public bool StartChangeSession(ControlSessionParameter sessionParam)
    {
      // Passing null settings makes the worker fall back to a freshly constructed RequestSettings
      // instance.
      return StartChangeSession(sessionParam, null);
    }

    /// <summary>
    /// MEthod for start communication(Asynchronous process)
    /// </summary>
    /// <param name="sessionParam">Session setting information</param>
    /// <param name="requestSetting">Http request setting</param>
    /// <returns>Result of Success(True), Fail(False)</returns>
    public bool StartChangeSession(ControlSessionParameter sessionParam, RequestSettings requestSetting)
    {
      // Each instance runs one request at a time. A second call while the worker is busy returns
      // false and leaves the running request untouched instead of queueing or replacing it.
      if (backgroundWorker != null && backgroundWorker.IsBusy == true)
      {
        return  false;
      }

      // A null parameter is refused here, so the worker always receives a non-null session
      // parameter when it builds the command.
      if (sessionParam == null)
      {
        return false;
      }
      // A new worker is created per request, so the handlers below are attached only to this
      // worker and none are added to an earlier one.
      backgroundWorker = new BackgroundWorker();
      // Without this flag, a CancelAsync call on the worker would throw and CancellationPending
      // would never become true.
      backgroundWorker.WorkerSupportsCancellation = true;
      backgroundWorker.DoWork += new DoWorkEventHandler(ChangeSessionWorker);
      backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ChangeSessionWorkerCompleted);

      // The array order is the contract that ChangeSessionWorker unpacks: the parameter at index 0
      // and the settings at index 1. Changing one side without the other makes the "as" casts
      // yield null.
      backgroundWorker.RunWorkerAsync(new object[] { sessionParam, requestSetting });

      // True only means the worker was started. The outcome arrives later through
      // ChangeSessionCompleted, Cancelled or Except.
      return true;
    }

    /// <summary>
    /// Processing of Asynchronous
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="args">Event Arguments</param>
    private void ChangeSessionWorker(object sender, DoWorkEventArgs args)
    {
      // This runs on a background thread, so the parsed result is handed back through args.Result
      // rather than raised from here.
      object[] dataArgs = args.Argument as object[];
      ControlSessionParameter sessionParam = dataArgs[0] as ControlSessionParameter;
      RequestSettings reqSetting = dataArgs[1] as RequestSettings;

      // The sender is the worker that raised DoWork. It is used only to poll CancellationPending.
      BackgroundWorker bw = (BackgroundWorker)sender;

      try
      {
        // The request path comes from GetOpenCommandString. If Connect returns false nothing is
        // read, args.Result stays null, and the completion delegate later receives null.
        if (Connect(GetOpenCommandString(sessionParam), (reqSetting == null) ? new RequestSettings(): reqSetting))
        {
          string responseContent = string.Empty;
          // The object starts with its default values, and any item missing from the reply keeps
          // them.
          SessionInformation sessionInfo = new SessionInformation();
          do
          {
            // Cancellation is checked before each read, so a pending cancel stops before another
            // line is consumed and the run ends as cancelled.
            if (bw.CancellationPending == true)
            {
              args.Cancel = true;
              break;
            }

            // A null or empty line skips parsing on this pass and also ends the loop through the
            // while condition below.
            responseContent = ReadLine();
            if (string.IsNullOrEmpty(responseContent) == false)
            {
              // Reading OK 
              string[] contentArray = responseContent.Split('=');
              // Only lines with exactly one '=' are used. For example, "s.priority:=3" splits into
              // "s.priority:" and "3". A value containing another '=' gives three parts and the
              // line is ignored.
              if (contentArray.Length == 2)
              {// itemName=itemValue
                // Keys are compared exactly, including the trailing colon, so any other key is
                // passed over without effect.
                switch (contentArray[0])
                {
                  case "s.priority:":
                    // int.Parse throws on a non-numeric value. The exception reaches the catch
                    // below and, unless a cancel is pending, is rethrown and delivered through
                    // Except.
                    sessionInfo.Priority = int.Parse(contentArray[1]);
                    break;
                  case "v:":
                    // The video setting is kept as the raw text after '='. For example,
                    // "v:=jpg:320x240" stores "jpg:320x240".
                    sessionInfo.VideoStream = contentArray[1];
                    break;
                }
              }
            }
          }while (string.IsNullOrEmpty(responseContent) == false);

          // Set return value
          args.Result = sessionInfo;
        }
      }
      catch (Exception e)
      {
        // An exception raised while a cancel is pending is treated as part of cancelling, so the
        // caller sees Cancelled rather than Except.
        if (bw.CancellationPending == true)
        {
          args.Cancel = true;
        }
        else
        {
          // Rethrowing lets BackgroundWorker capture the exception into
          // RunWorkerCompletedEventArgs.Error for the completed handler.
          throw e;
        }
      }
      finally
      {
        // This runs on success, failure and cancel alike, so the connection opened by Connect is
        // released however the worker exits.
        Disconnect();
      }
    }




    /// <summary>
    /// Processing after completion of processing of Asynchronous
    /// </summary>
    /// <param name="sender">The object to cause the event</param>
    /// <param name="args">Event Arguments</param>
    private void ChangeSessionWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
    {
      // Cancelled is tested before Error and before Result is read, because
      // RunWorkerCompletedEventArgs.Result throws when the run was cancelled or failed.
      if (args.Cancelled == true)
      {
        // Cancelled and Except are inherited callbacks. The null checks let callers leave them
        // unassigned.
        if (Cancelled != null)
        {
          Cancelled();
        }
        return;
      }
      else if (args.Error != null)
      {
        if (Except != null)
        {
          Except(args.Error);
        }
        return;
      }

      // This is reached only for a normal finish. The result can still be null when Connect
      // returned false.
      if (ChangeSessionCompleted != null)
      {
        ChangeSessionCompleted((SessionInformation)args.Result);
      }
    }
    #endregion CommuAsync

    #region Create command string

    /// <summary>
    /// Builds the session request path by appending only the settings that are set. isFirstParam
    /// decides whether a '&amp;' separator goes before each item.
    /// </summary>
    private string GetOpenCommandString(ControlSessionParameter sessionParam)
    {
      // This is the fixed request prefix, and every query item is appended directly after the '?'.
      string commandStr = "-wvhttp-01-/session.cgi?";

      // The flag stays true until the first item is written, so the query never starts with '&'.
      bool isFirstParam = true;

      // A null parameter yields the bare prefix with no query items. The Start method already
      // refuses null before the worker calls this.
      if (sessionParam != null)
      {
        if (string.IsNullOrEmpty(sessionParam.SessionID) == false)
        {
          commandStr += "s=" + sessionParam.SessionID;
          isFirstParam = false;
        }

        // Only positive priorities are sent; zero and negatives are omitted. The control request
        // differs here, because it also sends zero.
        if (sessionParam.Priority > 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "priority=" + sessionParam.Priority.ToString();
        }

        if (sessionParam.VidType != null)
        {
          // The video item is written only if at least one of its four numbers is positive.
          // Otherwise it is skipped entirely.
          if (sessionParam.VidType.Width > 0 || sessionParam.VidType.Height > 0 || sessionParam.VidType.Q > 0 || sessionParam.VidType.FrameRate > 0)
          {
            if (isFirstParam == false)
            {
              commandStr += "&";
            }
            isFirstParam = false;

            // Each part after "jpg" is added only when positive, with no placeholder for omitted
            // parts. For example, width 320, height 240, Q 50 and frame rate 10 give
            // "v=jpg:320x240:50:10".
            commandStr += "v=jpg";
            if (sessionParam.VidType.Width > 0)
            {
              commandStr += ":" + sessionParam.VidType.Width.ToString();
            }

            if (sessionParam.VidType.Height > 0)
            {
              commandStr += "x" + sessionParam.VidType.Height.ToString();
            }

            if (sessionParam.VidType.Q > 0)
            {
              commandStr += ":" + sessionParam.VidType.Q.ToString();
            }

            if (sessionParam.VidType.FrameRate > 0)
            {
              commandStr += ":" + sessionParam.VidType.FrameRate.ToString();
            }
          }
        }

      }
      // As an example, session ID "abc" and priority 2 with no video give
      // "-wvhttp-01-/session.cgi?s=abc&priority=2".
      return commandStr;
    }

    #endregion
  }


  /// <summary>
  /// Class for related to control communication with Camera, and describes the method of communication control
  /// </summary>
  public class ControlCamera : HttpProtocol
  {
    /// <summary>
    /// Process when command received
    /// </summary>
    /// <param name="cameraParam">Camera setting content</param>
    public delegate void ControlCameraCompletedDelegate(ControlCameraParameter cameraParam);

    /// <summary>
    /// Communication completion event
    /// </summary>
    public ControlCameraCompletedDelegate ControlCameraCompleted;

    /// <summary>
    /// Initiating object
    /// </summary>
    /// <param name="connectionData">Connection setting</param>
    public ControlCamera(ConnectionData connectionData) : base(connectionData)
    {
    }

    #region CommuAsync

    /// <summary>
    /// MEthod for start communication(Asynchronous process)
    /// </summary>
    /// <param name="controlCameraParam">Camera setting information</param>
    /// <returns>Result of Success(True), Fail(False)</returns>
    public bool StartControlCamera(ControlCameraParameter controlCameraParam)
    {
      // Null settings mean the worker uses a default RequestSettings.
      return StartControlCamera(controlCameraParam, null);
    }

    /// <summary>
    /// MEthod for start communication(Asynchronous process)
    /// </summary>
    /// <param name="controlCameraParam">Camera setting information</param>
    /// <param name="requestSetting">Http request setting</param>
    /// <returns>Result of Success(True), Fail(False)</returns>
    public bool StartControlCamera(ControlCameraParameter controlCameraParam, RequestSettings requestSetting)
    {
      // One asynchronous request runs per instance at a time. A busy worker makes this return
      // false and leaves the running request untouched.
      if (backgroundWorker != null && backgroundWorker.IsBusy == true)
      {
        return false;
      }

      // A null parameter is refused here, so GetCommandString in the worker always receives a
      // parameter object.
      if (controlCameraParam == null)
      {
        return false;
      }

      // A fresh worker is created per call, so handler subscriptions stay with the worker they
      // were attached to.
      backgroundWorker = new BackgroundWorker();

      // This flag is required for CancelAsync to be allowed and for CancellationPending to ever
      // become true.
      backgroundWorker.WorkerSupportsCancellation = true;
      backgroundWorker.DoWork += new DoWorkEventHandler(ControlCameraWorker);
      backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ControlCameraWorkerCompleted);

      // The parameter goes at index 0 and the settings at index 1. ControlCameraWorker reads them
      // in the same order.
      backgroundWorker.RunWorkerAsync(new object[] { controlCameraParam, requestSetting });

      // True means only that the worker started. The parsed result arrives through
      // ControlCameraCompleted.
      return true;
    }

    /// <summary>
    /// Processing of Asynchronous
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="args">Event Arguments</param>
    private void ControlCameraWorker(object sender, DoWorkEventArgs args)
    {
      // This runs on a background thread. The parsed settings go back through args.Result and are
      // delivered by ControlCameraWorkerCompleted.
      object[] dataArgs = args.Argument as object[];
      ControlCameraParameter controlCameraParam = dataArgs[0] as ControlCameraParameter;
      RequestSettings reqSetting = dataArgs[1] as RequestSettings;

      BackgroundWorker bw = (BackgroundWorker)sender;

      try
      {
        // This is the same command string that the synchronous call sends. If Connect returns
        // false, Result stays null and the completion delegate receives null.
        if (Connect(GetCommandString(controlCameraParam), (reqSetting == null) ? new RequestSettings(): reqSetting))
        {
          // Read process
          ControlCameraParameter cameraParam = new ControlCameraParameter();
          string readLine = string.Empty;
          // Reading continues until ReadLine returns an empty string, which ends the reply.
          while ((readLine = ReadLine()) != string.Empty)
          {
            // Cancellation is checked after a line has been read, so on cancel that line is
            // dropped and the run ends as cancelled.
            if (bw.CancellationPending == true)
            {
              args.Cancel = true;
              break;
            }

            // Reading OK
            string[] retStrings = readLine.Split(new string[] { "==", ":=" }, StringSplitOptions.RemoveEmptyEntries);

            // Lines are split on "==" or ":=" with empty parts removed, so "c.1.pan:=1500" becomes
            // "c.1.pan" and "1500". A line that does not yield exactly a key and a value is
            // ignored.
            if (retStrings.Length == 2)
            {// Result format itemName=itemValue

              // camera change
              if (retStrings[0].CompareTo("c") == 0)
              {
                // Only the bare key "c" sets ChangeCameraNumber. int.Parse throws on a non-numeric
                // value, and the exception then surfaces through the completed handler unless a
                // cancel is pending.
                cameraParam.ChangeCameraNumber = int.Parse(retStrings[1]);
              }
              // exposure
              else if (retStrings[0].EndsWith("exp"))
              {
                // An unrecognised value leaves Exposure at none.
                switch (retStrings[1])
                {
                  case "auto":
                    cameraParam.Exposure = ControlCameraParameter.ExposureMode.auto;
                    break;
                  case "flickerfree":
                    cameraParam.Exposure = ControlCameraParameter.ExposureMode.flickerfree;
                    break;
                  case "tv":
                    cameraParam.Exposure = ControlCameraParameter.ExposureMode.tv;
                    break;
                  case "manual":
                    cameraParam.Exposure = ControlCameraParameter.ExposureMode.manual;
                    break;
                }

              }
              // exposure AE setting
              else if (retStrings[0].IndexOf("ae.") >= 0)
              {
                // The key tests form one else-if chain tried in order, so a key matched by an
                // earlier test never reaches a later one. Keys containing "ae." are then told
                // apart by their ending; for example, "c.1.ae.shutter" sets AESS.
                if (retStrings[0].EndsWith("autoss"))
                {
                  int autoss = 0;
                  // TryParse leaves the field at its -1 default when the value is not an integer,
                  // so one bad value does not abort the rest of the read.
                  if (int.TryParse(retStrings[1], out autoss) == true)
                  {
                    cameraParam.AEAutoSS = autoss;
                  }
                }
                else if (retStrings[0].EndsWith("shutter"))
                {
                  int shutter = 0;
                  if (int.TryParse(retStrings[1], out shutter) == true)
                  {
                    cameraParam.AESS = shutter;
                  }
                }
                else if (retStrings[0].EndsWith("brightness"))
                {
                  int brightness = 0;
                  if (int.TryParse(retStrings[1], out brightness) == true)
                  {
                    cameraParam.AEBrightness = brightness;
                  }
                }
                else if (retStrings[0].EndsWith("photometry"))
                {
                  // Values other than center, average and spot keep AEPhotometry at none.
                  switch (retStrings[1])
                  {
                    case "center":
                      cameraParam.AEPhotometry = ControlCameraParameter.PhotometryMode.center;
                      break;
                    case "average":
                      cameraParam.AEPhotometry = ControlCameraParameter.PhotometryMode.average;
                      break;
                    case "spot":
                      cameraParam.AEPhotometry = ControlCameraParameter.PhotometryMode.spot;
                      break;
                  }
                }
              }
              // manual
              else if (retStrings[0].IndexOf("me.") >= 0)
              {
                // Keys containing "me." fill the manual exposure fields. For example,
                // "c.1.me.iris:=5" sets MEIris to 5.
                if (retStrings[0].EndsWith("shutter"))
                {
                  int shutter = 0;
                  if (int.TryParse(retStrings[1], out shutter) == true)
                  {
                    cameraParam.MESS = shutter;
                  }
                }
                else if (retStrings[0].EndsWith("iris"))
                {
                  int iris = 0;
                  if (int.TryParse(retStrings[1], out iris) == true)
                  {
                    cameraParam.MEIris = iris;
                  }
                }
                else if (retStrings[0].EndsWith("gain"))
                {
                  int gain = 0;
                  if (int.TryParse(retStrings[1], out gain) == true)
                  {
                    cameraParam.MEGain = gain;
                  }
                }
              }
              // white balance
              else if (retStrings[0].IndexOf("wb") >= 0)
              {
                if (retStrings[0].EndsWith("value"))
                {
                  // The value holds the red and blue gains joined by '-'. For example, "100-200"
                  // gives R 100 and B 200. Any other number of parts leaves both gains unchanged.
                  string[] rgain = retStrings[1].Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                  if (rgain.Length == 2)
                  {
                    int value = 0;
                    // Each gain is parsed on its own, so one half that is not an integer still
                    // lets the other half be stored.
                    if (int.TryParse(rgain[0], out value))
                    {
                      cameraParam.WhiteBlanceRGain = value;
                    }

                    value = 0;
                    if (int.TryParse(rgain[1], out value))
                    {
                      cameraParam.WhiteBlanceBGain = value;
                    }
                  }
                }
                else if (retStrings[0].EndsWith("wb"))
                {
                  // Mode names map one to one onto WhiteBalanceMode members, and an unknown name
                  // leaves none.
                  switch (retStrings[1])
                  {
                    case "auto":
                      cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.auto;
                      break;
                    case "manual":
                      cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.manual;
                      break;
                    case "fluorescent_l":
                      cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.fluorescent_l;
                      break;
                    case "fluorescent_h":
                      cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.fluorescent_h;
                      break;
                    case "fluorescent_w":
                      cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.fluorescent_w;
                      break;
                    case "sodium":
                      cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.sodium;
                      break;
                    case "halogen":
                      cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.halogen;
                      break;
                    case "mercury":
                      cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.mercury;
                      break;
                    case "one_shot":
                      cameraParam.WhiteBlance = ControlCameraParameter.WhiteBalanceMode.one_shot;
                      break;
                  }
                }
              }
              // shade correction
              else if (retStrings[0].IndexOf("shade") >= 0)
              {
                // For example, "c.1.shade.param:=3" sets ShadeParam to 3. A non-integer value
                // leaves it at -1.
                if (retStrings[0].EndsWith("param"))
                {
                  int param = 0;
                  if (int.TryParse(retStrings[1], out param) == true)
                  {
                    cameraParam.ShadeParam = param;
                  }
                }
                else if (retStrings[0].EndsWith("shade"))
                {
                  // Matching is by name only, so the numeric order of ShadeCorrectionMode members,
                  // which puts off before on, has no effect on parsing.
                  switch (retStrings[1])
                  {
                    case "on":
                      cameraParam.Shade = ControlCameraParameter.ShadeCorrectionMode.on;
                      break;
                    case "off":
                      cameraParam.Shade = ControlCameraParameter.ShadeCorrectionMode.off;
                      break;
                    case "auto":
                      cameraParam.Shade = ControlCameraParameter.ShadeCorrectionMode.auto;
                      break;
                    case "center":
                      cameraParam.Shade = ControlCameraParameter.ShadeCorrectionMode.center;
                      break;
                  }
                }
              }
              // defog
              else if (retStrings[0].IndexOf("defog") >= 0)
              {
                // For example, "c.1.defog.param:=2" sets DefogParam to 2. A non-integer value
                // keeps it at -1.
                if (retStrings[0].EndsWith("param"))
                {
                  int param = 0;
                  if (int.TryParse(retStrings[1], out param) == true)
                  {
                    cameraParam.DefogParam = param;
                  }
                }
                else if (retStrings[0].EndsWith("defog"))
                {
                  switch (retStrings[1])
                  {
                    case "on":
                      cameraParam.Defog = ControlCameraParameter.DefogMode.on;
                      break;
                    case "off":
                      cameraParam.Defog = ControlCameraParameter.DefogMode.off;
                      break;
                    case "auto":
                      cameraParam.Defog = ControlCameraParameter.DefogMode.auto;
                      break;
                  }
                }
              }
              // focus
              else if (retStrings[0].IndexOf("focus") >= 0)
              {
                // For example, "c.1.focus.value:=1200" sets FocusValue to 1200.
                if (retStrings[0].EndsWith("value"))
                {
                  int value = 0;
                  if (int.TryParse(retStrings[1], out value) == true)
                  {
                    cameraParam.FocusValue = value;
                  }
                }
                else if (retStrings[0].EndsWith("focus"))
                {
                  // Seven focus names are recognised. Any other value keeps Focus at none.
                  switch (retStrings[1])
                  {
                    case "auto":
                      cameraParam.Focus = ControlCameraParameter.FocusMode.auto;
                      break;
                    case "manual":
                      cameraParam.Focus = ControlCameraParameter.FocusMode.manual;
                      break;
                    case "infinity":
                      cameraParam.Focus = ControlCameraParameter.FocusMode.infinity;
                      break;
                    case "one_shot":
                      cameraParam.Focus = ControlCameraParameter.FocusMode.one_shot;
                      break;
                    case "stop":
                      cameraParam.Focus = ControlCameraParameter.FocusMode.stop;
                      break;
                    case "near":
                      cameraParam.Focus = ControlCameraParameter.FocusMode.near;
                      break;
                    case "far":
                      cameraParam.Focus = ControlCameraParameter.FocusMode.far;
                      break;
                  }
                }
              }
              // pan（Straight setting respectively）
              else if (retStrings[0].EndsWith("pan"))
              {
                // A numeric pan goes to ResultPan, and any other text is kept in ResultPanString.
                // For example, "c.1.pan:=1500" sets ResultPan to 1500 and leaves the string field
                // as it was.
                int pan = 0;
                if (int.TryParse(retStrings[1], out pan) == true)
                {
                  cameraParam.ResultPan = pan;
                }
                else
                {
                  cameraParam.ResultPanString = retStrings[1];
                }
              }
              // tilt （Straight setting respectively）
              else if (retStrings[0].EndsWith("tilt"))
              {
                // Tilt uses the same numeric-or-text split as pan, with int.MinValue and empty
                // string as the untouched defaults.
                int tilt = 0;
                if (int.TryParse(retStrings[1], out tilt) == true)
                {
                  cameraParam.ResultTilt = tilt;
                }
                else
                {
                  cameraParam.ResultTiltString = retStrings[1];
                }
              }
              // zoom（Straight setting respectively）
              else if (retStrings[0].EndsWith("zoom"))
              {
                // Zoom uses the same numeric-or-text split as pan and tilt.
                int zoom = 0;
                if (int.TryParse(retStrings[1], out zoom) == true)
                {
                  cameraParam.ResultZoom = zoom;
                }
                else
                {
                  cameraParam.ResultZoomString = retStrings[1];
                }
              }
              // Limitation of viewing area
              else if (retStrings[0].EndsWith("view.restriction"))
              {
                // Only "on" and "off" are recognised; any other value stays none.
                switch (retStrings[1])
                {
                  case "on":
                    cameraParam.ViewRestriction = ControlCameraParameter.OnOff.on;
                    break;
                  case "off":
                    cameraParam.ViewRestriction = ControlCameraParameter.OnOff.off;
                    break;
                }
              }

              // Acquisition of number of current camera seting
              if (cameraParam.CameraNumber == 0)
              {
                // This runs for every key/value line, matched or not, until a camera number is
                // found. A key such as "c.1.pan" splits on '.' into "c", "1" and "pan" and sets
                // CameraNumber to 1. A bare "c" has one part and is skipped. A non-numeric second
                // part makes int.Parse throw, ending the read with an error. A parsed 0 leaves the
                // field at 0, so later lines are checked again.
                string[] retCAMstring = retStrings[0].Split('.');
                if (retCAMstring.Length >= 2)
                {
                  if (retCAMstring[0].CompareTo("c") == 0)
                  {
                    cameraParam.CameraNumber = int.Parse(retCAMstring[1]);
                  }
                }
              }
            }
          }

          // set Return value
          args.Result = cameraParam;
        }
      }
      catch (Exception e)
      {
        // An exception raised while a cancel is pending is reported as a cancel, not as an error.
        if (bw.CancellationPending == true)
        {
          args.Cancel = true;
        }
        else
        {
          // The rethrown exception becomes RunWorkerCompletedEventArgs.Error and is passed to
          // Except.
          throw e;
        }
      }
      finally
      {
        // The connection is released on every exit path, including cancel and error.
        Disconnect();
      }
    }

    /// <summary>
    /// Processing after completion of processing of Asynchronous
    /// </summary>
    /// <param name="sender">The object to cause the event</param>
    /// <param name="args">Event Arguments</param>
    private void ControlCameraWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
    {
      // Cancelled is checked first because reading Result throws when the run was cancelled or
      // failed.
      if (args.Cancelled == true)
      {
        if (Cancelled != null)
        {
          Cancelled();
        }
        return;
      }
      else if (args.Error != null)
      {
        if (Except != null)
        {
          Except(args.Error);
        }
        return;
      }

      if (ControlCameraCompleted != null)
      {
        // The "as" cast turns a null Result into null without throwing.
        ControlCameraCompleted(args.Result as ControlCameraParameter);
      }
    }

    #endregion CommuAsync

    #region CommuSync
    /// <summary>
    /// This is the blocking variant. It sends the same command on the calling thread and ignores
    /// the reply content.
    /// </summary>
    public bool DoControlCameraSync(ControlCameraParameter controlCameraParam)
    {
      return DoControlCameraSync(controlCameraParam, null);
    }

    /// <summary>
    /// This method does not look at the background worker's busy state, and it reports the outcome
    /// only through its return value.
    /// </summary>
    public bool DoControlCameraSync(ControlCameraParameter controlCameraParam, RequestSettings requestSetting)
    {
      if (controlCameraParam == null)
      {
        return false;
      }

      try
      {
        if (Connect(GetCommandString(controlCameraParam), (requestSetting == null) ? new RequestSettings(): requestSetting))
        {
          // The reply is read and discarded; only whether an exception occurs matters.
          ReadAll();
        }
      }
      catch
      {
        // Any exception, including one from Connect, yields false. The finally block still
        // disconnects.
        return false;
      }
      finally
      {
        Disconnect();
      }
      // True means no exception was thrown. It is also returned when Connect returns false and
      // nothing is read.
      return true;
    }
    #endregion CommuSync

    #region Create command string
    /// <summary>
    /// Builds the control request path, appending each setting only when it differs from the marker
    /// value set by the ControlCameraParameter constructor. isFirstParam inserts '&amp;' only
    /// between items.
    /// </summary>
    private string GetCommandString(ControlCameraParameter controlCameraParam)
    {
      string commandStr = "-wvhttp-01-/control.cgi?";

      bool isFirstParam = true;

      if (controlCameraParam != null)
      {
        if (string.IsNullOrEmpty(controlCameraParam.SessionID) == false)
        {
          commandStr += "s=" + controlCameraParam.SessionID;
          isFirstParam = false;
        }

        // Only positive camera numbers are sent. Zero, the constructor default, is omitted.
        if (controlCameraParam.ChangeCameraNumber > 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "c=" + controlCameraParam.ChangeCameraNumber.ToString();
        }

        // Priority zero is sent, and only negative values such as the -1 default are omitted.
        if (controlCameraParam.Priority >= 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "s.priority=" + controlCameraParam.Priority.ToString();
        }

        if (controlCameraParam.Exposure != ControlCameraParameter.ExposureMode.none)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          // Concatenating an enum writes its member name, so ExposureMode.flickerfree becomes
          // "exp=flickerfree". The none member is never written because of the check above.
          commandStr += "exp=" + controlCameraParam.Exposure;
        }

        if (controlCameraParam.AEAutoSS >= 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "ae.autoss=" + controlCameraParam.AEAutoSS.ToString();
        }

        if (controlCameraParam.AESS >= 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "ae.shutter=" + controlCameraParam.AESS.ToString();
        }

        // Brightness uses int.MinValue as its unset marker, so zero and negative values are still
        // sent.
        if (controlCameraParam.AEBrightness != int.MinValue)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "ae.brightness=" + controlCameraParam.AEBrightness.ToString();
        }

        if (controlCameraParam.AEPhotometry != ControlCameraParameter.PhotometryMode.none)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          // The member name is written as is, for example "ae.photometry=spot".
          commandStr += "ae.photometry=" + controlCameraParam.AEPhotometry;
        }

        if (controlCameraParam.MESS >= 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "me.shutter=" + controlCameraParam.MESS.ToString();
        }

        if (controlCameraParam.MEIris >= 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "me.iris=" + controlCameraParam.MEIris.ToString();
        }

        if (controlCameraParam.MEGain >= 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "me.gain=" + controlCameraParam.MEGain.ToString();
        }

        if (controlCameraParam.WhiteBlance != ControlCameraParameter.WhiteBalanceMode.none)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          // Member names go out unchanged, underscores included, for example "wb=fluorescent_l".
          // This is the same text the parser matches on the way back.
          commandStr += "wb=" + controlCameraParam.WhiteBlance;
        }

        // The gain pair is sent only when both gains are set. For example, R 100 and B 200 give
        // "wb.value=100-200", the same form the parser splits on '-'.
        if (controlCameraParam.WhiteBlanceRGain >= 0 && controlCameraParam.WhiteBlanceBGain >= 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "wb.value=" + controlCameraParam.WhiteBlanceRGain.ToString()
                      + "-" + controlCameraParam.WhiteBlanceBGain.ToString();
        }

        if (controlCameraParam.Shade != ControlCameraParameter.ShadeCorrectionMode.none)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "shade=" + controlCameraParam.Shade;
        }

        if (controlCameraParam.ShadeParam >= 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "shade.param=" + controlCameraParam.ShadeParam.ToString();
        }

        if (controlCameraParam.Defog != ControlCameraParameter.DefogMode.none)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "defog=" + controlCameraParam.Defog;
        }

        if (controlCameraParam.DefogParam >= 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "defog.param=" + controlCameraParam.DefogParam.ToString();
        }

        if (controlCameraParam.Focus != ControlCameraParameter.FocusMode.none)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "focus=" + controlCameraParam.Focus;
        }

        if (controlCameraParam.FocusValue >= 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "focus.value=" + controlCameraParam.FocusValue.ToString();
        }

        if (string.IsNullOrEmpty(controlCameraParam.Pan) == false)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          // Pan, tilt and zoom are appended exactly as given, with no encoding or range check in
          // this method.
          commandStr += "pan=" + controlCameraParam.Pan;
        }

        if (string.IsNullOrEmpty(controlCameraParam.Tilt) == false)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "tilt=" + controlCameraParam.Tilt;
        }

        if (string.IsNullOrEmpty(controlCameraParam.Zoom) == false)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "zoom=" + controlCameraParam.Zoom;
        }

        if (controlCameraParam.ViewRestriction != ControlCameraParameter.OnOff.none)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          // ViewRestriction writes "on" or "off" by member name, and none is skipped.
          commandStr += "view.restriction=" + controlCameraParam.ViewRestriction;
        }

        // r.meta and r.restart are sent only when positive. The constructor sets both to 0, which
        // keeps them out of the request by default.
        if (controlCameraParam.RMeta > 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "r.meta=" + controlCameraParam.RMeta.ToString();
        }

        if (controlCameraParam.RRestart > 0)
        {
          if (isFirstParam == false)
          {
            commandStr += "&";
          }
          isFirstParam = false;
          commandStr += "r.restart=" + controlCameraParam.RRestart.ToString();
        }

      }
      // As an example, session ID "abc", priority 0 and Exposure auto, with everything else at its
      // defaults, give "-wvhttp-01-/control.cgi?s=abc&s.priority=0&exp=auto".
      return commandStr;
    }
    #endregion
  }

  #region Structure

  /// <summary>
  /// Class of camera setting information
  /// </summary>
  public class ControlCameraParameter
  {
    #region ControlParam
    /// <summary>
    /// Session ID
    /// </summary>
    public string SessionID { get; set; }

    /// <summary>
    /// Camera number
    /// </summary>
    public int CameraNumber { get; set; }

    /// <summary>
    /// change camera number
    /// </summary>
    public int ChangeCameraNumber { get; set; }

    /// <summary>
    /// Priority
    /// </summary>
    public int Priority { get; set; }
    #endregion  ControlParam

    #region ExposureParam
    /// <summary>
    /// Exposure mode
    /// </summary>
    public ExposureMode Exposure { get; set; }
    /// <summary>
    /// none is -1, so auto starts at 0. none marks "not set" and is skipped when building the
    /// request.
    /// </summary>
    public enum ExposureMode
    {
      none = -1,
      auto,
      flickerfree,
      tv,
      manual
    }

    /// <summary>
    /// Auto exposure maximum value
    /// </summary>
    public int AEAutoSS { get; set; }

    /// <summary>
    /// AE shutter
    /// </summary>
    public int AESS { get; set; }

    /// <summary>
    /// Aotu adjust value of brightness
    /// </summary>
    public int AEBrightness { get; set; }

    /// <summary>
    /// AE light measurement
    /// </summary>
    public PhotometryMode AEPhotometry { get; set; }
    /// <summary>
    /// none marks an unset photometry mode, and the other members are written by name.
    /// </summary>
    public enum PhotometryMode
    {
      none = -1,
      center,
      average,
      spot
    }
    #endregion ExposureParam

    #region ManualExposureParam
    /// <summary>
    /// Manual Exposure Shutter
    /// </summary>
    public int MESS { get; set; }

    /// <summary>
    /// Manual Exposure Iris
    /// </summary>
    public int MEIris { get; set; }

    /// <summary>
    /// Manual Exposuer Gain
    /// </summary>
    public int MEGain { get; set; }

    #endregion ManualExposureParam

    #region WhiteBalanceParam
    /// <summary>
    /// White balance
    /// </summary>
    public WhiteBalanceMode WhiteBlance { get; set; }

    /// <summary>
    /// Member names must match the reply text exactly, because the parser maps each reply string to
    /// the member with the same name.
    /// </summary>
    public enum WhiteBalanceMode
    {
      none = -1,
      auto,
      manual,
      fluorescent_l,
      fluorescent_h,
      fluorescent_w,
      sodium,
      halogen,
      mercury,
      one_shot
    }

    /// <summary>
    /// Manul adjust value of red gain
    /// </summary>
    public int WhiteBlanceRGain { get; set; }

    /// <summary>
    /// Manul adjust value of blue gain
    /// </summary>
    public int WhiteBlanceBGain { get; set; }
    #endregion WhiteBalanceParam

    #region ShadeCorrectionsParam
    /// <summary>
    /// Shade correction
    /// </summary>
    public ShadeCorrectionMode Shade { get; set; }
    /// <summary>
    /// off comes before on here, unlike OnOff, so the two enums do not share numeric values. Only
    /// names are used in requests and parsing.
    /// </summary>
    public enum ShadeCorrectionMode
    {
      none = -1,
      off,
      on,
      auto,
      center
    }
    /// <summary>
    /// Used for ViewRestriction, where none keeps the item out of the request.
    /// </summary>
    public enum OnOff
    {
      none = -1,
      on,
      off
    }

    /// <summary>
    /// Parameter of shade correction
    /// </summary>
    public int ShadeParam { get; set; }

    #endregion ShadeCorrectionsParam

    #region DefogParam
    /// <summary>
    /// Defog mode
    /// </summary>
    public DefogMode Defog { get; set; }
    /// <summary>
    /// none keeps defog out of the request. The parser sets only off, on or auto.
    /// </summary>
    public enum DefogMode
    {
      none = -1,
      off,
      on,
      auto
    }

    /// <summary>
    /// Parameter of defog
    /// </summary>
    public int DefogParam { get; set; }
    #endregion DefogParam

    /// <summary>
    /// Image stabilizer type
    /// </summary>
    public enum ISType
    {
      /// <summary>
      /// none at -1 follows the same not-set convention as the other enums.
      /// </summary>
      none = -1,
      off,
      on1,
      on2
    }

    #region FocusParam
    /// <summary>
    /// Focuse mode
    /// </summary>
    public FocusMode Focus { get; set; }
    /// <summary>
    /// Every member except none is written by name into "focus=".
    /// </summary>
    public enum FocusMode
    {
      none = -1,
      auto,
      manual,
      infinity,
      one_shot,
      stop,
      near,
      far
    }

    /// <summary>
    /// Setting value of focus value
    /// </summary>
    public int FocusValue { get; set; }

    #endregion  FocusParam

    #region PTZParam
    /// <summary>
    /// PAN moving
    /// </summary>
    public string Pan { get; set; }

    /// <summary>
    /// Tilt moving
    /// </summary>
    public string Tilt { get; set; }

    /// <summary>
    /// Zoom moving
    /// </summary>
    public string Zoom { get; set; }
    #endregion PTZParam

    /// <summary>
    /// PAN result（Not specified when int minimum）
    /// </summary>
    public int ResultPan { get; set; }

    /// <summary>
    /// PAN result string（Not specified when empty）
    /// </summary>
    public string ResultPanString { get; set; }

    /// <summary>
    /// TIlt result（Not specified when int minimum）
    /// </summary>
    public int ResultTilt { get; set; }

    /// <summary>
    /// TIlt result string（Not specified when empty）
    /// </summary>
    public string ResultTiltString { get; set; }

    /// <summary>
    /// Zoom result（Not specified when int minimum）
    /// </summary>
    public int ResultZoom { get; set; }

    /// <summary>
    /// Zoom result string（Not specified when empty）
    /// </summary>
    public string ResultZoomString { get; set; }

    /// <summary>
    /// Viewing area flag
    /// </summary>
    public OnOff ViewRestriction { get; set; }

    /// <summary>
    /// To acquire the image type.
    /// </summary>
    public int RMeta { get; set; }

    /// <summary>
    /// To acquire the moving image length.
    /// </summary>
    public int RRestart { get; set; }

     /// <summary>
    /// Initiating object
    /// </summary>
    public ControlCameraParameter()
    {
      // Each field starts at its "not set" marker, which GetCommandString tests to decide what to
      // omit. Changing a default therefore changes which items are sent.
      SessionID = string.Empty;
      // CameraNumber 0 lets the worker fill it from the first "c.N." key in the reply.
      CameraNumber = 0;
      ChangeCameraNumber = 0;
      // -1 keeps priority out of the control request, because zero would be sent.
      Priority = -1;
      Exposure = ExposureMode.none;
      AEAutoSS = -1;
      AESS = -1;
      // int.MinValue is used rather than -1 because GetCommandString sends every other brightness
      // value, negative ones included.
      AEBrightness = int.MinValue;
      AEPhotometry = PhotometryMode.none;
      MESS = -1;
      MEIris = -1;
      MEGain =  -1;
      WhiteBlance = WhiteBalanceMode.none;
      // Both gains must be moved off -1 for wb.value to be sent.
      WhiteBlanceRGain = -1;
      WhiteBlanceBGain = -1;
      Shade = ShadeCorrectionMode.none;
      ShadeParam = -1;
      Defog = DefogMode.none;
      DefogParam = -1;
      Focus = FocusMode.none;
      FocusValue = -1;
      // Empty pan, tilt and zoom strings are left out of the request.
      Pan = string.Empty;
      Tilt = string.Empty;
      Zoom = string.Empty;
      // int.MinValue marks that no numeric pan came back. The parser replaces it only on a numeric
      // reply.
      ResultPan = int.MinValue;
      ResultPanString = string.Empty;
      ResultTilt = int.MinValue;
      ResultTiltString = string.Empty;
      ResultZoom = int.MinValue;
      ResultZoomString = string.Empty;
      ViewRestriction = OnOff.none;
      // Zero keeps r.meta and r.restart out of the request, because only positive values are sent.
      RMeta = 0;
      RRestart = 0;
    }
  }
  #endregion
}
