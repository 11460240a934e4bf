namespace GlobalParams
{
    /// <summary>
    /// 全局设置
    /// </summary>
    public static class GlobalStatic
    {
        /// <summary>
        /// 打印机IP地址（网口转发时连接的打印机）
        /// </summary>
        public static string PrinterIP { get; set; }

        /// <summary>
        /// 打印机端口号（网口转发）或打印机串口波特率（串口转发）
        /// </summary>
        public static int PrinterPort { get; set; }

        /// <summary>
        /// 转发源：网口转发时为本机IP，串口转发时为转发源串口
        /// </summary>
        public static string TransPrinterIPOrCom { get; set; }

        /// <summary>
        /// 转发源：网口转发时为本机监听端口，串口转发时为转发源串口波特率
        /// </summary>
        public static int TransBaurateOrPort { get; set; }

        /// <summary>
        /// 打印机端口名称（串口转发时为打印机串口）
        /// </summary>
        public static string LPTNumber { get; set; }
    }
}
