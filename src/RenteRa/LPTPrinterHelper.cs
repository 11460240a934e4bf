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
            return this.Print(byteArray); ;
        }
        public bool Print(byte[] data)
        {
            //文件流写入     
            int fp = -1;
            do
            {
                fp = LPTWinAPI.CreateFile(this.printerName, 0x40000000u, 0u, IntPtr.Zero, 3u, 0u, IntPtr.Zero);
            }
            while (false);
            if (fp == -1)
                return false;
            uint iBytesWritten = 0;
            do
            {
                iBytesWritten = 0;
                LPTWinAPI.WriteFile(fp, data, data.Length, ref iBytesWritten, IntPtr.Zero);
            }
            while (false);
            LPTWinAPI.CloseHandle(fp);
            if (data.Length != iBytesWritten)
                return false;
            return true;
        }

        public List<string> GetPrinterList()
        {
            List<string> aa = new List<string>();
            aa.Add(PrinterParams.JZJ_LPT250K);
            aa.Add(PrinterParams.JZJ_LPT100K);
            aa.Add(PrinterParams.Epson_TM_U);
            return aa;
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
