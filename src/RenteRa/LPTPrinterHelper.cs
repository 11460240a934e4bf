/*
 * Sends raw bytes to a printer port that is opened by name. Model must first be set to a string,
 * which becomes that name. Each Print call opens the port, writes the whole buffer, closes the
 * handle, and reports success only if every byte was written. Open and Close therefore do nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CommonHelper;
using GlobalParams;
namespace RenteRa
{
    public class LPTPrinterHelper : IPrinterHelper
    {
        private string printerName = "";
        private object model;
        public bool Print(string data, Encoding _Encode)
        {
            byte[] byteArray = PrinterContent.GetByte(data, _Encode);
            return this.Print(byteArray);
        }
        public bool Print(byte[] data)
        {
            //文件流写入     
            int fp = LPTWinAPI.CreateFile(this.printerName, 0x40000000u, 0u, IntPtr.Zero, 3u, 0u, IntPtr.Zero);
            if (fp == LPTPrinter.Const_InvalidHandle)
                return false;
            uint iBytesWritten = 0;
            // The call's return value is ignored; success is judged only by the written byte count
            // below.
            LPTWinAPI.WriteFile(fp, data, data.Length, ref iBytesWritten, IntPtr.Zero);
            // The handle is closed before the count check, so a short write does not leave it
            // open.
            LPTWinAPI.CloseHandle(fp);
            if (data.Length != iBytesWritten)
                return false;
            return true;
        }

        /// <summary>
        /// Returns a fixed list of three names and does not query the system.
        /// </summary>
        public List<string> GetPrinterList()
        {
            List<string> names = new List<string>();
            names.Add(PrinterParams.JZJ_LPT250K);
            names.Add(PrinterParams.JZJ_LPT100K);
            names.Add(PrinterParams.Epson_TM_U);
            return names;
        }

        public bool Open()
        {
            return true;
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
                // Any non-string value throws and leaves the earlier name and model unchanged.
                if (value is string)
                {
                    printerName = (string)value;
                    model = value;
                }
                else
                {
                    throw new Exception(PrinterParams.YES_MODAL_NAME_FAILED);
                }
            }
        }
    }

}
