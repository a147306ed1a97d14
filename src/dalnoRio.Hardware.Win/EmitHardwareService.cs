using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using dalnoRio.Common;

namespace dalnoRio.Hardware.Win
{
    /// <summary>
    /// Finds timing units on the serial ports. It starts on first use and looks at the ports every
    /// two seconds: a port not yet attached is probed, a device whose port is gone is dropped.
    /// </summary>
    public static class EmitHardwareService
    {
        static readonly List<EmitDevice> m_devices = new List<EmitDevice>();
        static readonly Timer m_timer;
        static bool m_isDetecting;

        public static event EventHandler IsDetectingChanged;
        public static event Action DetectedDevicesChanged;

        static EmitHardwareService()
        {
            m_timer = new Timer(detect, null, 0, 2000);
        }

        public static bool IsDetecting
        {
            get { return m_isDetecting; }
            private set
            {
                m_isDetecting = value;
                IsDetectingChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static IEnumerable<EmitDevice> AttachedEmitDevices
        {
            get { lock (m_devices) return m_devices.ToArray(); }
        }

        /// <summary>
        /// The system's serial ports and those listed, separated by ';', in EMIT_SERIAL_PORTS.
        /// </summary>
        static string[] portNames()
        {
            var listed = (Environment.GetEnvironmentVariable("EMIT_SERIAL_PORTS") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return SerialPort.GetPortNames().Concat(listed).Distinct().ToArray();
        }

        static void detect(object state)
        {
            // A tick that comes while the last one still probes is skipped.
            if (!Monitor.TryEnter(m_timer))
                return;
            try
            {
                var ports = portNames();
                var attached = AttachedEmitDevices.ToList();
                var gone = attached.Where(x => !ports.Contains(x.SerialPort.PortName)).ToList();
                var fresh = ports.Where(x => attached.All(d => d.SerialPort.PortName != x)).ToList();
                lock (m_devices) m_devices.RemoveAll(gone.Contains);
                gone.ForEach(x => x.Dispose());

                var found = new EmitDevice[0];
                if (fresh.Any())
                {
                    IsDetecting = true;
                    found = fresh.AsParallel().Select(probe).Where(x => x != null).ToArray();
                    lock (m_devices) m_devices.AddRange(found);
                    IsDetecting = false;
                }
                if (gone.Any() || found.Any())
                    DetectedDevicesChanged?.Invoke();
            }
            finally
            {
                Monitor.Exit(m_timer);
            }
        }

        /// <summary>
        /// Opens the port and keeps the device made on it when it reports its type within about
        /// two seconds; otherwise the port is closed and null returned.
        /// </summary>
        static EmitDevice probe(string portName)
        {
            EmitSerialPort port = null;
            try
            {
                port = new EmitSerialPort(portName);
                var device = new EmitDevice(port);
                SpinWait.SpinUntil(() => device.HardwareType != EmitDeviceType.UNKNOWN, 2000);
                if (device.HardwareType != EmitDeviceType.UNKNOWN)
                    return device;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(portName + ": " + ex.Message);
            }
            port?.Dispose();
            return null;
        }

        /// <summary>
        /// Asks the firmware server named in EMIT_FIRMWARE_SERVER for the latest firmware of the
        /// unit with this serial number, without blocking; only an answer is called back.
        /// </summary>
        public static void LastFirmwareVersionForDevice(string serialNumber, Action<string> callback)
        {
            var address = Environment.GetEnvironmentVariable("EMIT_FIRMWARE_SERVER");
            if (string.IsNullOrEmpty(address))
                return;
            Task.Run(async () =>
            {
                try
                {
                    using (var client = new HttpClient())
                        callback((await client.GetStringAsync(address + "?serial=" + Uri.EscapeDataString(serialNumber))).Trim());
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            });
        }
    }
}
