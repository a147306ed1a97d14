/*
 * Acts as an in-memory serial port for tests. Receive queues UTF-8 bytes and raises DataReceived,
 * so device code reads them through BaseStream, which is this object. Write collects what the
 * device sends, and Written returns it as text. Each buffer has its own lock, so receiving and
 * writing do not block each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using dalnoRio.Common;

namespace dalnoRio.Tests
{
    // A serial port in memory: what the test receives is read by the device, what the device
    // writes is kept.
    class FakePort : Stream, ISerialPort
    {
        readonly Queue<byte> m_incoming = new Queue<byte>();
        readonly List<byte> m_written = new List<byte>();

        public event DataReceivedDlg DataReceived;

        public static string Frame(string text)
        {
            // Wraps text between the ASCII STX and ETX control bytes with '#' before ETX; for
            // example, Frame("A") yields 02 'A' '#' 03.
            return "\x02" + text + "#\x03";
        }

        public void Receive(string bytes)
        {
            lock (m_incoming)
                foreach (var b in Encoding.UTF8.GetBytes(bytes))
                    m_incoming.Enqueue(b);
            // The event is raised only after every byte is queued and the lock is released, so a
            // handler finds the whole string.
            DataReceived();
        }

        public string Written
        {
            get { lock (m_written) return Encoding.UTF8.GetString(m_written.ToArray()); }
        }

        public int BytesToRead
        {
            get { lock (m_incoming) return m_incoming.Count; }
        }

        public Stream BaseStream => this;
        public string PortName => "FAKE";

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (m_incoming)
            {
                // Returns whatever is queued, up to count, and zero when the queue is empty
                // instead of waiting.
                var n = Math.Min(count, m_incoming.Count);
                for (var i = 0; i < n; i++)
                    buffer[offset + i] = m_incoming.Dequeue();
                return n;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (m_written) m_written.AddRange(buffer.Skip(offset).Take(count));
        }

        public override void Flush() { }
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        /// <summary>
        /// The stream cannot seek; only Read and Write are supported.
        /// </summary>
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
