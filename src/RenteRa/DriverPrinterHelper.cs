/*
 * Sends raw bytes to a named Windows printer through the print spooler and checks that printer's
 * state through WMI. The Model setter stores the printer name, and both Print and Open read it.
 * Print(string) encodes the text and hands the bytes to Print(byte[]). That overload refuses to
 * print when the name is blank or WMI reports the printer offline. Otherwise it opens the printer,
 * starts a RAW document and a page, writes the bytes, then ends the page and the document and
 * closes the printer, in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Runtime.InteropServices;

namespace RenteRa
{
    /// <summary>
    /// 驱动打印
    /// </summary>
    public class DriverPrinterHelper : IPrinterHelper
    {
        private string PrinterName = "";

        /// <summary>
        /// Holds the last string passed to Model and mirrors PrinterName; both start empty.
        /// </summary>
        private object model = "";

        /// <summary>
        /// 打印类容通过驱动打印
        /// </summary>
        /// <param name="data">打印的类容</param>
        /// <returns>返回打印结果</returns>
        public bool Print(string data,Encoding _Encode)
        {
            byte[] _data = PrinterContent.GetByte(data, _Encode);
            return Print(_data);
        }

        public bool Print(Byte[] data)
        {
            String _name = PrinterName;            
            int _pcWritten = 0;

            IntPtr _hPrinter = new IntPtr(0);
            CommonHelper.PrinterHookWinAPI.DOCINFOA _di = new CommonHelper.PrinterHookWinAPI.DOCINFOA();

            bool success = false;

            if (string.IsNullOrWhiteSpace(_name))
            {
                LogFileHelper.LoggerManagerHelp.AddFatal("打印机名称为空");
                return false;
            }

            // A WMI failure also makes this false, so nothing is sent to the spooler in that case.
            if (GetPrinterOnlineState(_name) == false)
            {
                LogFileHelper.LoggerManagerHelp.AddFatal("Win32数据打印设备监控异常");
                return false;
            }

            if (CommonHelper.PrinterHookWinAPI.OpenPrinter(_name.Normalize(), ref _hPrinter, IntPtr.Zero))
            {
                _di.pDocName = "PrinterHelp";
                // The RAW data type hands the bytes to the device without driver rendering, so
                // callers must supply printer-ready command bytes.
                _di.pDataType = "RAW";

                if (CommonHelper.PrinterHookWinAPI.StartDocPrinter(_hPrinter, 1, _di))
                {
                    if (CommonHelper.PrinterHookWinAPI.StartPagePrinter(_hPrinter))
                    {
                        // success is assigned only here, so a failed OpenPrinter, StartDocPrinter
                        // or StartPagePrinter leaves the result false.
                        success = CommonHelper.PrinterHookWinAPI.WritePrinter(_hPrinter, data, data.Length, ref _pcWritten);
                        // The nesting pairs each End/Close call with a Start/Open that succeeded,
                        // so a failed start is never followed by its matching end.
                        CommonHelper.PrinterHookWinAPI.EndPagePrinter(_hPrinter);
                    }

                    CommonHelper.PrinterHookWinAPI.EndDocPrinter(_hPrinter);
                }

                CommonHelper.PrinterHookWinAPI.ClosePrinter(_hPrinter);
            }

            if (!success)
            {
                int _nError = Marshal.GetLastWin32Error();
            }

            return success;
        }

        /// <summary>
        /// 打印是否在线监控
        /// </summary>
        /// <param name="printerName"> 打印机名称</param>
        /// <returns></returns>
        public bool GetPrinterOnlineState(string printerName)
        {
            // Starts as true, so a printer missing from the WMI list, or one whose status string
            // is empty, counts as online.
            bool isOnline = true;

            try
            {
                string statusOfPrinter = string.Empty;
                ManagementScope scope = new ManagementScope(@"\\localhost");
                scope.Connect();
                foreach (ManagementObject printer in new ManagementObjectSearcher("SELECT * FROM Win32_Printer").Get())
                {
                    // The comparison ignores case and surrounding spaces; for example, " Lobby "
                    // matches "LOBBY". The first match stops the search.
                    if (printerName.ToUpper().Trim() == CommonHelper.Exetension.ToStringNew(printer["Name"]).ToUpper().Trim()) //打印机名 
                    {
                        statusOfPrinter = printer["DetectedErrorState"].ToString().ToLower();
                        break;
                    }
                }
                if (!string.IsNullOrWhiteSpace(statusOfPrinter))
                {
                    // Only the value "unknown", in any letter case, counts as offline; every other
                    // DetectedErrorState value passes.
                    isOnline = !statusOfPrinter.Equals("unknown");
                }
            }
            catch (Exception e)
            {
                // Any exception, whether from connecting or from reading a property, is logged and
                // reported as offline.
                LogFileHelper.LoggerManagerHelp.AddInfo("Win32数据打印设备监控异常", e);
                isOnline = false;
            }
            return isOnline;
        }


        /// <summary>
        /// 获取计算机的所有打印机列表
        /// </summary>
        /// <returns></returns>
        public List<string> GetPrinterList()
        {
            List<string> _names = new List<string>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
            {

                foreach (ManagementObject printer in searcher.Get())
                {
                    // Null entries and printers without a Name are skipped rather than added as
                    // empty strings.
                    if (printer != null)
                    {
                        if (printer["Name"] != null)
                        {
                            _names.Add(printer["Name"].ToString());
                        }
                    }

                }
            }

            return _names;
        }



        /// <summary>
        /// 打开、当获取打印机状态时用到的方法
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            if (string.IsNullOrWhiteSpace(this.PrinterName))
            {
                return false;
            }

            // No handle is held here; Open is only the WMI online check, which is why Close has
            // nothing to release.
            return GetPrinterOnlineState(this.PrinterName);
        }

        public bool Close()
        {
            return true;
        }

        public object Model
        {
            get
            {
                return model;
            }
            set
            {
                // Only strings are accepted, and null is not a string, so null also throws.
                // PrinterName and model are updated together.
                if (value is string)
                {
                    this.PrinterName = (string)value;
                    this.model = value;
                    return;
                }

                throw new Exception("参数错误");
            }
        }
    }
}
