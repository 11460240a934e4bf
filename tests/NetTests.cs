/*
 * Tests the network printer helper and the socket forwarder against TestNetPrinter, a loopback TCP
 * listener that records every byte it gets and answers each received block with "ACK". The
 * forwarder reads its printer address and listening port from GlobalStatic, so each forwarder test
 * sets those properties before it calls Start. Ports come from the operating system, either
 * through port 0 or through FreePort, so parallel runs do not collide on fixed numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GlobalParams;
using RenteRa;
using Xunit;

namespace RenteRa.Tests
{
    public class NetPrinterHelperTests
    {
        [Fact]
        public void Print_SendsTheBytesToTheNetworkPrinter()
        {
            using (TestNetPrinter listener = new TestNetPrinter())
            {
                NetPrinterHelper printer = new NetPrinterHelper();
                printer.Model = new M_NetPrinter { IP = "127.0.0.1", RemotePort = listener.Port };
                Assert.True(printer.Open());
                // The source literal "Hi\\n" is four characters with a backslash and an n, while
                // the listener expects three bytes with a real newline. Print therefore turns the
                // escape into the control character before it sends.
                Assert.True(printer.Print("Hi\\n", Encoding.UTF8));
                Assert.Equal("Hi\n", Encoding.UTF8.GetString(listener.Receive(3)));
                printer.Close();
            }
        }

        [Fact]
        public void ModelAndOpen_RefuseWhatIsNoNetworkPrinter()
        {
            NetPrinterHelper printer = new NetPrinterHelper();
            // With no Model set, Open and Print report failure by returning false. Assigning a
            // plain string to Model throws instead, and Assert.Throws matches only the exact
            // Exception type.
            Assert.False(printer.Open());
            Assert.False(printer.Print(new byte[] { 0x1B, 0x40 }));
            Assert.Throws<Exception>(() => printer.Model = "127.0.0.1");
        }

        [Fact]
        public void Open_ConnectsOnceThePrinterIsReachable()
        {
            // FreePort returns a port with no listener, so the first Open throws SocketException
            // rather than returning false. A listener is then started on that same port, and the
            // same helper instance connects, which shows Open can be retried after a failure.
            int port = TestNetPrinter.FreePort();
            NetPrinterHelper printer = new NetPrinterHelper();
            printer.Model = new M_NetPrinter { IP = "127.0.0.1", RemotePort = port };
            Assert.Throws<SocketException>(() => printer.Open());
            using (new TestNetPrinter(port))
            {
                Assert.True(printer.Open());
            }
        }
    }

    /// <summary>
    /// Both forwarder classes share the "GlobalStatic" collection, so xUnit does not run them in
    /// parallel while they overwrite the same static settings.
    /// </summary>
    [Collection("GlobalStatic")]
    public class SocketTransferDataTests
    {
        [Fact]
        public void Start_ForwardsClientDataToThePrinterAndRelaysItsAnswer()
        {
            using (TestNetPrinter printer = new TestNetPrinter())
            {
                int listenPort = TestNetPrinter.FreePort();
                GlobalStatic.PrinterIP = "127.0.0.1";
                GlobalStatic.PrinterPort = printer.Port;
                GlobalStatic.TransBaurateOrPort = listenPort;
                // The forwarder is constructed only after the three settings are in place, because
                // its target and listening port come from them.
                SocketTransferData transfer = new SocketTransferData();
                Assert.True(transfer.Start());
                using (TcpClient client = new TcpClient("127.0.0.1", listenPort))
                {
                    client.GetStream().Write(Encoding.ASCII.GetBytes("hello"));
                    // The listener's "ACK" reply must travel back through the forwarder to the
                    // original client. ReadExactly waits for all three bytes, with a limit of 5 s.
                    Assert.Equal("hello", Encoding.ASCII.GetString(printer.Receive(5)));
                    byte[] answer = new byte[3];
                    client.GetStream().ReadTimeout = 5000;
                    client.GetStream().ReadExactly(answer);
                    Assert.Equal("ACK", Encoding.ASCII.GetString(answer));
                }
                // WriteByte reaches the printer with no client connected. The listener's buffer
                // keeps everything across connections, so the expected total is "hello" plus
                // "world", which is 10 bytes.
                Assert.True(transfer.WriteByte("world", Encoding.UTF8));
                Assert.Equal("helloworld", Encoding.ASCII.GetString(printer.Receive(10)));
                transfer.Stop();
                // After Stop, Start must be able to bind the same listening port again and keep
                // forwarding.
                Assert.True(transfer.Start());
                using (TcpClient client = new TcpClient("127.0.0.1", listenPort))
                {
                    client.GetStream().Write(Encoding.ASCII.GetBytes("again"));
                    Assert.Equal("helloworldagain", Encoding.ASCII.GetString(printer.Receive(15)));
                }
                transfer.Stop();
            }
        }

        [Fact]
        public void Start_FailsWhenThePrinterIPIsNoIPAddress()
        {
            // A host name that is not a literal IP address makes Start return false instead of
            // throwing.
            GlobalStatic.PrinterIP = "printer";
            Assert.False(new SocketTransferData().Start());
        }
    }

    /// <summary>
    /// A TCP listener on 127.0.0.1 in the place of a network printer: keeps what arrives, answers each block with "ACK".
    /// </summary>
    internal sealed class TestNetPrinter : IDisposable
    {
        private readonly TcpListener listener;
        /// <summary>
        /// Shared by every connection thread, so writes and snapshots take a lock on it.
        /// </summary>
        private readonly List<byte> received = new List<byte>();

        /// <summary>
        /// Port 0 lets the operating system pick a free port, and Port reads the actual number
        /// back.
        /// </summary>
        public TestNetPrinter(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // The accept loop runs on its own thread and hands each connection to another thread.
            // The loop ends only when Dispose stops the listener and AcceptSocket throws, which
            // Run swallows.
            Run(() =>
            {
                while (true)
                {
                    Socket client = listener.AcceptSocket();
                    Run(() => Answer(client));
                }
            });
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// All that arrived, once it is at least count bytes or after 5 seconds.
        /// </summary>
        public byte[] Receive(int count)
        {
            // Polls at most 100 times at 50 ms, about 5 s in all. It returns everything received
            // so far, which may be fewer or more bytes than count.
            for (int i = 0; i < 100 && received.Count < count; i++)
            {
                Thread.Sleep(50);
            }
            lock (received)
            {
                return received.ToArray();
            }
        }

        /// <summary>
        /// A port on 127.0.0.1 that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // The listener is bound to port 0, the assigned number is read, and the listener is
            // stopped, which leaves that port unbound.
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        /// <summary>
        /// Background threads do not keep the test process alive. Exceptions are swallowed because
        /// closing the listener or a socket makes the blocked call throw.
        /// </summary>
        private static void Run(ThreadStart work)
        {
            new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception)
                {
                    // the listener or the connection was closed
                }
            }) { IsBackground = true }.Start();
        }

        private void Answer(Socket client)
        {
            using (client)
            {
                byte[] buffer = new byte[4096];
                int count;
                // Receive returns 0 once the peer closes, which ends the loop and disposes the
                // socket. One "ACK" is sent per Receive call, so per block and not per byte.
                while ((count = client.Receive(buffer)) > 0)
                {
                    lock (received)
                    {
                        received.AddRange(buffer.Take(count));
                    }
                    client.Send(Encoding.ASCII.GetBytes("ACK"));
                }
            }
        }

        public void Dispose()
        {
            // Stopping the listener ends the accept loop. Connections already open keep their
            // threads until the peer closes.
            listener.Stop();
        }
    }
}
