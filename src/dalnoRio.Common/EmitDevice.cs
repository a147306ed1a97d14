/*
 * Wraps one Emit unit on an ISerialPort. Commands go out through EmitHardwareCommunication, and
 * replies come back through the port's DataReceived event, which appends raw bytes to a buffer
 * that processBuffer cuts into SOB/EOB frames. Frames holding tabs are status messages whose
 * letter-prefixed rows update the name, type, firmware, serial number, code, battery and
 * device-clock fields behind the properties; frames holding semicolons are start-list lines. The
 * constructor requests a status message, so those properties stay empty and HardwareType stays
 * UNKNOWN until that reply is parsed. GetStartlist pairs its request with an event that the parser
 * signals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Globalization;

namespace dalnoRio.Common
{
public class EmitDevice : IDisposable
    {
        string m_name;
        string m_serialNo;
        string m_firmwareVersion;
        int m_code;
        /// <summary>
        /// Stays UNKNOWN until an 'I' row of a status message names a model; GetStartlist and the
        /// capability properties test this value.
        /// </summary>
        EmitDeviceType m_hardwareType = EmitDeviceType.UNKNOWN;
        ISerialPort m_port;

        public EmitDevice(ISerialPort port)
        {
            m_port = port;
            // Subscribing before the status request means its reply cannot arrive with no handler
            // attached.
            m_port.DataReceived += M_port_DataReceived;
            m_lastForcedStatusMessage = Environment.TickCount;
            m_timeLastForcedStatusMessage = SystemTime.CurrentTime;
            // Asks the unit for a status message, whose reply fills the identity and health
            // fields.
            EmitHardwareCommunication.ForceStatusMessage(m_port.BaseStream);
        }
        public ISerialPort SerialPort { get { return m_port; } }

        public void SetTime()
        {
            // Sends the SystemTime clock, truncated to the second and set one second ahead,
            // followed by the date; the call blocks until SyncTime's send moment.
            EmitHardwareCommunication.SyncTime(m_port.BaseStream, 0, true);
        }
        /// <summary>
        /// tickRef and timeAtTickRef pair a TickCount value with the device time read at that tick,
        /// so CurrentDeviceTime can extrapolate between status messages.
        /// </summary>
        long tickRef = 0;
        string m_messageNo = "";
        DateTime timeAtTickRef = DateTime.MinValue;
        /// <summary>
        /// Device time minus SystemTime, both taken when the buffer pass that parsed the 'W' row
        /// began; a positive value means the unit runs ahead.
        /// </summary>
        TimeSpan m_timeDiff = new TimeSpan(0);
        public TimeSpan TimeDiff { get { return m_timeDiff; } }
        bool m_isCharging = false;
        int m_batteryPercent = 0;

        /// <summary>
        /// Holds bytes received but not yet consumed as a whole frame; processBuffer drops anything
        /// ahead of the first SOB.
        /// </summary>
        List<byte> m_buffer = new List<byte>();
        /// <summary>
        /// Guarded by its own lock because lines are added from the DataReceived handler while
        /// GetStartlist's thread clears and copies the list.
        /// </summary>
        List<string[]> m_startListReceivedBuffer = new List<string[]>();
        /// <summary>
        /// The parser signals this whenever a status frame (one containing a tab) arrives, and
        /// GetStartlist takes that as the end of the list.
        /// </summary>
        AutoResetEvent m_readingStartlistDone = new AutoResetEvent(false);

        /// <summary>
        /// Blocks up to 30 seconds and then returns a copy of whatever lines arrived, even if the
        /// list is incomplete; lines arriving later or a next request leave that copy as it is.
        /// </summary>
        public List<string[]> GetStartlist()
        {
            // Only an ESD answers the list request, and the type is known only after a status
            // reply, so this throws while HardwareType is still UNKNOWN.
            if (m_hardwareType != EmitDeviceType.ESD) throw new NotSupportedException("Startlist can only be retreived from ESD-devices");
            lock (m_startListReceivedBuffer) m_startListReceivedBuffer.Clear();
            // Resetting before the request means a status frame that arrived earlier cannot end
            // the wait at once.
            m_readingStartlistDone.Reset();
            EmitHardwareCommunication.GetStartlist(m_port.BaseStream);
            // WaitOne's timeout result is not checked, so the copy below is returned either way.
            m_readingStartlistDone.WaitOne(30000);
            lock (m_startListReceivedBuffer) return m_startListReceivedBuffer.ToList();
        }
        public void ClearBackup()
        {
            EmitHardwareCommunication.ClearBackup(m_port.BaseStream);
        }

        /// <summary>
        /// Only ESD units report false; every other type, UNKNOWN included, reports true.
        /// </summary>
        public bool CanSetCode {
            get {
                if (m_hardwareType == EmitDeviceType.ESD) return false;
                return true;
            }
        }
        /// <summary>
        /// Only ECU units report false; every other type, UNKNOWN included, reports true.
        /// </summary>
        public bool HaveUnitHelthData
        {
            get
            {
                switch (m_hardwareType)
                {
                    case EmitDeviceType.ECU:
                        return false;
                    default:
                        return true;
                }
            }
        }
        /// <summary>
        /// Code changes only when a later status message carries a 'C' row.
        /// </summary>
        public void SetCode(int code)
        {
            EmitHardwareCommunication.SetCode(m_port.BaseStream, code);
        }
        public string Name { get { return m_name; } }
        public EmitDeviceType HardwareType { get { return m_hardwareType; } }
        public string SerialNumber { get { return m_serialNo; } }
        public bool IsCharging {get{ return m_isCharging;} }
        public int BatteryPercent {get {return m_batteryPercent;} }
        public int Code { get { return m_code; } }
        public string Firmware { get { return m_firmwareVersion; } }
        public string MessageNo { get { return m_messageNo; } }
        /// <summary>
        /// Adds the TickCount milliseconds elapsed since the 'W' row was parsed. For example,
        /// 12:30:05.250 read 2000 ticks ago gives 12:30:07.250. Before any 'W' row, it counts up
        /// from DateTime.MinValue.
        /// </summary>
        public DateTime CurrentDeviceTime { get { return timeAtTickRef.AddMilliseconds(Environment.TickCount - tickRef); } }

        private void M_port_DataReceived()
        {
            // Reads exactly the count reported at entry, looping because Read may return fewer
            // bytes than asked for.
            int count = m_port.BytesToRead;
            byte[] data = new byte[count];
            int read = 0;
            do
            {
                read += m_port.BaseStream.Read(data, read, count - read);
            } while (read < count);

            m_buffer.AddRange(data);
            // Whole frames are parsed right away; a partial frame stays in m_buffer until later
            // bytes complete it.
            processBuffer();
        }

        private void processBuffer()
        {
            // Both clocks are sampled once per pass, so every 'W' row in this batch is measured
            // against the same instant.
            DateTime ts = SystemTime.CurrentTime; 
            long tt = Environment.TickCount;
            int sobIndex = m_buffer.IndexOf(EmitHardwareCommunication.SOB);
            int eobIndex = -1;

            do
            {
                try
                {
                    if (sobIndex > 0)
                    { //Clear data before sob, the data will only be corrupt anyway..
                        m_buffer = m_buffer.Skip(sobIndex).ToList();
                        sobIndex = 0;
                    }
                    eobIndex = m_buffer.IndexOf(EmitHardwareCommunication.EOB);
                    // Without both markers the frame is incomplete, and its bytes wait for the
                    // next DataReceived.
                    if (sobIndex >= 0 && eobIndex >= 0)
                    { 
                        // A second SOB before the EOB means the earlier frame was cut short. The
                        // buffer restarts at that later SOB and eobIndex shifts by the same
                        // amount, repeating until no SOB lies between the first SOB and the EOB.
                        var markersBetween = m_buffer.IndexOf(EmitHardwareCommunication.SOB, sobIndex + 1);
                        while (markersBetween > -1 && markersBetween < eobIndex)
                        {
                            m_buffer = m_buffer.Skip(markersBetween).ToList();
                            eobIndex -= markersBetween;
                            markersBetween = m_buffer.IndexOf(EmitHardwareCommunication.SOB, sobIndex + 1);
                        }

                        // Takes the bytes between SOB and EOB except the last one, which is the
                        // check byte. With SOB at 0 and EOB at 6, bytes 1 to 4 form the text and
                        // byte 5 is dropped.
                        byte[] command = m_buffer.Skip(sobIndex + 1).Take((eobIndex - (sobIndex + 1)) - 1).ToArray();
                        // The frame is removed before parsing, so an exception below still lets
                        // the loop move on to the next frame.
                        m_buffer = m_buffer.Skip((eobIndex+1)).ToList();

                        string text = Encoding.UTF8.GetString(command, 0, command.Length);

                        if (text.IndexOf('\t') > -1)
                        {
                            // Any status frame ends a pending GetStartlist wait.
                            m_readingStartlistDone.Set();
                            string[] rows = text.Split('\t');
                            foreach (var row in rows)
                            {
                                // Each row starts with a letter naming its field; an empty row
                                // raises an exception here, and the catch below skips the
                                // remaining rows of the frame.
                                if (row[0] == 'I')
                                {
                                    // The name is dash-separated: the first field is the model,
                                    // and the fourth, with its first character removed, is the
                                    // firmware version.
                                    m_name = row.Substring(1);
                                    m_firmwareVersion = m_name.Split('-')[3].Substring(1);
                                    string modelString = m_name.Split('-')[0];
                                    EmitDeviceType dt = EmitDeviceType.UNKNOWN;
                                    // An unlisted model sets the type back to UNKNOWN, replacing
                                    // any earlier value.
                                    switch(modelString)
                                    {
                                        case "ECU":
                                            dt = EmitDeviceType.ECU;
                                            break;
                                        case "ECB":
                                            dt = EmitDeviceType.ECB;
                                            break;
                                        case "ESD":
                                            dt = EmitDeviceType.ESD;
                                            break;
                                        case "ETS":
                                            dt = EmitDeviceType.ETS;
                                            break;
                                        case "eScan":
                                            dt = EmitDeviceType.eScan;
                                            break;
                                        case "eLink":
                                            dt = EmitDeviceType.eLink;
                                            break;
                                    }
                                        m_hardwareType = dt;
                                }
                                else if (row[0] == 'M')
                                {
                                    m_messageNo = row.Substring(1);
                                }
                                else if (row[0] == 'W')
                                {
                                    // The tick taken at the start of the pass is paired with the
                                    // device time, so CurrentDeviceTime extrapolates from that
                                    // moment.
                                    tickRef = tt;
                                    string[] tsbits = row.Substring(1).Split(':');
                                    // The row holds H:m:s.f, and the date is today's on the PC.
                                    // The part after the dot is used as milliseconds, so
                                    // "12:30:05.250" becomes today at 12:30:05.250.
                                    timeAtTickRef = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(tsbits[0]), int.Parse(tsbits[1]), int.Parse(tsbits[2].Split('.')[0]), int.Parse(tsbits[2].Split('.')[1]));
                                    m_timeDiff = timeAtTickRef - ts;

                                }
                                else if (row[0] == 'C')
                                {
                                    m_code = int.Parse(row.Substring(1));
                                }
                                else if (row[0] == 'X') //time read. unknown content
                                    continue;
                                else if (row[0] == 'Y')
                                {
                                    m_serialNo = row.Substring(1);
                                }
                                else if (row[0] == 'A')
                                {
                                    // The row splits on dashes: a third field starting with '+'
                                    // means charging, and the fourth is the battery percent. A
                                    // fourth field that does not parse leaves the old percent.
                                    string[] data = row.Split('-');
                                    if (data[2].StartsWith("+")) m_isCharging = true; else m_isCharging = false;
                                    int battPercent;
                                    if (int.TryParse(data[3], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out battPercent))
                                    {
                                        m_batteryPercent = battPercent;
                                    }
                                }
                            }
                        }
                        else if (text.IndexOf(';') > -1)
                        {
                            // Each semicolon-separated frame is one start-list entry, kept as its
                            // fields.
                            string[] startlistLine = text.Split(';');
                            lock (m_startListReceivedBuffer) m_startListReceivedBuffer.Add(startlistLine);
                        }

                        Debug.WriteLine(text);
                    }
                }
                catch(Exception ex)
                {
                    // Errors are only logged; fields already set by earlier rows of the frame keep
                    // their new values.
                    Debug.WriteLine(ex.Message);
                }
                // The loop ends once no SOB remains or the last pass found no EOB, leaving any
                // partial frame buffered.
                sobIndex = m_buffer.IndexOf(EmitHardwareCommunication.SOB);
            } while (sobIndex > -1 && eobIndex > -1);

        }

        int m_lastForcedStatusMessage = -1;
        DateTime m_timeLastForcedStatusMessage = DateTime.MinValue;

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes the port passed to the constructor, so this object owns it.
            m_port.Dispose();
        }

        #endregion
    }
}
