using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Network;
using Selnevel.RecordedVideoUtility.Network.WVData;
using Selnevel.RecordedVideoUtility.Network.WVHttp;
using Selnevel.Stubs;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>
    /// The camera operations the program uses, through CameraCommunicator as MainWindow calls it,
    /// against the stand-in camera on a loopback port and a temporary recordings folder.
    /// </summary>
    public class CameraCommunicatorTests : IDisposable
    {
        private const string USER = "root";
        private const string PASSWORD = "camera-pw";
        /// <summary>
        /// A unique name under the temp folder for each instance, so no two tests share recordings.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        private readonly CameraStandIn camera;
        private readonly int port;

        public CameraCommunicatorTests()
        {
            Directory.CreateDirectory(folder);
            foreach (string name in new[] {
                "E0000000001_20240105103015.jpg", "E0000000002_20240105103016.jpg", "E0000000003_20240105113000.jpg",
                "E0000000004_20240105103017.mov", "M0000000005_20240105103015.jpg",
                "R0000000006_20240105090000.jpg", "R0000000007_20240105100000.jpg", "R0000000008_20240106100000.jpg" })
            {
                File.WriteAllBytes(Path.Combine(folder, name), Content(name));
            }
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            camera = new CameraStandIn(port, folder, USER, PASSWORD, SupportedHardwareID);
        }

        public void Dispose()
        {
            camera.Dispose();
            Directory.Delete(folder, true);
        }

        private const string SupportedHardwareID = "3A01";

        /// <summary>
        /// The test clip for a .mov recording; small distinct bytes for a JPEG (their content is not
        /// parsed on these paths), so the order of a range can be told.
        /// </summary>
        private static byte[] Content(string name)
        {
            // A .mov gets the real clip from the Data folder next to the test binaries; the JPEG
            // recordings below are only wrapped name bytes.
            if (name.EndsWith(".mov"))
            {
                return File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "H264Clip.mov"));
            }
            // FF D8 and FF D9 are the JPEG start and end markers, and the embedded name makes
            // every body distinct; for example, E0000000002_20240105103016.jpg gives 2 + 30 + 2 =
            // 34 bytes.
            return new byte[] { 0xFF, 0xD8 }.Concat(Encoding.ASCII.GetBytes(name)).Concat(new byte[] { 0xFF, 0xD9 }).ToArray();
        }

        private CameraCommunicator NewCommunicator(string password = PASSWORD)
        {
            // Only the wrong-password check passes its own password; the host string carries the
            // probed port.
            return new CameraCommunicator(new ConnectionData((ConnectionData)null) { HostName = "127.0.0.1:" + port, UserName = USER, Password = password });
        }

        private static DateTime Gmt(string yyyyMMddHHmmss)
        {
            return DateTime.ParseExact(yyyyMMddHHmmss, "yyyyMMddHHmmss", null);
        }

        [Fact]
        public void ConnectLocksOneClientKeepsTheSessionAndReadsTheOffset()
        {
            CameraCommunicator first = NewCommunicator();
            Assert.Equal(Exmem.ErrorCode.CODE_NORMAL, first.LockExMem());
            Assert.True(first.SendAck());
            Assert.True(first.CheckSession());
            // The change is made after connecting, so the expected -5.0 shows that the offset is
            // fetched when it is asked for, not kept from connect time.
            camera.AdminSettings["bc00"] = "-5";
            Assert.Equal(-5.0, first.GetGMTOffset());

            // a second program while the first holds the lock
            CameraCommunicator second = NewCommunicator();
            Assert.Equal(Exmem.ErrorCode.CODE_ERROR_204, second.LockExMem());
            second.UnlockExMem();

            first.UnlockExMem();
            // After UnlockExMem the first session is expected to be gone, and the released lock
            // lets a third client lock at once.
            Assert.False(first.CheckSession());
            CameraCommunicator third = NewCommunicator();
            Assert.Equal(Exmem.ErrorCode.CODE_NORMAL, third.LockExMem());
            third.UnlockExMem();

            WebException denied = Assert.Throws<WebException>(() => NewCommunicator("wrong").LockExMem());
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)denied.Response).StatusCode);

            // A hardware ID other than the supported 3A01 is expected to be refused with
            // CODE_ERROR_HWID.
            camera.HardwareID = "0000";
            Assert.Equal(Exmem.ErrorCode.CODE_ERROR_HWID, NewCommunicator().LockExMem());
        }

        [Fact]
        public async Task ListsFetchesAndDeletesRecordings()
        {
            CameraCommunicator communicator = NewCommunicator();
            Assert.Equal(Exmem.ErrorCode.CODE_NORMAL, communicator.LockExMem());

            List<string> exmemList;
            Assert.Equal(Exmem.ErrorCode.CODE_NORMAL, communicator.GetFileListExMem(out exmemList));
            // Only the R recordings are internal memory, and they are listed by date: R6 at 09:00
            // and R7 at 10:00 on the 5th, then R8 at 10:00 on the 6th.
            Assert.Equal(new[] { "R0000000006 JPEG 20240105090000 0", "R0000000007 JPEG 20240105100000 0", "R0000000008 JPEG 20240106100000 0" }, exmemList);
            Assert.Equal(Exmem.ErrorCode.CODE_NORMAL, communicator.GetFileListExMem(out exmemList, Gmt("20240105093000"), Gmt("20240106000000")));
            Assert.Equal(new[] { "R0000000007 JPEG 20240105100000 0" }, exmemList);

            // The list is sorted by date, so the .mov E4 at 10:30:17 comes before E3 at 11:30:00
            // and carries codec H264; M5 has the same time as E1 but a different type letter, so
            // it is left out.
            Assert.Equal(new[] { "E0000000001 JPEG 20240105103015 0", "E0000000002 JPEG 20240105103016 0", "E0000000004 H264 20240105103017 0", "E0000000003 JPEG 20240105113000 0" },
                communicator.GetExFileList(new ExFileParameter { type = ExFileParameter.ExFileType.E }));
            // The range 10:30:16 to 11:00:00 keeps E2, which sits on the lower bound, and E4; E1
            // is one second early and E3 is too late.
            Assert.Equal(new[] { "E0000000002 JPEG 20240105103016 0", "E0000000004 H264 20240105103017 0" },
                communicator.GetExFileList(new ExFileParameter { type = ExFileParameter.ExFileType.E, fromDate = Gmt("20240105103016"), toDate = Gmt("20240105110000") }));

            byte[] data = null;
            Assert.Equal(CameraCommunicator.GetRecordFileDataResult.Success, communicator.GetRecordFileData(BaseMovieData.RecType.EVNT, BaseMovieData.CodecType.JPEG, "E0000000002", ref data));
            Assert.Equal(Content("E0000000002_20240105103016.jpg"), data);
            Assert.Equal(CameraCommunicator.GetRecordFileDataResult.Success, communicator.GetRecordFileData(BaseMovieData.RecType.EVNT, BaseMovieData.CodecType.H264, "E0000000004", ref data));
            Assert.Equal(Content("E0000000004_20240105103017.mov"), data);
            // RecType.STRM with an R ID is expected to return the internal-memory JPEG.
            Assert.Equal(CameraCommunicator.GetRecordFileDataResult.Success, communicator.GetRecordFileData(BaseMovieData.RecType.STRM, BaseMovieData.CodecType.JPEG, "R0000000007", ref data));
            Assert.Equal(Content("R0000000007_20240105100000.jpg"), data);

            List<byte[]> range = null;
            int count = 0;
            // Starting at E1, the range 10:00:00 to 10:30:16 holds E1 and E2; M5 at 10:30:15 is a
            // different type, so count is 2 and the bodies come back in date order.
            Assert.Equal(CameraCommunicator.GetRecordFileDataResult.Success, communicator.GetRecordFileData(BaseMovieData.RecType.EVNT, BaseMovieData.CodecType.JPEG,
                Gmt("20240105100000"), Gmt("20240105103016"), "E0000000001", ref range, null, ref count));
            Assert.Equal(2, count);
            Assert.Equal(new[] { Content("E0000000001_20240105103015.jpg"), Content("E0000000002_20240105103016.jpg") }, range);

            Assert.True(communicator.DeleteFile(BaseMovieData.RecType.EVNT, "E0000000003"));
            // The range 10:30:15 to 10:30:16 deletes E1 and E2, but not E4 at :17 and not M5,
            // which is a different type.
            Assert.True(communicator.DeleteFile(BaseMovieData.RecType.EVNT, Gmt("20240105103015"), Gmt("20240105103016")));
            Assert.True(communicator.DeleteFile(BaseMovieData.RecType.STRM, "R0000000006"));
            // Only R7 falls in this range; R8 is on the next day, and R6 was already deleted by
            // ID.
            Assert.True(communicator.DeleteFile(BaseMovieData.RecType.STRM, Gmt("20240105100000"), Gmt("20240105235959")));
            // E4, M5 and R8 remain; the names are sorted ordinally because GetFiles gives no fixed
            // order.
            Assert.Equal(new[] { "E0000000004_20240105103017.mov", "M0000000005_20240105103015.jpg", "R0000000008_20240106100000.jpg" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));

            // a camera that sends the list as multipart and closes it without the closing boundary
            Action<HttpListenerContext> exmem = camera.Handlers["/-wvhttp-01-/exmem.cgi"];
            camera.Handlers["/-wvhttp-01-/exmem.cgi"] = context =>
            {
                if (context.Request.QueryString["command"] != "enum")
                {
                    exmem(context);
                    return;
                }
                byte[] part = Encoding.ASCII.GetBytes("result=100\r\nR0000000008 JPEG 20240106100000 0\r\n");
                // This sends one part with a Content-Length and no closing --StandInBoundary--
                // line; Reply still sets the total length and closes the response.
                CameraStandIn.Reply(context, 200, "multipart/x-mixed-replace;boundary=" + CameraStandIn.BOUNDARY,
                    Encoding.ASCII.GetBytes("--" + CameraStandIn.BOUNDARY + "\r\nContent-Length: " + part.Length + "\r\n\r\n").Concat(part).ToArray());
            };
            // Running the call on another task means a parser that waits for the closing boundary
            // shows up as a failed 10 s race instead of a hung test; if the delay wins, the task
            // is left running.
            Task<Exmem.ErrorCode> cut = Task.Run(() => communicator.GetFileListExMem(out exmemList));
            Assert.Same(cut, await Task.WhenAny(cut, Task.Delay(10000)));
            Assert.Equal(Exmem.ErrorCode.CODE_NORMAL, await cut);
            Assert.Equal(new[] { "R0000000008 JPEG 20240106100000 0" }, exmemList);
            communicator.UnlockExMem();
        }

        [Fact]
        public void ChecksTheCardState()
        {
            CameraCommunicator communicator = NewCommunicator();
            // A mounted, writable card gives no message.
            Assert.Equal(RecordedVideoUtilityMessageBox.MessageCode.None, communicator.CheckSDCardStatus(true));
            camera.IsWriteProtected = true;
            // With write protection on, false is expected to ignore it and true to report
            // Warning_WriteProtectionOnSD.
            Assert.Equal(RecordedVideoUtilityMessageBox.MessageCode.None, communicator.CheckSDCardStatus(false));
            Assert.Equal(RecordedVideoUtilityMessageBox.MessageCode.Warning_WriteProtectionOnSD, communicator.CheckSDCardStatus(true));
            camera.HasCard = false;
            Assert.Equal(RecordedVideoUtilityMessageBox.MessageCode.Warning_NoSD, communicator.CheckSDCardStatus(false));
        }
    }
}
