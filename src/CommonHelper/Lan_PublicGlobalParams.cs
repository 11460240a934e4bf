using System.Collections.Generic;

namespace CommonHelper
{
    /// <summary>
    /// 程序文字（按编号读取）
    /// </summary>
    public class Lan_PublicGlobalParams
    {
        /// <summary>
        /// 当前加载的文字
        /// </summary>
        public static Lan_PublicGlobalParams Load = new Lan_PublicGlobalParams();

        /// <summary>
        /// 编号对应的文字
        /// </summary>
        public Dictionary<int, string> str = new Dictionary<int, string>
        {
            { 1444, "串口打印机未设置串口" },
            { 1482, "串口打印机打印异常" },
            { 1512, "串口打印数据：" },
            { 1547, "参数错误：Model必须为串口（SerialPort）" },
        };
    }
}
