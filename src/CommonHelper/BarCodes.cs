/*
 * Encodes text as a QR or Code 128 symbol with ZXing and packs the resulting module matrix into an
 * ESC/POS GS v 0 raster command. Both public methods take sizes in millimetres and share
 * GetRaster, which scales them to printer dots and emits an eight-byte header followed by the dot
 * rows, top to bottom.
 */
using System.Collections.Generic;
using ZXing;
using ZXing.Common;

namespace CommonHelper
{
    /// <summary>
    /// 二维码、条形码转为ESC/POS光栅位图（GS v 0），尺寸单位为毫米，每毫米8点
    /// </summary>
    public class BarCodes
    {
        private const int DotsPerMillimetre = 8;

        /// <summary>
        /// 二维码
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="size">边长（毫米）</param>
        public static byte[] GetQrCode(string content, int size)
        {
            return GetRaster(content, BarcodeFormat.QR_CODE, size, size);
        }

        /// <summary>
        /// 条形码（Code 128）
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="width">宽（毫米）</param>
        /// <param name="height">高（毫米）</param>
        public static byte[] GetBarCode(string content, int width, int height)
        {
            return GetRaster(content, BarcodeFormat.CODE_128, width, height);
        }

        private static byte[] GetRaster(string content, BarcodeFormat format, int width, int height)
        {
            Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object> { { EncodeHintType.CHARACTER_SET, "UTF-8" } };
            // Sizes are requested in dots, so a 30 mm QR code asks for 240 by 240. The header
            // below reads the size back from the returned matrix rather than from this request.
            BitMatrix matrix = new MultiFormatWriter().encode(content, format, width * DotsPerMillimetre, height * DotsPerMillimetre, hints);
            // Each row is padded up to whole bytes. A 385-dot-wide matrix gives (385 + 7) / 8 = 49
            // bytes, and the last byte holds one real dot and seven zero bits.
            int widthBytes = (matrix.Width + 7) / 8;
            // The bytes are GS v 0 with mode 0, then the width in bytes and the height in dots,
            // each written low byte then high byte. A width of 300 bytes would give 44, 1.
            List<byte> result = new List<byte> { 0x1D, 0x76, 0x30, 0x00, (byte)(widthBytes % 256), (byte)(widthBytes / 256), (byte)(matrix.Height % 256), (byte)(matrix.Height / 256) };
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < widthBytes * 8; x += 8)
                {
                    byte b = 0;
                    for (int bit = 0; bit < 8 && x + bit < matrix.Width; bit++)
                    {
                        if (matrix[x + bit, y])
                        {
                            // The leftmost dot of each group goes in the most significant bit.
                            // Bits past matrix.Width are never set, so the padding prints blank.
                            b |= (byte)(0x80 >> bit);
                        }
                    }
                    result.Add(b);
                }
            }
            return result.ToArray();
        }
    }
}
