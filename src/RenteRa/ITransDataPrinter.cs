using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace RenteRa
{
    /// <summary>
    /// 收到客户端数据时触发，isDo为false时不转发给打印机
    /// </summary>
    public delegate void ReceiveByteHandle(List<byte> content, Socket client, out bool isDo);

    /// <summary>
    /// 打印数据转发接口
    /// </summary>
    public interface ITransDataPrinter
    {
        /// <summary>
        /// 启动转发
        /// </summary>
        bool Start();

        /// <summary>
        /// 停止转发
        /// </summary>
        bool Stop();

        /// <summary>
        /// 向打印机写入字节
        /// </summary>
        bool WriteByte(byte[] bs, bool isCloseStream = true);

        /// <summary>
        /// 向打印机写入字符串
        /// </summary>
        bool WriteByte(string content, Encoding _encode);
    }
}
