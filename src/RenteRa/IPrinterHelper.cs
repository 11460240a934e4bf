using System.Collections.Generic;
using System.Text;

namespace RenteRa
{
    /// <summary>
    /// 打印机帮助接口（网络、驱动、并口、串口打印）
    /// </summary>
    public interface IPrinterHelper
    {
        /// <summary>
        /// 打开打印机
        /// </summary>
        bool Open();

        /// <summary>
        /// 关闭打印机
        /// </summary>
        bool Close();

        /// <summary>
        /// 按编码打印文字内容
        /// </summary>
        bool Print(string data, Encoding _Encode);

        /// <summary>
        /// 打印字节
        /// </summary>
        bool Print(byte[] data);

        /// <summary>
        /// 获取打印机列表
        /// </summary>
        List<string> GetPrinterList();

        /// <summary>
        /// 打印机参数
        /// </summary>
        object Model { get; set; }
    }
}
