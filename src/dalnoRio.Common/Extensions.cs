/*
 * Formats a time difference with an explicit sign, dropping the hours or minutes part when it is
 * zero.
 */
using System;

namespace dalnoRio.Common {
    public static class Extensions
    {
        /// <summary>
        /// Custom TimeSpan formats print no sign, so it is added by hand: −90.5 s gives
        /// "-01:30.500", and zero gives "-00.000".
        /// </summary>
        public static string ToDiffTimeString(this TimeSpan ts)
        {
            if (ts.TotalHours >= 1 || ts.TotalHours <=-1)
                return (ts.TotalMilliseconds>0?"+":"-")+ ts.ToString("hh\\:mm\\:ss\\.fff");
            else if (ts.TotalMinutes >= 1 || ts.TotalMinutes <= -1)
                return (ts.TotalMilliseconds > 0 ? "+" : "-") + ts.ToString("mm\\:ss\\.fff");
            else
                return (ts.TotalMilliseconds > 0 ? "+" : "-") + ts.ToString("ss\\.fff");
        }
    }
}
