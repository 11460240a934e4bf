/*
 * Checks how PrinterContent.GetByte turns text into printer bytes: escape sequences, the requested
 * encoding, and <qrcode>/<barcode> markers rendered as raster images. Describe scans the output
 * and decodes each image back with ZXing, so expectations are readable strings.
 */
using System.Text;
using RenteRa;
using Xunit;
using ZXing;
using ZXing.Common;

namespace RenteRa.Tests
{
    public class PrinterContentTests
    {
        [Fact]
        public void GetByte_TurnsEscapesIntoControlCharacters()
        {
            // The literal "\\n" is a backslash and an n, and the result must be the single newline
            // byte.
            Assert.Equal(Encoding.UTF8.GetBytes("Hi\nthere"), PrinterContent.GetByte("Hi\\nthere", Encoding.UTF8));
        }

        [Fact]
        public void GetByte_EncodesTheTextInTheRequestedEncoding()
        {
            // "é" is one byte, 0xE9, in Latin-1 but two bytes in UTF-8, so this proves the
            // encoding argument is used.
            Assert.Equal(new byte[] { 0xE9 }, PrinterContent.GetByte("é", Encoding.Latin1));
        }

        [Theory]
        [InlineData("Hi<qrcode>https://example.com/x<qrcode>Bye", "Hi[QR_CODE 200x200 https://example.com/x]Bye")]
        [InlineData("Hi<barcode>12345678<barcode>Bye", "Hi[CODE_128 320x80 12345678]Bye")]
        [InlineData("Hi<qrcode>Q<qrcode><barcode>12345678<barcode>Bye", "Hi[QR_CODE 200x200 Q][CODE_128 320x80 12345678]Bye")]
        [InlineData("<qrcode>Q<qrcode>Bye", "[QR_CODE 200x200 Q]Bye")]
        [InlineData("<barcode>12345678<barcode>Bye", "[CODE_128 320x80 12345678]Bye")]
        public void GetByte_PrintsCodesBetweenMarkersAsRasterImages(string content, string expected)
        {
            // The images must decode as QR 200x200 and CODE_128 320x80, placed exactly where the
            // markers stood among the text.
            Assert.Equal(expected, Describe(PrinterContent.GetByte(content, Encoding.UTF8)));
        }

        [Fact]
        public void GetHexString_ShowsEachByteAsHex()
        {
            // Each byte is written as "[" followed by two uppercase hex digits.
            Assert.Equal("[1B[40[0A", PublicPrinterHelper.GetHexString(new byte[] { 0x1B, 0x40, 0x0A }));
        }

        /// <summary>
        /// Text as it is; each GS v 0 raster image decoded by ZXing as [format widthxheight text].
        /// </summary>
        private static string Describe(byte[] bytes)
        {
            StringBuilder result = new StringBuilder();
            int i = 0;
            while (i < bytes.Length)
            {
                // Any byte not starting a GS v 0 header in mode 0 is copied as one character,
                // which fits the ASCII text these cases use.
                if (bytes[i] != 0x1D || bytes[i + 1] != 0x76 || bytes[i + 2] != 0x30 || bytes[i + 3] != 0x00)
                {
                    result.Append((char)bytes[i++]);
                    continue;
                }
                // Both sizes are little-endian 16-bit values: width in bytes, height in dots. For
                // example, a 320-dot-wide barcode has widthBytes 40, sent as 40, 0.
                int widthBytes = bytes[i + 4] + bytes[i + 5] * 256, height = bytes[i + 6] + bytes[i + 7] * 256;
                byte[] gray = new byte[widthBytes * 8 * height];
                for (int dot = 0; dot < gray.Length; dot++)
                {
                    // Bits are read most significant first, and a set bit is a black dot, giving
                    // gray 0. For example, dot 9 is bit 0x40 of the second data byte.
                    gray[dot] = (byte)((bytes[i + 8 + dot / 8] & (0x80 >> dot % 8)) != 0 ? 0 : 255);
                }
                LuminanceSource source = new RGBLuminanceSource(gray, widthBytes * 8, height, RGBLuminanceSource.BitmapFormat.Gray8);
                Result code = new MultiFormatReader().decode(new BinaryBitmap(new HybridBinarizer(source)));
                result.AppendFormat("[{0} {1}x{2} {3}]", code.BarcodeFormat, widthBytes * 8, height, code.Text);
                // Skips the 8-byte header and the widthBytes × height data bytes.
                i += 8 + widthBytes * height;
            }
            return result.ToString();
        }
    }
}
