using System;
using System.IO;

namespace dalnoRio.Hardware.Win
{
    public static class EmitDriverTester
    {
        /// <summary>
        /// True when the units' USB serial driver is installed on Windows; false elsewhere.
        /// </summary>
        public static bool IsEmitDriverInstalled()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT &&
                File.Exists(Path.Combine(Environment.SystemDirectory, "drivers", "ftdibus.sys"));
        }
    }
}
