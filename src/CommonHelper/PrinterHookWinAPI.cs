/*
 * Declares winspool calls that send raw bytes to an installed printer. A caller opens the printer,
 * starts a document with a DOCINFOA, starts a page and writes. It then ends the page, ends the
 * document and closes the printer, each end call matching its start.
 */
using System;
using System.Runtime.InteropServices;

namespace CommonHelper
{
    /// <summary>
    /// Windows打印后台（winspool.Drv）接口，向驱动打印机写入原始数据
    /// </summary>
    public class PrinterHookWinAPI
    {
        /// <summary>
        /// 打印文档信息（DOC_INFO_1）
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            /// <summary>
            /// These fields are marshalled as ANSI string pointers in the order of DOC_INFO_1, so
            /// reordering them breaks the structure layout.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        /// <summary>
        /// The ANSI "A" entry point is named exactly, matching the ANSI strings declared in
        /// DOCINFOA.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern bool OpenPrinter(string szPrinter, ref IntPtr hPrinter, IntPtr pd);

        /// <summary>
        /// The level must be 1 so the spooler reads di as DOC_INFO_1.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, int level, DOCINFOA di);

        [DllImport("winspool.Drv", SetLastError = true, ExactSpelling = true)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// dwWritten receives the number of bytes the spooler accepted, which can be less than
        /// dwCount.
        /// </summary>
        [DllImport("winspool.Drv", SetLastError = true, ExactSpelling = true)]
        public static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, ref int dwWritten);

        [DllImport("winspool.Drv", SetLastError = true, ExactSpelling = true)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", SetLastError = true, ExactSpelling = true)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", SetLastError = true, ExactSpelling = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);
    }
}
