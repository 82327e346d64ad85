/*
 * Opens one camera session from the host, user and password on the command line, and wires the
 * library's panel and video controls to it in both directions. Panel actions reach the manager
 * through delegates that are assigned to it. The manager's completion callbacks feed the panel,
 * the video control and this page. When the application exits, both streams are stopped and then
 * the session is closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;

namespace CameraViewer
{
    /// <summary>
    /// Hosts the library's CameraControl and VideoControl on one camera session.
    /// Command line: CameraViewer.exe host[:port] user password
    /// </summary>
    public partial class CameraPage : Page
    {
        private WVHttpManager manager;
        private bool isCamTypeSet;

        public CameraPage()
        {
            InitializeComponent();

            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so three user arguments give a length of four.
            if (args.Length < 4)
            {
                MessageBox.Show("CameraViewer.exe host[:port] user password", Title);
                Application.Current.Shutdown();
                // Shutdown does not end the constructor, so this return keeps the wiring below
                // from running, and the manager stays null.
                return;
            }
            // The information and video streams each keep a connection open (as the program does, app.xaml.cs).
            System.Net.ServicePointManager.DefaultConnectionLimit = 16;
            // A host written as host:port is passed whole as HostName.
            manager = new WVHttpManager(new ConnectionData((ConnectionData)null) { HostName = args[1], UserName = args[2], Password = args[3] }, true);

            // Panel -> camera
            camera.MsgBoxEx = new MessageBoxEx();
            camera.CtrlCamera = manager.ControlCamera;
            camera.ClaimControlRight = manager.ClaimCameraControlRight;
            camera.YieldControlRight = manager.YieldCameraControlRight;
            camera.ChangeSession = manager.ChangeSession;
            camera.ScreenLock = video.ScreenLock;
            camera.ScreenResize = video.ScreenResize;
            video.ControlCamera = manager.ControlCamera;
            video.PreviewMouseWheel += camera.OnPreviewMouseWheel;
            video.GotKeyboardFocus += video.OnGotKeyboardFocus;

            // Camera -> panel
            manager.ClaimCameraControlRightCompleted = camera.ClaimControlRightCompleted;
            manager.ControlRightExcept = camera.ControlRightExcept;
            manager.ControlCameraCompleted = camera.ControlCameraCompleted;
            manager.ChangeSessionCompleted = camera.ChangeSessionCompleted;
            manager.GetCameraInformationStreamCompleted = CameraInformationCompleted;
            manager.ReceiveVideoStreamImageCompleted = video.VideoImageCompleted;
            // The message box is run on the page's Dispatcher, so this callback works whatever
            // thread raises it.
            manager.ControlSessionExcept = ex => Dispatcher.Invoke(new Action(() => MessageBox.Show(ex.Message, Title)));

            // Once the session is open, the camera information and the video run as streams.
            manager.OpenCameraServerCompleted = () =>
            {
                manager.StartGetCameraInformation(null, CameraInformation.CameraInformationType.Stream, -1);
                manager.StartReceiveVideoStream(new VideoStreamParameter());
            };
            // The session is opened asking for 320×240 video.
            manager.OpenCameraServer(new ControlSessionParameter { VidType = new VideoType { Width = 320, Height = 240 } });

            Application.Current.Exit += (s, e) =>
            {
                // The streams are stopped before the session is closed, the reverse of the order
                // in which they were started.
                manager.StopReceiveVideoStream();
                manager.StopGetCameraInformationStream();
                manager.CloseCameraServer();
            };
        }

        private void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // The camera type decides once which parts of the panel are shown.
            if (!isCamTypeSet)
            {
                CameraInformation.CameraOperator op;
                ConnectionData.CameraType type = ConnectionData.CameraType.None;
                // A camera that reports c.1.pan counts as supporting PTZ, and one that reports
                // c.1.focus counts as supporting focus. The flags are combined, so a camera with
                // both items gets SupportPTZ | SupportFocus.
                if (cameraInfo.GetLastCameraInformation("c.1.pan", typeof(int), out op) != null) type |= ConnectionData.CameraType.SupportPTZ;
                if (cameraInfo.GetLastCameraInformation("c.1.focus", typeof(string), out op) != null) type |= ConnectionData.CameraType.SupportFocus;
                // Dispatcher.Invoke blocks until the panel has the type, and only then is the flag
                // set.
                Dispatcher.Invoke(new Action(() => camera.CamType = type));
                isCamTypeSet = true;
            }
            // Every update, including the first one, is passed on to both controls.
            camera.CameraInformationCompleted(cameraInfo);
            video.CameraInformationCompleted(cameraInfo);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The video goes under the panel's viewer rectangle, between the pan and tilt bars.
            Point p = ((FrameworkElement)camera.FindName("Control_Rectangle_ViewerBase")).TranslatePoint(new Point(0, 0), GridForFloatingWindow);
            video.Margin = new Thickness(p.X, p.Y, 0, 0);
            camera.SetAdminControlFirstStatus(false);
        }

        private void Page_KeyDown(object sender, KeyEventArgs e)
        {
            video.OnKeyDown(sender, e);
        }

        private void Page_KeyUp(object sender, KeyEventArgs e)
        {
            video.OnKeyUp(sender, e);
        }
    }
}
