using System.IO;
using System.IO.Ports;
using dalnoRio.Common;

namespace dalnoRio.Hardware.Win
{
    /// <summary>
    /// The serial port a timing unit is attached to, opened when it is made.
    /// </summary>
    public class EmitSerialPort : ISerialPort
    {
        readonly SerialPort m_port;

        public EmitSerialPort(string portName)
        {
            m_port = new SerialPort(portName);
            m_port.DataReceived += (sender, e) => DataReceived?.Invoke();
            m_port.Open();
        }

        public event DataReceivedDlg DataReceived;
        public int BytesToRead { get { return m_port.BytesToRead; } }
        public Stream BaseStream { get { return m_port.BaseStream; } }
        public string PortName { get { return m_port.PortName; } }

        public void Dispose()
        {
            m_port.Dispose();
        }
    }
}
