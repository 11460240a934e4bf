// 替身（stand-in）：Linux上代替WMI（System.Management包），只含DriverPrinterHelper调用的成员。
// 只回答“SELECT * FROM Win32_Printer”：当前目录下printers/里每个文件是一台已安装的打印机，
// Name为文件名，DetectedErrorState为2（WMI的“无错误”）。非Windows构建时代替System.Management包编译。
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    /// <summary>
    /// WMI命名空间（替身：无需连接）
    /// </summary>
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }

        public void Connect()
        {
        }
    }

    /// <summary>
    /// WMI查询（替身：Win32_Printer）
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public List<ManagementObject> Get()
        {
            // Real WMI runs any WQL query. This stub throws for anything but Win32_Printer, and
            // lists each file in printers/ as a printer with DetectedErrorState 2.
            if (!query.EndsWith("Win32_Printer", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("替身只支持Win32_Printer查询：" + query);
            }
            List<ManagementObject> printers = new List<ManagementObject>();
            if (Directory.Exists("printers"))
            {
                foreach (string file in Directory.GetFiles("printers"))
                {
                    printers.Add(new ManagementObject { ["Name"] = Path.GetFileName(file), ["DetectedErrorState"] = (ushort)2 });
                }
            }
            return printers;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// WMI对象（替身：属性表）
    /// </summary>
    public class ManagementObject : Dictionary<string, object>
    {
    }
}
