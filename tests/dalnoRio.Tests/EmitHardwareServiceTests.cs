/*
 * Runs EmitHardwareService end to end. Each test starts emit_device.py with options for the unit's
 * type, serial number, code, clock offset or start list, points EMIT_SERIAL_PORTS at the path the
 * process prints, and waits for the service's two-second detection to attach a device there.
 * Dispose unlists the port, waits for the service to drop every device and kills the processes.
 * The service is static, so all tests share its device list and timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using dalnoRio.Common;
using dalnoRio.Hardware.Win;
using Xunit;

namespace dalnoRio.Tests
{
    // Units are stand-ins from stubs/emit_device.py on pseudo-terminals, opened as real serial
    // ports; EMIT_SERIAL_PORTS points the service at them.
    public class EmitHardwareServiceTests : IDisposable
    {
        readonly List<Process> m_units = new List<Process>();

        EmitDevice Attach(params string[] arguments)
        {
            var unit = StandIns.Python("emit_device.py", arguments);
            m_units.Add(unit);
            // The process's first output line is the path of its port. Setting the variable
            // replaces any earlier value, so only one extra port is listed at a time.
            var path = unit.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("EMIT_SERIAL_PORTS", path);
            EmitDevice device = null;
            // The 10 s limit covers several two-second detection ticks plus the service's own wait
            // of up to two seconds while probing.
            Assert.True(SpinWait.SpinUntil(() => (device = EmitHardwareService.AttachedEmitDevices.FirstOrDefault(x => x.SerialPort.PortName == path)) != null, 10000));
            return device;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EMIT_SERIAL_PORTS", null);
            // Waiting here means the next test starts with no attached devices left from this one.
            SpinWait.SpinUntil(() => !EmitHardwareService.AttachedEmitDevices.Any(), 10000);
            m_units.ForEach(x => x.Kill());
        }

        [Fact]
        public void FindsUnitOnListedPortAndDropsItOnceUnlisted()
        {
            var device = Attach("--type", "ECB", "--serial", "123456", "--code", "31");

            Assert.Equal(EmitDeviceType.ECB, device.HardwareType);
            Assert.Equal("123456", device.SerialNumber);
            Assert.Equal(31, device.Code);

            Environment.SetEnvironmentVariable("EMIT_SERIAL_PORTS", null);
            // Dropping the device takes at least one detection tick after the path is unlisted.
            Assert.True(SpinWait.SpinUntil(() => !EmitHardwareService.AttachedEmitDevices.Contains(device), 10000));
        }

        [Fact]
        public void SetCodeChangesTheReportedCode()
        {
            var device = Attach("--type", "ECU", "--serial", "2002", "--code", "5");

            device.SetCode(42);

            Assert.True(SpinWait.SpinUntil(() => device.Code == 42, 5000));
        }

        [Fact]
        public void SetTimeBringsTheUnitsClockToThisMachines()
        {
            var device = Attach("--type", "ETS", "--serial", "3003", "--offset", "-3600");
            // The unit was started with an offset of -3600, so its clock runs an hour behind and
            // TimeDiff is about -3600 s, give or take one second.
            Assert.InRange(device.TimeDiff.TotalSeconds, -3601, -3599);

            device.SetTime();

            // After SetTime, the difference should fall within one second.
            Assert.True(SpinWait.SpinUntil(() => Math.Abs(device.TimeDiff.TotalSeconds) < 1, 5000));
        }

        [Fact]
        public void GetStartlistReturnsTheEsdUnitsLines()
        {
            var device = Attach("--type", "ESD", "--serial", "4004", "--startlist", "1;Anna;OK Linne", "2;Bo;IFK");

            var list = device.GetStartlist();

            Assert.Equal(new[] { "1,Anna,OK Linne", "2,Bo,IFK" }, list.Select(x => string.Join(",", x)));
        }

        [Fact]
        public void LastFirmwareVersionCallsBackOnlyWithTheServersAnswer()
        {
            var answers = new List<string>();

            // For any request to be sent, EMIT_FIRMWARE_SERVER must be set. The server is expected
            // to answer only serial 1001, with "2.0"; the failed request for 9999 is caught, so
            // its callback never runs.
            EmitHardwareService.LastFirmwareVersionForDevice("1001", x => { lock (answers) answers.Add("1001: " + x); });
            EmitHardwareService.LastFirmwareVersionForDevice("9999", x => { lock (answers) answers.Add("9999: " + x); });

            // The callbacks run on pool threads and give no completion signal, so the test sleeps
            // a fixed two seconds. The list is locked because the two callbacks may run at the
            // same time.
            Thread.Sleep(2000);
            lock (answers) Assert.Equal(new[] { "1001: 2.0" }, answers);
        }
    }
}
