/*
 * Opens a serial port and exchanges raw bytes with the device behind it. Connect opens the port
 * and starts a background reader that queues each chunk it reads, and TryMessage takes those
 * chunks in order, waiting on an auto-reset event when the queue is empty. Send and the reader
 * update byte counters under one lock, which ClearCount also takes. Send, TryMessage's data and
 * Close all depend on a successful Connect having set CSerialPort.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Threading;
using System.Linq;

namespace CSharpRPA.SerialHelpers
{
    public class SerialClient
    {
        public SerialPort CSerialPort { get; set; }
        private readonly ConcurrentQueue<byte[]> _messageQueue = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Auto-reset: one Set wakes at most one waiting TryMessage, and several Sets before a wait
        /// collapse into a single signal.
        /// </summary>
        private readonly EventWaitHandle _messageWaitHandle = new AutoResetEvent(false);
        private int _receiveCount = 0;
        public int ReceiveCount
        {
            get { return _receiveCount; }
        }
        private int _sendCount = 0;
        public int SendCount
        {
            get { return _sendCount; }
        }
        private readonly object _mux = new object();

        public SerialPort Connect(string portNumber = null, int baudRate = 9600, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One)
        {

            // Port names come from the system; with no ports at all, or a named port not among
            // them, Connect logs and returns null instead of throwing.
            var ports = SerialPort.GetPortNames();
            if(ports.Length == 0)
            {
                Helper.WriteLine($"没有可用的串口，请检查设备连接");
                return null;
            }
            if (string.IsNullOrEmpty(portNumber))
            {
                portNumber = ports[0];
            }
            else if (!ports.Contains(portNumber))
            {
                Helper.WriteLine($"没有可用的串口，请检查设备连接");
                return null;
            }
            try{
                CSerialPort = new SerialPort(portNumber, baudRate, parity, dataBits, stopBits);
                if (!CSerialPort.IsOpen)
                    CSerialPort.Open();
                // Mono never raises DataReceived, so a thread of its own reads the port until Close.
                new Thread(ReceiveMessages) { IsBackground = true }.Start();
                // Query whether the device is connected
                CSerialPort.Write("AT\r\n");
                // The one-second pause gives the device time to answer the AT query, so a reply
                // arriving within that time is already queued when Connect returns.
                Thread.Sleep(1000);
                
                return CSerialPort;
            }
            catch (UnauthorizedAccessException)
            {
                // Only an access error is turned into this message, which asks the caller to check
                // whether the port is in use; other open errors propagate unchanged.
                throw new Exception("请确认端口是否占用");
            }
        }

        /// <summary>
        /// 尝试读取消息，线程阻塞指定的时间，直到时间耗尽或读取到消息
        /// </summary>
        /// <param name="millisecondsToTimeout"></param>
        /// <returns></returns>
        public byte[] TryMessage(int millisecondsToTimeout = -1)
        {
            if (_messageQueue.TryDequeue(out byte[] message))
            {
                return message;
            }
            // A signal left over from a message already taken can wake the wait with nothing queued,
            // so it waits again for the time that is left.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Example: with a 500 ms timeout and an empty wake after 300 ms, the next wait is 200
            // ms; a negative timeout waits without limit, and null comes back once the time runs
            // out.
            while (_messageWaitHandle.WaitOne(millisecondsToTimeout < 0 ? -1 : Math.Max(0, millisecondsToTimeout - (int)watch.ElapsedMilliseconds)))
            {
                if (_messageQueue.TryDequeue(out message))
                {
                    return message;
                }
            }
            return null;
        }

        /// <summary>
        /// Each read becomes one queued message: its bytes are counted, then TryMessage is woken.
        /// </summary>
        private void ReceiveMessages()
        {
            var port = CSerialPort;
            try
            {
                while (port.IsOpen)
                {
                    int available = port.BytesToRead;
                    if (available == 0)
                    {
                        Thread.Sleep(20);
                        continue;
                    }
                    // The buffer is sized to the bytes waiting, and only the count Read returns is
                    // queued, so a short read yields a shorter chunk.
                    var buffer = new byte[available];
                    int count = port.Read(buffer, 0, available);
                    lock (_mux)
                    {
                        _receiveCount += count;
                    }
                    _messageQueue.Enqueue(buffer.Take(count).ToArray());
                    _messageWaitHandle.Set();
                }
            }
            catch (Exception)
            {
                // The port was closed while it was being read.
            }
        }

        public void Send(byte[] buffer, int offset, int count)
        {
            // The lock keeps writes from several threads from interleaving, and if Write throws,
            // the send count is not increased.
            lock (_mux)
            {
                CSerialPort.Write(buffer, offset, count);
                _sendCount += count;
            }
        }

        public void Send(System.Text.Encoding encoding, string message)
        {
            lock (_mux)
            {
                var buffer = encoding.GetBytes(message);
                CSerialPort.Write(buffer, 0, buffer.Length);
                _sendCount += buffer.Length;
            }
        }

        public void ClearCount()
        {
            lock (_mux)
            {
                _sendCount = 0;
                _receiveCount = 0;
            }
        }


        public void Close()
        {
            CSerialPort.Close();
        }
    }
}
