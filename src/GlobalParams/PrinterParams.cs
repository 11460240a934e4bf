namespace GlobalParams
{
    /// <summary>
    /// 打印机参数
    /// </summary>
    public class PrinterParams
    {
        /// <summary>
        /// 并口打印机型号：JZJ-LPT250K
        /// </summary>
        public const string JZJ_LPT250K = "JZJ-LPT250K";

        /// <summary>
        /// 并口打印机型号：JZJ-LPT100K
        /// </summary>
        public const string JZJ_LPT100K = "JZJ-LPT100K";

        /// <summary>
        /// 并口打印机型号：Epson TM-U
        /// </summary>
        public const string Epson_TM_U = "Epson TM-U";

        /// <summary>
        /// 打印机型号（Model）不是名称字符串时的错误信息
        /// </summary>
        public const string YES_MODAL_NAME_FAILED = "打印机型号设置失败：Model必须为打印机端口名称";
    }
}
