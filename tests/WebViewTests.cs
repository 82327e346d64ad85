/*
 * Tests the library's session, camera control, information stream, video, admin setting and file
 * classes against a CameraStandIn bound to a free loopback port and serving a temporary folder.
 * xUnit builds a new fixture for each test through the constructor and removes it in Dispose, so
 * every test starts with the same two files and a fresh server. The library reports results
 * through callback properties, and the Wait helper turns each of them into a blocking call with a
 * ten-second limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVData;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Stubs;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>The library's protocol classes against the camera stand-in.</summary>
    public class WebViewTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps fixtures that run at the same time apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "webview-" + Guid.NewGuid().ToString("N"));
        private readonly CameraStandIn camera;
        private readonly ConnectionData connection;
        /// <summary>
        /// Two small byte arrays of five and six bytes; the folder's files hold them and later
        /// assertions compare downloaded data and the listed size "5" with them.
        /// </summary>
        private readonly byte[][] frames = { new byte[] { 0xFF, 0xD8, 1, 0xFF, 0xD9 }, new byte[] { 0xFF, 0xD8, 2, 2, 0xFF, 0xD9 } };

        public WebViewTests()
        {
            // The info and video streams keep their connections open beside the requests.
            ServicePointManager.DefaultConnectionLimit = 16;
            Directory.CreateDirectory(folder);
            // The still image is expected to equal the first file, and the stream to begin with
            // the second.
            File.WriteAllBytes(Path.Combine(folder, "E0000000001_20240105103015.jpg"), frames[0]);
            File.WriteAllBytes(Path.Combine(folder, "E0000000002_20240105103016.jpg"), frames[1]);
            // Binding port 0 lets the system pick a free port; stopping the probe releases it so
            // CameraStandIn can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            camera = new CameraStandIn(port, folder, "root", "secret", "HW1");
            // The credentials must match those given to the camera, and the host name carries the
            // chosen port.
            connection = new ConnectionData((ConnectionData)null) { HostName = "127.0.0.1:" + port, UserName = "root", Password = "secret" };
        }

        public void Dispose()
        {
            // The server is shut down before its folder and contents are deleted recursively.
            camera.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The start action gets a setter; the library's callback stores the value and signals the
        /// event, and if nothing arrives within ten seconds the test fails with "no answer".
        /// </summary>
        private static T Wait<T>(Action<Action<T>> start)
        {
            T result = default(T);
            var done = new ManualResetEvent(false);
            start(r => { result = r; done.Set(); });
            Assert.True(done.WaitOne(10000), "no answer");
            return result;
        }

        private WVHttpManager Open()
        {
            var manager = new WVHttpManager(connection, true);
            // The completion handler is set before OpenCameraServer is called, so an early answer
            // is not lost.
            Wait<bool>(set => { manager.OpenCameraServerCompleted = () => set(true); Assert.True(manager.OpenCameraServer(new ControlSessionParameter())); });
            Assert.NotEqual(string.Empty, manager.SessionID);
            return manager;
        }

        [Fact]
        public void SessionControlRightCameraControlInformationAndVideo()
        {
            // Two separate sessions let the tests check that only one can hold the control right.
            WVHttpManager first = Open(), second = Open();

            // Camera information comes as a stream; each change brings a new part.
            var info = new List<object[]>();
            var changed = new AutoResetEvent(false);
            // The handler runs on the stream's thread, hence the lock around the shared list.
            first.GetCameraInformationStreamCompleted = i =>
            {
                CameraInformation.CameraOperator[] operators;
                // The returned array follows the order of the requested names, converted to the
                // given types.
                lock (info) { info.Add(i.GetLastCameraInformationArray(new[] { "s.control", "c.1.pan", "c.1.tilt", "c.1.zoom" }, new[] { typeof(string), typeof(int), typeof(int), typeof(int) }, out operators)); }
                changed.Set();
            };
            Assert.True(first.StartGetCameraInformation(new[] { "s.control", "c.1" }, CameraInformation.CameraInformationType.Stream, -1));
            Assert.True(changed.WaitOne(10000));
            // Before any claim the camera reports control disabled, pan 0, tilt 0 and zoom 6000.
            Assert.Equal(new object[] { "disabled", 0, 0, 6000 }, info.Last());

            // One holder of the control right at a time; only the holder controls the camera.
            Assert.Equal("enabled", Wait<string>(set => { first.ClaimCameraControlRightCompleted = r => set(r); first.ClaimCameraControlRight(); }));
            Assert.Equal("disabled", Wait<string>(set => { second.ClaimCameraControlRightCompleted = r => set(r); second.ClaimCameraControlRight(); }));
            // A camera command from a session without the right fails and reaches
            // ControlCameraExcept as a WebException.
            Assert.IsType<WebException>(Wait<Exception>(set => { second.ControlCameraExcept = e => set(e); second.ControlCamera(new ControlCameraParameter { Pan = "100" }); }));

            // Pan/tilt/zoom move within the limits info.cgi reports; shade/defog go and come back too.
            ControlCameraParameter result = Wait<ControlCameraParameter>(set =>
            {
                first.ControlCameraCompleted = p => set(p);
                first.ControlCamera(new ControlCameraParameter { Pan = "5000", Tilt = "-20000", Zoom = "1000", Shade = ControlCameraParameter.ShadeCorrectionMode.center, ShadeParam = 9, Defog = ControlCameraParameter.DefogMode.auto, DefogParam = 4 });
            });
            // Pan and zoom come back as sent, while the requested tilt of -20000 comes back as
            // -9000.
            Assert.Equal(new[] { 5000, -9000, 1000 }, new[] { result.ResultPan, result.ResultTilt, result.ResultZoom });
            Assert.Equal(ControlCameraParameter.ShadeCorrectionMode.center, result.Shade);
            // The shade level comes back as 6 although 9 was sent.
            Assert.Equal(6, result.ShadeParam);
            Assert.Equal(ControlCameraParameter.DefogMode.auto, result.Defog);
            Assert.Equal(4, result.DefogParam);
            // A relative move: +50% of half the 1000 wide view.
            Assert.Equal(5250, Wait<ControlCameraParameter>(set => { first.ControlCameraCompleted = p => set(p); first.ControlCamera(new ControlCameraParameter { Pan = "v+50" }); }).ResultPan);
            // The stream may bring several parts before the final state, so this polls for up to
            // ten seconds, waiting at most one second for each new part.
            for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end && !info.Last().SequenceEqual(new object[] { "enabled", 5250, -9000, 1000 }); changed.WaitOne(1000)) { }
            Assert.Equal(new object[] { "enabled", 5250, -9000, 1000 }, info.Last());
            // A raw handler added now gets the next part alone, not the parts read before it.
            string raw = Wait<string>(set => { first.GetCameraInformationRawStreamCompleted = r => set(r); first.ControlCamera(new ControlCameraParameter { Zoom = "2000" }); });
            // Exactly one timestamp line shows the raw text is a single part.
            Assert.Single(raw.Split('\n'), l => l.StartsWith("timestamp="));
            // The stream is stopped before the right is yielded.
            first.StopGetCameraInformationStream();

            // After a yield the other client gets the right.
            Wait<bool>(set => { first.YieldCameraControlRightCompleted = () => set(true); first.YieldCameraControlRight(); });
            Assert.Equal("enabled", Wait<string>(set => { second.ClaimCameraControlRightCompleted = r => set(r); second.ClaimCameraControlRight(); }));

            // A still image, then a one-second stream of the folder's JPEGs in turn.
            byte[] image = Wait<byte[]>(set => { first.GetVideoImageCompleted = (n, data) => set(data); first.GetVideoImage(new VideoImageParameter()); });
            Assert.Equal(frames[0], image);
            var received = new List<byte[]>();
            // The frame handler is set before the stream starts, so the first frame is kept.
            first.ReceiveVideoStreamImageCompleted = data => received.Add(data);
            Wait<bool>(set => { first.ReceiveVideoStreamCompleted = () => set(true); first.StartReceiveVideoStream(new VideoStreamParameter { Duration = 1 }); });
            // At least three frames in one second means the sequence wrapped past both files,
            // second file first.
            Assert.True(received.Count >= 3);
            Assert.Equal(frames[1], received[0]);
            Assert.Equal(frames[0], received[1]);

            // Both sessions are closed, and each close must report success.
            Assert.True(first.CloseCameraServer());
            Assert.True(second.CloseCameraServer());
        }

        [Fact]
        public void AdminSettingIsWrittenAndReadBack()
        {
            var admin = new AdminSetManager(connection, true);
            AdminSetManager.Code code = Wait<AdminSetManager.Code>(set => { admin.SetCompleted = (c, items, values) => set(c); admin.Set(new[] { "db20-0", "db21-0" }, new[] { "1", "12.5 %" }); });
            Assert.Equal(AdminSetManager.Code.Ok, code);
            // The item db99-0 was never set and comes back as null; if the call fails the result
            // is null, so the comparison fails.
            string[] read = Wait<string[]>(set => { admin.GetCompleted = (c, items, values) => set(c == AdminSetManager.Code.Ok ? values : null); admin.Get(new[] { "db20-0", "db21-0", "db99-0" }); });
            Assert.Equal(new[] { "1", "12.5 %", null }, read);
        }

        [Fact]
        public void FilesAreListedFetchedAndDeleted()
        {
            const string name = "E0000000001_20240105103015.jpg";
            FileProperty[] list = Wait<FileProperty[]>(set => { var l = new FileList(connection); l.FileListCompleted = r => set(r); l.StartFileList("/"); });
            FileProperty file = Assert.Single(list, f => f.FileName == name);
            // The size is reported as the string "5", the length of the first file.
            Assert.Equal(new object[] { false, "5" }, new object[] { file.IsDirectory, file.FileSize });

            Assert.Equal(frames[0], Wait<byte[]>(set => { var g = new FileDataGet(connection); g.FileDataGetCompleted = r => set(r); g.StartFileDataGet("/" + name); }));

            Wait<bool>(set => { var d = new FileDelete(connection); d.FileDeleteCompleted = () => set(true); d.StartFileDelete("/" + name); });
            // Deleting through the library removes the file from the folder on disk.
            Assert.False(File.Exists(Path.Combine(folder, name)));
            // Deleting the same file a second time fails, and the error arrives through Except as
            // a WebException.
            Assert.IsType<WebException>(Wait<Exception>(set => { var d = new FileDelete(connection); d.Except = e => set(e); d.StartFileDelete("/" + name); }));
        }
    }
}
