/*
 * Small extension helpers: a ToString that tolerates null, an IPv4 check, and hex text for byte
 * arrays through PublicPrinterHelper.
 */
using System.Net;
using System.Net.Sockets;
using RenteRa;

namespace CommonHelper
{
    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class Exetension
    {
        /// <summary>
        /// 转为字符串，null时为空字符串
        /// </summary>
        public static string ToStringNew(this object obj)
        {
            return obj == null ? "" : obj.ToString();
        }

        /// <summary>
        /// 是否为IPv4地址
        /// </summary>
        public static bool CheckIPValidate(this string ip)
        {
            IPAddress address;
            // TryParse alone accepts short forms such as "1.2" as IPv4, so the text must also
            // split into exactly four dot-separated parts.
            return IPAddress.TryParse(ip, out address) && address.AddressFamily == AddressFamily.InterNetwork && ip.Split('.').Length == 4;
        }

        /// <summary>
        /// 字节转为十六进制文字
        /// </summary>
        public static string ByteToString(this byte[] bs)
        {
            return PublicPrinterHelper.GetHexString(bs);
        }
    }
}
