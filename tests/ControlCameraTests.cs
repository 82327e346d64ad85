using System.Threading;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;
using Xunit;

namespace Selnevel.Tests
{
    public class ControlCameraTests
    {
        [Fact]
        public void SendsAndReadsShadeDefogMembers()
        {
            using (var server = new LoopbackServer(r => "c.1.shade:=auto\nc.1.defog:=on\nc.1.defog.param:=3\nc.1.shade.param:=5\n"))
            {
                var control = new ControlCamera(new ConnectionData(null) { HostName = "127.0.0.1:" + server.Port });
                ControlCameraParameter result = null;
                var done = new ManualResetEvent(false);
                control.ControlCameraCompleted = p => { result = p; done.Set(); };

                Assert.True(control.StartControlCamera(new ControlCameraParameter
                {
                    Shade = ControlCameraParameter.ShadeCorrectionMode.center,
                    Defog = ControlCameraParameter.DefogMode.auto,
                    DefogParam = 4,
                }));
                Assert.True(done.WaitOne(10000));

                Assert.Equal("/-wvhttp-01-/control.cgi?shade=center&defog=auto&defog.param=4", server.LastQuery);
                Assert.Equal(ControlCameraParameter.ShadeCorrectionMode.auto, result.Shade);
                Assert.Equal(5, result.ShadeParam);
                Assert.Equal(ControlCameraParameter.DefogMode.on, result.Defog);
                Assert.Equal(3, result.DefogParam);
            }
        }
    }
}
