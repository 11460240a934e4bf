/*
 * Relays data between TCP clients and a printer: it listens on ListenPort, and for each message a
 * client sends it writes the bytes to the printer over one shared outgoing TcpClient. It then
 * reads the printer's reply and sends it back to that client. Start opens the listener and starts
 * two threads: one connects to the printer at TargetIP:TargetPort, and the other accepts clients
 * and gives each one a receive task. Every client task shares the one printer connection and the
 * isStop flag, and the static locks serialize their writes and reads. Stop sets isStop and closes
 * the listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using CommonHelper;
using LogFileHelper;
using System.Management;
using System.Threading.Tasks;

namespace RenteRa
{
    /// <summary>
    /// 本软件打印作为客户端，去直连打印机，打印机作为服务端
    /// </summary>
    public partial class SocketTransferData : ITransDataPrinter
    {
        /// <summary>
        /// Static, so one lock is shared by every instance; it lets only one WriteByte reach the
        /// printer stream at a time.
        /// </summary>
        private static readonly object socketLock = new object();
        /// <summary>
        /// Held across a whole write-then-read exchange in SendData, so two clients' requests and
        /// replies cannot interleave on the printer connection.
        /// </summary>
        private static readonly object writeLock = new object();
        private static readonly object readLock = new object();

        private int targetPort = 9090;
        private string targetIP = "127.0.0.1";
        private int listenPort = 9090;
        Task receiveTask;
        /// <summary>
        /// Listening socket that accepts incoming clients; the printer side uses m_tcpClient and
        /// m_underlyingStream instead.
        /// </summary>
        Socket m_underlyingSocket;
        NetworkStream m_underlyingStream;
        TcpClient m_tcpClient;

        public SocketTransferData()
        {
            this.TargetPort = GlobalParams.GlobalStatic.PrinterPort;
            this.TargetIP = GlobalParams.GlobalStatic.PrinterIP;
            this.ListenPort = GlobalParams.GlobalStatic.TransBaurateOrPort;
        }
        public string TargetIP
        {
            get { return targetIP; }
            set { targetIP = value; }
        }
        public int ListenPort
        {
            get { return listenPort; }
            set { listenPort = value; }
        }
        public int TargetPort
        {
            get { return targetPort; }
            set { targetPort = value; }
        }
        /// <summary>
        /// Returns false without opening anything when TargetIP fails validation, and also when
        /// binding or listening throws, for example because the port is already in use.
        /// </summary>
        public bool Start()
        {
            IPEndPoint ipEndPoint;
            var result = false;
            try
            {
                if (this.TargetIP.CheckIPValidate())
                {
                    // Any earlier listener is closed first, so calling Start twice rebinds instead
                    // of failing on a socket that is still open.
                    CloseSocket();
                    isStop = false;
                    m_underlyingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    ipEndPoint = new IPEndPoint(IPAddress.Any, this.ListenPort);
                    m_underlyingSocket.Bind(ipEndPoint);
                    m_underlyingSocket.Listen(2000);
                    // The printer connection and the accept loop run on separate threads, so Start
                    // returns without waiting for either; a printer that cannot be reached does
                    // not make Start return false.
                    new Thread(ConnectPrinter).Start();
                    new Thread(WaitForTcpClient).Start();

                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                LoggerManagerHelp.AddWarn("整体启动服务异常！", ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Serves one accepted client until the peer closes, isStop is set, or more than 30
        /// SocketExceptions occur in a row; any successful receive resets that count to zero.
        /// </summary>
        void ReceiveClientData(Socket client)
        {
            int recv = 0;
            while (true)
            {
                if (recv > 30)
                {
                    try
                    {
                        client.Close();
                    }
                    catch { }
                    return;
                }
                if (isStop)
                {
                    try
                    {
                        client.Close();
                    }
                    catch { }
                    return;
                }
                List<byte> globalBuffer = new List<byte>();
                // -1 means Receive waits with no timeout, so a silent client keeps this task
                // blocked until data or a close arrives.
                client.ReceiveTimeout = -1;
                try
                {
                    var bytes = new byte[1024];
                    //count 为发消息过来该客户端的长度
                    var count = client.Receive(bytes);
                    Console.WriteLine(client.Connected);
                    //count长度大于0的时候，消息正常接收
                    if (count > 0)
                    {
                        var returnByte = new byte[count];
                        Array.Copy(bytes, returnByte, count);
                        var content = new List<byte>();
                        content.AddRange(returnByte);
                        // Forwarding is on by default; a handler can set isDo to false so the
                        // message is not sent to the printer. A handler can also change the
                        // content list, and the changed bytes are what gets forwarded.
                        bool isDo = true;
                        if (ReceiveByteEvent != null)
                        {
                            ReceiveByteEvent(content, client, out isDo);
                        }
                        Console.WriteLine(Encoding.UTF8.GetString(content.ToArray()));
                        if (isDo)
                            this.SendData(content.ToArray(), client);
                        recv = 0;
                    }
                    else
                    {
                        // A receive of zero bytes means the client closed its side, so the task
                        // ends here.
                        try
                        {
                            client.Close();
                        }
                        catch { }
                        return;
                    }
                }
                catch (SocketException)
                {
                    // Counts failed receives; after the 31st in a row, the check at the top of the
                    // loop closes the client.
                    recv++;
                    if (globalBuffer.Count > 0)
                    {
                        SendData(globalBuffer.ToArray(), client);
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Holds writeLock so the write and the reply read form one exchange. The stream is not
        /// closed before writing, so the existing printer connection is reused; any reply bytes are
        /// sent back to the calling client, and errors are logged, not thrown.
        /// </summary>
        public void SendData(byte[] bs, Socket _client)
        {
            lock (writeLock)
            {
                try
                {
                    WriteByte(bs, false);
                    byte[] result = ReadAll();
                    if (result.Length > 0)
                    {
                        _client.Send(result);
                    }
                }
                catch (Exception ex)
                {
                    LoggerManagerHelp.AddFatal("打印机打印数据异常：", ex);
                }
            }
        }
        /// <summary>
        /// Replaces the printer connection and sets 100 ms read and write timeouts. All errors are
        /// swallowed: if Connect fails, m_tcpClient is left non-null while m_underlyingStream stays
        /// null.
        /// </summary>
        private void ReConn()
        {
            try
            {
                if (m_tcpClient != null)
                {
                    CloseStream();
                }
                m_tcpClient = new TcpClient();
                IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse(this.TargetIP), this.TargetPort);
                m_tcpClient.Connect(ipEndPoint);
                m_underlyingStream = m_tcpClient.GetStream();
                m_underlyingStream.ReadTimeout = 100;
                m_underlyingStream.WriteTimeout = 100;
            }
            catch
            {
            }
        }
        /// <summary>
        /// 写入字节
        /// </summary>
        /// <param name="bs"></param>
        /// <param name="isCloseStream"></param>
        /// <returns></returns>
        public bool WriteByte(byte[] bs, bool isCloseStream = true)
        {
            // Makes at most five attempts (sendCount goes 1 to 5). The default isCloseStream drops
            // the connection before each attempt, so every call reconnects. If a write fails,
            // including on a null stream left by a failed ReConn, CloseStream clears m_tcpClient,
            // so the next attempt reconnects.
            lock (socketLock)
            {
                var sendCount = 0;
                var isSend = false;
                while (true)
                {
                    if (sendCount > 4)
                    {
                        break;
                    }
                    sendCount++;
                    if (isCloseStream)
                        CloseStream();
                    if (m_tcpClient == null)
                    {
                        try
                        {
                            ReConn();
                        }
                        catch
                        {
                            this.CloseStream();
                        }
                    }
                    try
                    {
                        m_underlyingStream.Write(bs, 0, bs.Length);
                        m_underlyingStream.Flush();
                        isSend = true;
                        break;
                    }
                    catch
                    {
                        this.CloseStream();
                    }

                    // Waits 1 ms between failed attempts before retrying.
                    if (!isSend)
                        Thread.Sleep(1);
                }
                return isSend;
            }
        }
        /// <summary>
        /// Clears both fields, so the next WriteByte sees m_tcpClient as null and reconnects.
        /// </summary>
        private void CloseStream()
        {
            try
            {
                if (m_underlyingStream != null)
                {
                    m_underlyingStream.Close();
                    m_underlyingStream = null;
                }
            }
            catch { }
            try
            {
                if (m_tcpClient != null)
                {
                    try
                    {
                        m_tcpClient.Client.Dispose();
                    }
                    catch { }
                    try
                    {
                        m_tcpClient.Close();
                        m_tcpClient = null;
                        m_underlyingStream = null;
                    }
                    catch { }
                }
            }
            catch { }
        }
        /// <summary>
        /// Disconnect is usually not valid on a listening socket, so its error is ignored and the
        /// socket is still closed and released.
        /// </summary>
        void CloseSocket()
        {
            try
            {
                if (m_underlyingSocket != null)
                {
                    try
                    {
                        m_underlyingSocket.Disconnect(true);
                    }
                    catch { }
                    m_underlyingSocket.Close();
                    m_underlyingSocket.Dispose();
                    m_underlyingSocket = null;
                }
            }
            catch { }
        }
        /// <summary>
        /// 写入字节
        /// </summary>
        /// <param name="content"></param>
        /// <param name="_encode"></param>
        /// <returns></returns>
        public bool WriteByte(string content, Encoding _encode)
        {
            // Converts the text with the given encoding and sends it with the default
            // isCloseStream, which makes a fresh connection.
            var bytes = PrinterContent.GetByte(content, _encode);
            return WriteByte(bytes);
        }
        /// <summary>
        /// 接收数据不全时循环读取完整
        /// </summary>
        /// <returns></returns>
        private byte[] ReadAll()
        {
            // Keeps reading 1024-byte chunks until Read returns 0 or throws. With the 200 ms
            // timeout, the loop normally ends on the timeout exception, and the bytes gathered so
            // far are returned; for example, 1500 bytes arrive as 1024 + 476, then the timeout
            // stops the loop.
            lock (readLock)
            {
                byte[] result;
                byte[] buffer = new byte[] { };
                int rd;
                List<byte> bufferList = new List<byte>();
                try
                {
                    // This timeout stays on the stream, replacing the 100 ms that ReConn set.
                    m_underlyingStream.ReadTimeout = 200;
                    do
                    {
                        buffer = new byte[1024];
                        rd = m_underlyingStream.Read(buffer, 0, buffer.Length);
                        if (rd > 0)
                        {
                            result = new byte[rd];
                            Array.Copy(buffer, result, rd);
                            bufferList.AddRange(result);
                        }
                    } while (rd > 0);
                }
                catch (Exception)
                {

                }
                result = bufferList.ToArray();
                return result;
            }
        }
        /// <summary>
        /// Raised for each received client message before it is forwarded; see the isDo handling in
        /// ReceiveClientData.
        /// </summary>
        public event ReceiveByteHandle ReceiveByteEvent;

        bool isStop = false;
        /// <summary>
        /// Always returns true, even when the connect below fails, which is only logged.
        /// </summary>
        public bool Stop()
        {
            isStop = true;
            try
            {
                if (m_underlyingSocket != null)
                {
                    TcpClient tcpClient = new TcpClient();
                    IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), this.TargetPort);
                    tcpClient.Connect(ipEndPoint);
                    tcpClient.Close();
                }
            }
            catch (Exception ex)
            {
                LoggerManagerHelp.AddFatal("断开Socket异常", ex);
            }
            CloseSocket();
            return true;
        }

        /// <summary>
        /// Run on its own thread by Start to set up the printer connection ahead of the first
        /// write.
        /// </summary>
        private void ConnectPrinter()
        {
            CloseStream();
            ReConn();
        }
        private void WaitForTcpClient()
        {
            try
            {
                while (true)
                {
                    LoggerManagerHelp.AddWarn("等待客户端发送请求...");
                    // Blocks until a client connects. Once CloseSocket closes the listener, Accept
                    // throws, which is logged and ends the loop.
                    Socket _socketClient = m_underlyingSocket.Accept();
                    // A connection accepted after Stop is closed at once and ends the accept loop.
                    if (isStop)
                    {
                        _socketClient.Close();
                        m_underlyingSocket.Close();
                        return;
                    }
                    // Each client gets its own task, so many clients can be served at once, with
                    // all of their printer traffic going through writeLock.
                    Task checktask = new Task(() => ReceiveClientData(_socketClient));
                    checktask.Start();
                }
            }
            catch (SocketException ex)
            {
                LoggerManagerHelp.AddWarn("WaitForTcpClient方法异常", ex);
            }
            catch (Exception e)
            {
                LoggerManagerHelp.AddWarn("WaitForTcpClient方法异常", e);
            }
        }
    }
}
