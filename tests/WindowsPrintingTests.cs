/*
 * Tests the driver printer helper, the parallel-port helper and LPTPrinter by creating files in
 * the working directory and checking what gets written into them. The files are left behind after
 * the tests.
 */
using System;
using System.IO;
using System.Text;
using GlobalParams;
using RenteRa;
using Xunit;

namespace RenteRa.Tests
{
    /// <summary>
    /// Printers and ports of the stand-ins in stubs/: printers/&lt;name&gt; is an installed printer, a file of a port's name an attached port.
    /// </summary>
    public class WindowsPrintingTests
    {
        [Fact]
        public void DriverPrinterHelper_PrintsToAnInstalledPrinterAndListsIt()
        {
            Directory.CreateDirectory("printers");
            File.WriteAllText("printers/Receipt", "");
            // For this helper, Model is the printer name as a string.
            DriverPrinterHelper printer = new DriverPrinterHelper { Model = "Receipt" };
            Assert.True(printer.Open());
            Assert.True(printer.Print("Hi\\n", Encoding.UTF8));
            // The printer's file holds exactly the printed bytes, with the escape turned into a
            // newline.
            Assert.Equal("Hi\n", File.ReadAllText("printers/Receipt"));
            Assert.Contains("Receipt", printer.GetPrinterList());
        }

        [Theory]
        [InlineData("NotInstalled")]
        [InlineData("")]
        public void DriverPrinterHelper_DoesNotPrintWithoutAnInstalledPrinter(string name)
        {
            // Both an unknown name and an empty name make Print return false rather than throw.
            Assert.False(new DriverPrinterHelper { Model = name }.Print("Hi", Encoding.UTF8));
        }

        [Fact]
        public void LPTPrinterHelper_PrintsToAnAttachedPort()
        {
            File.WriteAllText("LPT1", "");
            // Model is the port name, and printing writes into the file of that name.
            Assert.True(new LPTPrinterHelper { Model = "LPT1" }.Print("Hi\\n", Encoding.UTF8));
            Assert.Equal("Hi\n", File.ReadAllText("LPT1"));
        }

        [Fact]
        public void LPTPrinterHelper_RefusesAPortThatIsNotAttachedOrAModelThatIsNoName()
        {
            Assert.False(new LPTPrinterHelper { Model = "LPT9" }.Print("Hi", Encoding.UTF8));
            // A non-string Model throws Exception carrying the YES_MODAL_NAME_FAILED message.
            Exception error = Assert.Throws<Exception>(() => new LPTPrinterHelper().Model = 1);
            Assert.Equal(PrinterParams.YES_MODAL_NAME_FAILED, error.Message);
        }

        [Fact]
        public void LPTPrinterHelper_ListsTheModels()
        {
            // The list holds the three model constants in this order, not the attached ports.
            Assert.Equal(new[] { PrinterParams.JZJ_LPT250K, PrinterParams.JZJ_LPT100K, PrinterParams.Epson_TM_U }, new LPTPrinterHelper().GetPrinterList());
        }

        [Fact]
        public void LPTPrinter_SendsACommandToAnAttachedPort()
        {
            File.WriteAllText("LPT2", "");
            // SendCommand writes the given bytes unchanged.
            Assert.True(new LPTPrinter("LPT2").SendCommand(new byte[] { 0x1B, 0x40 }));
            Assert.Equal(new byte[] { 0x1B, 0x40 }, File.ReadAllBytes("LPT2"));
        }

        [Fact]
        public void LPTPrinter_RefusesAPortThatIsNotAttachedAndAnEmptyCommand()
        {
            File.WriteAllText("LPT3", "");
            LPTPrinter printer = new LPTPrinter("LPT3");
            // getStatus is false for a port with no file. SendCommand refuses both an empty array
            // and null.
            Assert.False(new LPTPrinter("LPT9").getStatus());
            Assert.False(printer.SendCommand(new byte[0]));
            Assert.False(printer.SendCommand(null));
        }
    }
}
