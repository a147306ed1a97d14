/*
 * Declares the serial-port abstraction that EmitDevice reads and writes, its parameterless data
 * event, and the Emit hardware models.
 */
using System;

namespace dalnoRio.Common
{
    public delegate void DataReceivedDlg();
    public interface ISerialPort : IDisposable
    {
        event DataReceivedDlg DataReceived;
        int BytesToRead { get; }
        System.IO.Stream BaseStream { get; }
        string PortName { get; }
    }

    public enum EmitDeviceType
    {
        /// <summary>
        /// UNKNOWN is EmitDevice's value until a status message names a listed model.
        /// </summary>
        ECU,ETS,ECB,eScan,ESD,eLink,UNKNOWN
    }

}
