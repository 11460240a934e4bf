/*
 * Relays bytes from a forwarding-source serial port to a printer serial port, and mirrors the
 * source's CTS and DSR input lines onto the printer port's RTS and DTR outputs. Start reads port
 * names and baud rates from GlobalStatic, opens both ports and starts a background task that runs
 * Listen until the token from cancellationTokenSource is cancelled. Each listen pass reads
 * whatever is buffered on the source. It writes those bytes to the printer only when there is no
 * ReceiveByteEvent subscriber, or when the subscriber sets its out flag. WriteByte writes straight
 * to the printer port and shares one static lock with the relay. Stop cancels the loop, waits
 * briefly for the task, then closes both ports.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GlobalParams;
using LogFileHelper;

namespace RenteRa
{
    /// <summary>
    /// 串口数据转发
    /// </summary>
    public class SerialPortTransferData : ITransDataPrinter
    {
        /// <summary>
        /// 收到的数据
        /// </summary>
        public event ReceiveByteHandle ReceiveByteEvent;

        private bool isEnabled;

        /// <summary>
        /// 读取超时及轮询间隔（毫秒）
        /// </summary>
        private int timeoutMilliseconds;

        /// <summary>
        /// 打印机串口
        /// </summary>
        private SerialPort printerPort;

        /// <summary>
        /// 转发源串口
        /// </summary>
        private SerialPort transferPort;

        private Task listenTask;

        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Static, so writes through every instance, relayed or direct, go out one at a time.
        /// </summary>
        private static object writeLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialPortTransferData"/> class.
        /// </summary>
        public SerialPortTransferData()
        {
            // Also used as the serial read timeout, the pause between Listen passes and, halved,
            // the polling step in Stop.
            this.timeoutMilliseconds = 1000;
            this.isEnabled = true;
            // Start replaces this with a fresh source, so a source cancelled by Stop is not
            // reused.
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        private byte[] ReadData(SerialPort port)
        {
            List<byte> data = new List<byte>();
            // Snapshot of the bytes already buffered; bytes that arrive later wait for the next
            // pass. When count is 0 the loop is skipped and an empty array is returned.
            int count = port.BytesToRead;
            port.ReadTimeout = this.timeoutMilliseconds;
            int total = 0;
            while (total < count)
            {
                try
                {
                    byte[] buffer = new byte[count];
                    // Read may fill fewer bytes than requested, so only the first read bytes are
                    // copied and the loop continues until count is reached.
                    int read = port.Read(buffer, 0, buffer.Length);
                    total += read;
                    if (read > 0)
                    {
                        byte[] chunk = new byte[read];
                        Array.Copy(buffer, chunk, read);
                        data.AddRange(chunk);
                    }
                }
                catch
                {
                    // A read timeout or port error ends the read, and the bytes gathered so far
                    // are still returned.
                    break;
                }
            }
            return data.ToArray();
        }

        /// <summary>
        /// 启动串口监听【发送和监听】
        /// </summary>
        public bool Start()
        {
            try
            {
                string transPortName = GlobalStatic.TransPrinterIPOrCom;
                string printerPortName = GlobalStatic.LPTNumber;
                int transBaudRate = GlobalStatic.TransBaurateOrPort;
                int printerBaudRate = GlobalStatic.PrinterPort;
                // An empty name for either port stops start-up before any port is opened.
                if (string.IsNullOrWhiteSpace(transPortName))
                    return false;
                if (string.IsNullOrWhiteSpace(printerPortName))
                    return false;
                this.transferPort = new SerialPort();
                this.transferPort.BaudRate = transBaudRate;
                this.transferPort.PortName = transPortName;
                this.transferPort.Open();
                this.printerPort = new SerialPort();
                this.printerPort.BaudRate = printerBaudRate;
                this.printerPort.PortName = printerPortName;
                this.printerPort.Open();
                // Created before the task so that RunListen reads this token.
                this.cancellationTokenSource = new CancellationTokenSource();
                this.listenTask = new Task(this.RunListen, this.cancellationTokenSource.Token);
                this.listenTask.Start();
                return true;
            }
            catch (Exception ex)
            {
                LoggerManagerHelp.AddFatal("串口转发启动异常", ex);
                return false;
            }
        }

        /// <summary>
        /// 确保串口已打开
        /// </summary>
        private bool EnsureOpen(SerialPort port)
        {
            try
            {
                // Reopens a closed port. A failure is logged and reported as false rather than
                // thrown, and Listen ignores that result and carries on with the pass.
                if (!port.IsOpen)
                {
                    port.Open();
                    if (!port.IsOpen)
                    {
                        string portName = port.PortName;
                        int baudRate = port.BaudRate;
                        port.Dispose();
                        port = new SerialPort();
                        port.PortName = portName;
                        port.BaudRate = baudRate;
                        port.Open();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggerManagerHelp.AddFatal("打开串口异常", ex);
                return false;
            }
        }

        /// <summary>
        /// 监听串口读取数据
        /// </summary>
        private void Listen(SerialPort source, SerialPort target, CancellationToken token)
        {
            while (true)
            {
                try
                {
                    // Checked once per pass, so noticing cancellation can take up to one pause
                    // plus one read; both ports are closed and disposed before the loop exits.
                    if (token.IsCancellationRequested)
                    {
                        source.Close();
                        target.Close();
                        source.Dispose();
                        target.Dispose();
                        break;
                    }
                    this.EnsureOpen(source);
                    this.EnsureOpen(target);
                    // The target's RTS follows the source's CTS and its DTR follows the source's
                    // DSR. Each line is set only when it differs from the source.
                    if (target.RtsEnable != source.CtsHolding)
                        target.RtsEnable = source.CtsHolding;
                    if (target.DtrEnable != source.DsrHolding)
                        target.DtrEnable = source.DsrHolding;
                    byte[] bs = this.ReadData(source);
                    bool isCloseStream = false;
                    if (bs.Length > 0)
                    {
                        // With no subscriber the bytes are forwarded unchanged. A subscriber
                        // receives the target port and decides through the out flag whether Listen
                        // writes them afterwards.
                        if (this.ReceiveByteEvent == null)
                            isCloseStream = true;
                        else
                            this.ReceiveByteEvent(bs, target, out isCloseStream);
                        if (isCloseStream)
                            this.WriteData(target, bs);
                    }
                }
                catch (Exception)
                {
                }
                // Exceptions in a pass are swallowed so the relay keeps running, and every pass,
                // whether it failed or not, ends with this pause.
                Thread.Sleep(this.timeoutMilliseconds);
            }
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        private bool WriteData(SerialPort port, byte[] data)
        {
            lock (SerialPortTransferData.writeLock)
            {
                // Write exceptions propagate: Listen swallows them, and WriteByte logs them and
                // returns false.
                port.Write(data, 0, data.Length);
            }
            return true;
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="bs"></param>
        /// <param name="isCloseStream"></param>
        /// <returns></returns>
        public bool WriteByte(byte[] bs, bool isCloseStream = true)
        {
            try
            {
                // Direct writes always go to the printer port. If Start never assigned that port,
                // the resulting exception is logged and false is returned.
                return this.WriteData(this.printerPort, bs);
            }
            catch (Exception ex)
            {
                LoggerManagerHelp.AddFatal("串口写入数据异常", ex);
                return false;
            }
        }

        /// <summary>
        /// 写入字符串【为字符串转化文字编码】
        /// </summary>
        /// <param name="content"></param>
        /// <param name="_encode">编码格式</param>
        /// <returns></returns>
        public bool WriteByte(string content, Encoding _encode)
        {
            // PrinterContent.GetByte does the text encoding, and the bytes then go through the
            // byte overload with its logging.
            byte[] bs = PrinterContent.GetByte(content, _encode);
            return this.WriteByte(bs, true);
        }

        /// <summary>
        /// 停止监听串口
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            bool result = false;
            try
            {
                if (this.cancellationTokenSource != null)
                {
                    this.cancellationTokenSource.Cancel();
                    // Checks the task at most six times (index 0 to 5) with half-timeout sleeps,
                    // which is about 3 seconds at the default of 1000 ms. The result is true only
                    // if there is no task, or the task completed, was cancelled or faulted within
                    // that time.
                    for (int index = 0; index <= 5; ++index)
                    {
                        if (this.listenTask == null
                            || this.listenTask.Status == TaskStatus.RanToCompletion
                            || this.listenTask.Status == TaskStatus.Canceled
                            || this.listenTask.Status == TaskStatus.Faulted)
                        {
                            result = true;
                            break;
                        }
                        Thread.Sleep(this.timeoutMilliseconds / 2);
                    }
                }
                // Cleared whether or not the task stopped, so the next Start creates a new task.
                this.listenTask = null;
            }
            catch (Exception ex)
            {
                LoggerManagerHelp.AddFatal("停止串口监听异常", ex);
            }
            try
            {
                // The ports are closed even if the listen task is still running, and any error
                // from closing is ignored.
                if (this.transferPort != null)
                {
                    this.transferPort.Close();
                    this.transferPort.Dispose();
                }
                if (this.printerPort != null)
                {
                    this.printerPort.Close();
                    this.printerPort.Dispose();
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Runs on the listen task, with the transfer port as source and the printer port as
        /// target.
        /// </summary>
        private void RunListen()
        {
            this.Listen(this.transferPort, this.printerPort, this.cancellationTokenSource.Token);
        }

        /// <summary>
        /// The handler receives the bytes and the target port; setting isCloseStream to true makes
        /// Listen write the bytes to that port after the handler returns.
        /// </summary>
        public delegate void ReceiveByteHandle(byte[] bs, SerialPort at, out bool isCloseStream);
    }
}
