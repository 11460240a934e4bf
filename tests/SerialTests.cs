/*
 * Tests the serial printer helper and the serial forwarder over pairs of pseudo-terminals joined
 * by socat, so the run needs socat installed. SerialCable.Read polls the far end until enough
 * bytes arrive or time runs out. An empty string from Read means nothing arrived.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using GlobalParams;
using RenteRa;
using Xunit;

namespace RenteRa.Tests
{
    public class SerialPortPrinterTests
    {
        [Fact]
        public void Print_ArrivesAtTheOtherEndAndReopensAClosedPort()
        {
            using (SerialCable cable = new SerialCable())
            using (SerialPort other = SerialCable.Open(cable.B))
            {
                // Model takes a SerialPort object, not a port name, and the printer's Open opens
                // it.
                SerialPort port = new SerialPort(cable.A, 9600);
                SerialPortPrinter printer = new SerialPortPrinter { Model = port };
                Assert.True(printer.Open());
                Assert.True(printer.Print("Hi\\n", Encoding.UTF8));
                Assert.Equal("Hi\n", SerialCable.Read(other, 3));
                // The port is closed behind the printer's back, and the next Print must reopen it
                // and still deliver.
                port.Close();
                Assert.True(printer.Print("again", Encoding.UTF8));
                Assert.Equal("again", SerialCable.Read(other, 5));
                // The printer list is exactly the system's serial port names.
                Assert.Equal(SerialPort.GetPortNames(), printer.GetPrinterList());
                printer.Close();
            }
        }

        [Fact]
        public void PrintAndModel_RefuseWhatIsNoSerialPort()
        {
            SerialPortPrinter printer = new SerialPortPrinter();
            // With no Model, Print returns false. A string Model throws Exception.
            Assert.False(printer.Print("Hi", Encoding.UTF8));
            Assert.Throws<Exception>(() => printer.Model = "COM1");
        }
    }

    [Collection("GlobalStatic")]
    public class SerialPortTransferDataTests
    {
        [Fact]
        public void Start_ForwardsTheSourceToThePrinterUntilStop()
        {
            using (SerialCable source = new SerialCable())
            using (SerialCable printer = new SerialCable())
            using (SerialPort sender = SerialCable.Open(source.B))
            using (SerialPort printerEnd = SerialCable.Open(printer.B))
            {
                // The forwarder reads the source port and its baud rate from TransPrinterIPOrCom
                // and TransBaurateOrPort, and the printer port and its baud rate from LPTNumber
                // and PrinterPort.
                GlobalStatic.TransPrinterIPOrCom = source.A;
                GlobalStatic.TransBaurateOrPort = 9600;
                GlobalStatic.LPTNumber = printer.A;
                GlobalStatic.PrinterPort = 9600;
                SerialPortTransferData transfer = new SerialPortTransferData();
                bool forward = true;
                int blocks = 0;
                // Called for each block read from the source. Setting the out value to true
                // forwards the block and false holds it back; blocks counts the calls.
                transfer.ReceiveByteEvent += (byte[] bs, SerialPort at, out bool isCloseStream) =>
                {
                    blocks++;
                    isCloseStream = forward;
                };
                Assert.True(transfer.Start());
                sender.Write("forward");
                Assert.Equal("forward", SerialCable.Read(printerEnd, 7));

                forward = false;
                sender.Write("held");
                // Waiting for exactly two calls assumes "forward" arrived as one block and "held"
                // as the second.
                Assert.True(SpinWait.SpinUntil(() => blocks == 2, 5000));
                // Nothing may reach the printer end within 1 s while the handler holds data back.
                Assert.Equal("", SerialCable.Read(printerEnd, 1, 1000));

                // WriteByte still reaches the printer while forwarding is held, and the escape
                // becomes a real newline.
                Assert.True(transfer.WriteByte("own\\n", Encoding.UTF8));
                Assert.Equal("own\n", SerialCable.Read(printerEnd, 4));

                forward = true;
                Assert.True(transfer.Stop());
                // The forwarder must restart after Stop and resume forwarding.
                Assert.True(transfer.Start());
                sender.Write("again");
                Assert.Equal("again", SerialCable.Read(printerEnd, 5));

                Assert.True(transfer.Stop());
                sender.Write("late");
                // After Stop, data on the source must not reach the printer; Read waits 2.5 s to
                // show that.
                Assert.Equal("", SerialCable.Read(printerEnd, 1, 2500));
            }
        }

        [Fact]
        public void Start_FailsWithoutASourcePort()
        {
            // An empty source port name makes Start return false.
            GlobalStatic.TransPrinterIPOrCom = "";
            GlobalStatic.LPTNumber = "printer";
            Assert.False(new SerialPortTransferData().Start());
        }
    }

    /// <summary>
    /// Two pseudo-terminals A and B joined by socat like a null-modem cable; Dispose ends socat.
    /// </summary>
    internal sealed class SerialCable : IDisposable
    {
        /// <summary>
        /// Each cable gets its own temporary folder, so the A and B links of parallel cables never
        /// clash.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly Process socat;

        public SerialCable()
        {
            // raw with echo=0 passes bytes unchanged and sends nothing back to the writer. Each
            // link option creates a path that names one end of the pair.
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + B);
            // Waits up to 5 s for both links to appear. The result is ignored, so a slow start
            // shows up later as a failure to open.
            SpinWait.SpinUntil(() => File.Exists(A) && File.Exists(B), 5000);
        }

        public string A
        {
            get { return Path.Combine(folder, "A"); }
        }

        public string B
        {
            get { return Path.Combine(folder, "B"); }
        }

        public static SerialPort Open(string name)
        {
            SerialPort port = new SerialPort(name, 9600);
            port.Open();
            return port;
        }

        /// <summary>
        /// What arrives at the port, up to count bytes, within the given milliseconds.
        /// </summary>
        public static string Read(SerialPort port, int count, int milliseconds = 5000)
        {
            List<byte> data = new List<byte>();
            Stopwatch watch = Stopwatch.StartNew();
            // Stops at count bytes or when the time is up, whichever comes first, then decodes the
            // bytes as UTF-8.
            while (data.Count < count && watch.ElapsedMilliseconds < milliseconds)
            {
                if (port.BytesToRead > 0)
                {
                    data.Add((byte)port.ReadByte());
                }
                else
                {
                    Thread.Sleep(20);
                }
            }
            return Encoding.UTF8.GetString(data.ToArray());
        }

        public void Dispose()
        {
            // Ending socat removes both pseudo-terminals before the folder holding their links is
            // deleted.
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
