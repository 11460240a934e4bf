/*
 * Turns a byte array into text by writing each byte as two uppercase hex digits after an opening
 * bracket, so {0x0A, 0xFF} gives "[0A[FF" and an empty array gives "".
 */
using CommonHelper;
using System.Management;

namespace RenteRa
{
    public class PublicPrinterHelper
    {
        public static string GetHexString(byte[] list)
        {
            string msg = "";
            foreach (byte b in list)
            {
                if (string.IsNullOrWhiteSpace(msg))
                {
                    msg = "[" + b.ToString("X2");
                }
                else
                {
                    msg += "[" + b.ToString("X2");
                }
            }
            return msg;
        }
    }
}
