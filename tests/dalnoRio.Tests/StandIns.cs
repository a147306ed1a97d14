using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using dalnoRio.Common;

namespace dalnoRio.Tests
{
    // Starts the stand-ins of stubs/ for the tests. The web services start with the test module:
    // SystemTime asks its time server once per process, so it is started and given its answer
    // here, before the tests load the machine.
    static class StandIns
    {
        static readonly string Stubs = FindStubs(AppContext.BaseDirectory);

        [ModuleInitializer]
        internal static void StartWebServices()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var web = Python("web_services.py", port.ToString(), "1001=2.0");
            web.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("ATOMIC_TIME_SERVER", $"http://127.0.0.1:{port}/actualtime.cgi");
            Environment.SetEnvironmentVariable("EMIT_FIRMWARE_SERVER", $"http://127.0.0.1:{port}/firmware");
            SpinWait.SpinUntil(() => SystemTime.TimeRef != SystemTime.TimeRefType.None, 5000);
        }

        /// <summary>
        /// Starts a stand-in, ended with the test process; its first line is left to the caller.
        /// </summary>
        public static Process Python(string script, params string[] arguments)
        {
            var info = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(Stubs, script));
            foreach (var argument in arguments)
                info.ArgumentList.Add(argument);
            var process = Process.Start(info);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => process.Kill();
            return process;
        }

        static string FindStubs(string folder)
        {
            return Directory.Exists(Path.Combine(folder, "stubs")) ? Path.Combine(folder, "stubs") : FindStubs(Path.GetDirectoryName(folder.TrimEnd('/')));
        }
    }
}
