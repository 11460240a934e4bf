/*
 * Converts a text ticket into printer bytes, splitting out one QR code section and one barcode
 * section marked by paired <qrcode> and <barcode> tags. Plain text is encoded with the given
 * encoding after its escape sequences are expanded. The tagged values are passed to BarCodes,
 * which returns their bytes. Output order is always leading text, QR code, barcode, then trailing
 * text. A fixed sample ticket is also provided for test prints.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using CommonHelper;
using System.Text.RegularExpressions;
namespace RenteRa
{
    public class PrinterContent
    {
        public static byte[] GetByte(string _content, Encoding _Encode)//打印的文字内容
        {
            // Encoding and decoding the text once replaces any characters the encoding cannot
            // represent, and this happens before any tag positions are taken.
            _content = _Encode.GetString(_Encode.GetBytes(_content));

            int startQrcodeID = _content.IndexOf("<qrcode>");
            int endQrcodeID = _content.LastIndexOf("<qrcode>");
            int startBarID = _content.IndexOf("<barcode>");
            int endBarID = _content.LastIndexOf("<barcode>");
            string printContent = string.Empty;
            string qrcode = string.Empty;
            string barcode = string.Empty;
            string endPrint = string.Empty;
            List<byte> bytePrintResult = new List<byte>();

            // Example: for ab<qrcode>X<qrcode>cd the tags start at 2 and 11, so qrcode is
            // Substring(10, 1) = X and endPrint is cd. The offsets 8 and 9 are the tag lengths.
            if (startQrcodeID >= 0)
            {
                printContent = _content.Substring(0, startQrcodeID);
                qrcode = _content.Substring(startQrcodeID + 8, endQrcodeID - startQrcodeID - 8);
                if (startBarID > 0)
                {
                    barcode = _content.Substring(startBarID + 9, endBarID - startBarID - 9);
                    endPrint = _content.Substring(endBarID + 9);
                }
                else
                {
                    barcode = null;
                    endPrint = _content.Substring(endQrcodeID + 8);
                }
            }
            else
            {
                // Without a QR tag, the text before the first barcode tag is the leading text and
                // the text after the last barcode tag is the trailing text.
                qrcode = null;
                if (startBarID >= 0)
                {
                    printContent = _content.Substring(0, startBarID);
                    barcode = _content.Substring(startBarID + 9, endBarID - startBarID - 9);
                    endPrint = _content.Substring(endBarID + 9);
                }
                else
                {
                    printContent = _content;
                    endPrint = null;
                    barcode = null;
                }
            }

            // Sections that are empty or only whitespace are dropped. Regex.Unescape turns written
            // sequences such as \n into real control characters.
            if (!string.IsNullOrWhiteSpace(printContent))
            {
                bytePrintResult.AddRange(_Encode.GetBytes(Regex.Unescape(printContent)));
            }
            if (!string.IsNullOrWhiteSpace(qrcode))
            {
                byte[] _qrcode = BarCodes.GetQrCode(qrcode, 25);
                bytePrintResult.AddRange(_qrcode);
            }
            if (!string.IsNullOrWhiteSpace(barcode))
            {
                byte[] _barcode = BarCodes.GetBarCode(barcode, 40, 10);
                bytePrintResult.AddRange(_barcode);
            }
            if (!string.IsNullOrWhiteSpace(endPrint))
            {
                bytePrintResult.AddRange(_Encode.GetBytes(Regex.Unescape(endPrint)));
            }
            return bytePrintResult.ToArray();
        }

        /// <summary>
        /// Returns a fixed sample ticket with no tags, so GetByte emits it as plain text only.
        /// </summary>
        public static string GetTestPrinterContent
        {
            get
            {
                return "                         快  递 的 自 助 打 印\n\n示例快递(示例网点)  「第22092138-01张/共 1 张」0000   4545 2013-07-17  13:49:14\n\n寄件人: 张三      电话华为      4564     客户编号: \n\n地址:示例省 示例市 示例区 示例路1号营业厅\n===============================================\r\n收件人:李四           电话: 13000000000\r\n\r\n地址: 示例市示例区示例路2号\r\n===============================================\r\n物品:文件               ($0.00)\n件数: 1 \n重量:0.0kg             声明价值:￥50.18\n是否保价:副本单           " +
                    "  保价费:￥0.00\n收派员:无名                       电话:13000000001\n寄件日期: 2013-07-17  13:49:14\n\n备注 计费重量 保价费0.0 声明价值费 手续费50.0 运费0.0 四舍五入-0.0(精确到1.0)\n其他费用1.0 其他备注1.0 其他备注22.0\n\n .\n .\n ";
            }
        }
    }
}
