/*
 * Command-line entry that maps arguments onto the printer helpers. It can list printer names for
 * one connection kind, print one text through it, or start a forwarder and run it until Enter.
 * CreatePrinter picks the helper from args[1], and Main checks the argument count for each command
 * before it reads positions. Any form that matches no branch, or a number that fails to parse,
 * falls through to printing Usage and returning 1.
 */
using System;
using System.IO.Ports;
using System.Text;
using GlobalParams;

namespace RenteRa
{
    /// <summary>
    /// 程序入口：列出打印机、打印、转发打印数据
    /// </summary>
    public class Program
    {
        private const string Usage = "用法：\n"
            + "  PrintServer list <net|driver|lpt|serial>\n"
            + "  PrintServer print net <IP> <端口> [内容]\n"
            + "  PrintServer print driver <打印机名称> [内容]\n"
            + "  PrintServer print lpt <端口名称> [内容]\n"
            + "  PrintServer print serial <串口> <波特率> [内容]\n"
            + "  PrintServer forward socket <打印机IP> <打印机端口> <监听端口>\n"
            + "  PrintServer forward serial <转发源串口> <转发源波特率> <打印机串口> <打印机波特率>";

        public static int Main(string[] args)
        {
            try
            {
                // helper is null when args[1] is not a printer kind, such as "socket", so the list
                // and print branches test it.
                IPrinterHelper helper = args.Length >= 2 ? CreatePrinter(args[1]) : null;
                if (args.Length == 2 && args[0] == "list" && helper != null)
                {
                    foreach (string name in helper.GetPrinterList())
                    {
                        Console.WriteLine(name);
                    }
                    return 0;
                }
                int textIndex = args.Length >= 2 && (args[1] == "net" || args[1] == "serial") ? 4 : 3;
                if (args.Length >= textIndex && args.Length <= textIndex + 1 && args[0] == "print" && helper != null)
                {
                    // Model is typed by kind: an M_NetPrinter for net, an opened-later SerialPort
                    // for serial, and otherwise the printer or port name as a string.
                    helper.Model = args[1] == "net" ? new M_NetPrinter { IP = args[2], RemotePort = int.Parse(args[3]) }
                        : args[1] == "serial" ? new SerialPort(args[2], int.Parse(args[3])) : (object)args[2];
                    string text = args.Length > textIndex ? args[textIndex] : PrinterContent.GetTestPrinterContent;
                    // Print runs only if Open succeeds, and Close is called in either case.
                    bool printed = helper.Open() && helper.Print(text, Encoding.Default);
                    helper.Close();
                    Console.WriteLine(printed ? "打印成功" : "打印失败");
                    return printed ? 0 : 1;
                }
                if (args.Length == 5 && args[0] == "forward" && args[1] == "socket")
                {
                    GlobalStatic.PrinterIP = args[2];
                    GlobalStatic.PrinterPort = int.Parse(args[3]);
                    GlobalStatic.TransBaurateOrPort = int.Parse(args[4]);
                    return Forward(new SocketTransferData());
                }
                if (args.Length == 6 && args[0] == "forward" && args[1] == "serial")
                {
                    // The source serial port and baud go to TransPrinterIPOrCom and
                    // TransBaurateOrPort. The printer's port goes to LPTNumber and its baud to
                    // PrinterPort.
                    GlobalStatic.TransPrinterIPOrCom = args[2];
                    GlobalStatic.TransBaurateOrPort = int.Parse(args[3]);
                    GlobalStatic.LPTNumber = args[4];
                    GlobalStatic.PrinterPort = int.Parse(args[5]);
                    return Forward(new SerialPortTransferData());
                }
            }
            catch (FormatException)
            {
            }
            catch (Exception ex)
            {
                // A bad number from int.Parse is caught above and falls through to the usage text.
                // Other errors print only their message.
                Console.WriteLine(ex.Message);
                return 1;
            }
            Console.WriteLine(Usage);
            return 1;
        }

        /// <summary>
        /// 按类型创建打印机
        /// </summary>
        private static IPrinterHelper CreatePrinter(string kind)
        {
            switch (kind)
            {
                case "net":
                    return new NetPrinterHelper();
                case "driver":
                    return new DriverPrinterHelper();
                case "lpt":
                    return new LPTPrinterHelper();
                case "serial":
                    return new SerialPortPrinter();
                default:
                    return null;
            }
        }

        /// <summary>
        /// 启动转发，直到输入一行或输入结束后停止
        /// </summary>
        private static int Forward(ITransDataPrinter transfer)
        {
            // Stop is reached only after Start succeeds and ReadLine returns, which also happens
            // at end of input.
            if (!transfer.Start())
            {
                Console.WriteLine("转发启动失败");
                return 1;
            }
            Console.WriteLine("转发已启动，按回车停止");
            Console.ReadLine();
            transfer.Stop();
            return 0;
        }
    }
}
