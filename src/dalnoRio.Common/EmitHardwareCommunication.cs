/*
 * Builds the text commands sent to an Emit unit and writes them one byte at a time; each command
 * is a slash, a code, optional arguments and CRLF. SyncTime also waits so that its time command
 * finishes near a whole second of SystemTime. SOB and EOB are the frame markers EmitDevice
 * searches replies for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;

namespace dalnoRio.Common
{
    public static partial class EmitHardwareCommunication
    {
        /// <summary>
        /// A frame is SOB (STX), its text, one check byte and EOB (ETX).
        /// </summary>
        public const byte SOB = 0x02;
        public const byte EOB = 0x03;

        internal static void ForceStatusMessage(Stream stream)
        {
            string str = "/ST" + "\r" + "\n";
            SendData(stream, Encoding.UTF8.GetBytes(str));
        }
        internal static void SetCode(Stream stream, int code)
        {
            string str = "/CD" + code + "\r" + "\n";
            SendData(stream, Encoding.UTF8.GetBytes(str));
 
        }


        internal static void GetStartlist(Stream stream)
        {
            string str = "/SHOWLIST" + "\r" + "\n";
            SendData(stream, Encoding.UTF8.GetBytes(str));
        }
        internal static void ClearBackup(Stream stream)
        {
            string str = "/CL" + "\r" + "\n";
            SendData(stream, Encoding.UTF8.GetBytes(str));
        }

        internal static void SyncTime(Stream stream, int offsetSeconds = 0, bool setDate = true)
        {
            DateTime dt = SystemTime.CurrentTime;
            DateTime now = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
            // Truncating and then adding one second plus the offset targets the next whole second:
            // at 12:30:05.700 with offset 0, the command carries 12:30:06.
            now = now.AddSeconds(offsetSeconds + 1);
            string str = "/SC" + now.ToString("HH:mm:ss") + "\r" + "\n";
            var sendData = Encoding.UTF8.GetBytes(str);
           
            DateTime nextSecondTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            // SendData spends about 5 ms per byte, so sending starts that many milliseconds early.
            // "/SC12:30:06" plus CRLF is 13 bytes, so sending starts 65 ms before 12:30:06 and the
            // last byte goes out near that second.
            nextSecondTime = nextSecondTime.AddMilliseconds(-5 * sendData.Length);
            while (SystemTime.CurrentTime < nextSecondTime)
            {
            }
                
            SendData(stream, sendData);
            
            Debug.WriteLine("Sent: " + Encoding.UTF8.GetString(sendData, 0, sendData.Length) + " at time: " + SystemTime.CurrentTime.ToString("HH:mm:ss.fff"));


            if (setDate)
            {
                // The date sent is that of the target second, after the time command.
                str = "/SD" + now.ToString("dd.MM.yyyy") + "\r" + "\n";
                SendData(stream, Encoding.UTF8.GetBytes(str));
                
            }
        }

        public static void SendData(Stream stream, byte[] data)
        {
            Stopwatch sw = new Stopwatch();
          
            sw.Start();
            // Each byte is flushed and followed by a busy wait of at least 5 ms, so n bytes take
            // about 5n ms.
            foreach (byte b in data)
            {
                stream.WriteByte(b);
                stream.Flush();
                long sentAt = sw.ElapsedMilliseconds;
                while (sw.ElapsedMilliseconds < sentAt + 5)
                {
                }
            }
            sw.Stop();

        }
    }
}
