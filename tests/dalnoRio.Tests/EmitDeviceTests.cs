/*
 * Drives EmitDevice through an in-memory FakePort: a test pushes framed text in with Receive and
 * reads what the device wrote from Written. Status builds a unit status frame whose clock field is
 * this machine's time shifted by ahead, which lets TimeDiff be checked against a known offset. The
 * tests cover parsing one status frame, rebuilding frames that are split across reads, preceded by
 * noise or cut off, collecting an ESD start list until the next status frame, and the exact
 * command text sent to the port.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using dalnoRio.Common;
using Xunit;

namespace dalnoRio.Tests
{
    public class EmitDeviceTests
    {
        static string Status(string name, int code, TimeSpan ahead)
        {
            var clock = SystemTime.CurrentTime.Add(ahead).ToString("HH:mm:ss.fff");
            // The fields are tab-separated. The Y field takes the second dash-separated part of
            // the name; for "ECB-123456-2-v3.21", Split('-')[1] is "123456", which is the serial
            // number asserted in the tests.
            return FakePort.Frame($"I{name}\tM17\tW{clock}\tC{code}\tY{name.Split('-')[1]}\tA3.9-4.1-+-85\tX0");
        }

        [Fact]
        public void StatusFrameSetsTheUnitsState()
        {
            var port = new FakePort();
            var device = new EmitDevice(port);

            // The unit's clock is set 5 s ahead, so TimeDiff should come out at about 5 s. The
            // range 4.5 to 5.5 allows for the time spent building and parsing the frame.
            port.Receive(Status("ECB-123456-2-v3.21", 31, TimeSpan.FromSeconds(5)));

            Assert.Equal("ECB-123456-2-v3.21", device.Name);
            Assert.Equal(EmitDeviceType.ECB, device.HardwareType);
            Assert.Equal("3.21", device.Firmware);
            Assert.Equal(31, device.Code);
            Assert.Equal("123456", device.SerialNumber);
            Assert.Equal("17", device.MessageNo);
            Assert.Equal(85, device.BatteryPercent);
            Assert.True(device.IsCharging);
            Assert.InRange(device.TimeDiff.TotalSeconds, 4.5, 5.5);
        }

        [Fact]
        public void FramesSurviveSplitsLeadingNoiseAndCutOffs()
        {
            var port = new FakePort();
            var device = new EmitDevice(port);
            var frame = Status("ECU-2001-1-v1.0", 7, TimeSpan.Zero);

            // Only the noise and the first 12 characters of the frame have arrived, and that frame
            // is incomplete, so Name is still null. The rest of the frame arrives next.
            port.Receive("noise" + frame.Substring(0, 12));
            Assert.Null(device.Name);
            port.Receive(frame.Substring(12));
            Assert.Equal(EmitDeviceType.ECU, device.HardwareType);
            Assert.Equal(7, device.Code);

            // A frame cut off by a new SOB is dropped; the complete one after it counts.
            port.Receive("\x02IETS-1-1-v9\tC99" + Status("ETS-3003-1-v2.5", 12, TimeSpan.Zero));
            Assert.Equal("ETS-3003-1-v2.5", device.Name);
            Assert.Equal(12, device.Code);
        }

        [Fact]
        public void StartlistIsCollectedUntilStatusFrameFromEsdOnly()
        {
            var port = new FakePort();
            var device = new EmitDevice(port);
            // No status frame has arrived yet, so the device type is unknown and GetStartlist
            // throws. Only an ESD unit accepts the request.
            Assert.Throws<NotSupportedException>(() => device.GetStartlist());

            port.Receive(Status("ESD-4004-1-v1.1", 0, TimeSpan.Zero));
            var list = Task.Run(() => device.GetStartlist());
            // The test waits until the request is on the port before it feeds lines. The next
            // assertion shows that list lines alone do not complete the call.
            SpinWait.SpinUntil(() => port.Written.Contains("/SHOWLIST\r\n"), 5000);
            port.Receive(FakePort.Frame("1;Anna;OK Linne") + FakePort.Frame("2;Bo;IFK"));
            Assert.False(list.Wait(200));
            port.Receive(Status("ESD-4004-1-v1.1", 0, TimeSpan.Zero));

            Assert.True(list.Wait(5000));
            // Each start-list line is split on ';' into its fields.
            Assert.Equal(new[] { "1,Anna,OK Linne", "2,Bo,IFK" }, list.Result.Select(x => string.Join(",", x)));

            // A line arriving late, or the next request, leaves the list already returned as it was.
            port.Receive(FakePort.Frame("3;Cai;OK Linne"));
            var next = Task.Run(() => device.GetStartlist());
            SpinWait.SpinUntil(() => port.Written.EndsWith("/SHOWLIST\r\n/SHOWLIST\r\n"), 5000);
            port.Receive(Status("ESD-4004-1-v1.1", 0, TimeSpan.Zero));
            Assert.True(next.Wait(5000));
            Assert.Equal(2, list.Result.Count);
            Assert.Empty(next.Result);
        }

        [Fact]
        public void CommandsAreWrittenToThePort()
        {
            var port = new FakePort();
            var device = new EmitDevice(port);

            device.SetCode(31);
            device.ClearBackup();

            // The leading "/ST" is written by the EmitDevice constructor, before the two commands.
            // SetCode(31) then sends "/CD31".
            Assert.Equal("/ST\r\n/CD31\r\n/CL\r\n", port.Written);
        }
    }
}
