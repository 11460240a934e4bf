/*
 * Runs Program.Main with command-line arguments: "print net ip port" must send the test page to a
 * local listener and return 0, and an incomplete argument list must return 1.
 */
using System.Text;
using RenteRa;
using Xunit;

namespace RenteRa.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void PrintNet_PrintsTheTestPage()
        {
            using (TestNetPrinter printer = new TestNetPrinter())
            {
                byte[] page = PrinterContent.GetByte(PrinterContent.GetTestPrinterContent, Encoding.Default);
                Assert.Equal(0, Program.Main(new[] { "print", "net", "127.0.0.1", printer.Port.ToString() }));
                // The whole payload must equal GetByte of the test content in Encoding.Default.
                Assert.Equal(page, printer.Receive(page.Length));
            }
        }

        [Fact]
        public void WrongArguments_PrintTheUsageAndExitWithOne()
        {
            Assert.Equal(1, Program.Main(new[] { "print", "net", "127.0.0.1" }));
        }
    }
}
