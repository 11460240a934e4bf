using System;
using System.Runtime.InteropServices;
using System.IO.Ports;

namespace RenteRa
{
    /// <summary> 
    ///  〈LPT打印机（针对并口）〉 
    /// 
    /// 细节处理： 
    /// 1.当插配一台打印机时用LPTPrinter &LPT1 
    /// 2.当插配两台打印机时，第一台为LPTPrinter &LPT1，第二台为LPTPrinter &LPT2 
    /// 
    /// 友情提示：当某个方法返回异常时， 
    /// 1.查看LPT端口是否被其他外设占用（在Win7中，依次执行【开始】->【设备和打印机】->【设置】->【设备管理器】->【端口（COM和LPT）】） 
    /// 2.端口属性不配置为【ECP】 
    /// 3.检查打印机是否为离线【ECP】 
    /// 4.检查打印机是否损坏【ECP】 
    /// 
    /// </summary> 
    public class LPTPrinter
    {
        /// <summary> 
        /// 标记字段：值为负说明句柄无效 
        /// </summary> 
        public const int Const_InvalidHandle = -1;

        /// <summary> 
        /// LPT句柄 
        /// </summary> 
        private int handle = Const_InvalidHandle;

        /// <summary> 
        /// 是否被打开 
        /// </summary> 
        private bool isOpened = false;

        /// <summary> 
        /// LPT端口名称 
        /// </summary> 
        private string LPTName = "";

        //////////////////////////////////////////////////////////////////// 
        /// <summary> 
        /// 关闭句柄 
        /// </summary> 
        /// <param name="hObject"></param> 
        /// <returns></returns> 
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        private static extern bool CloseHandle(int hObject);

        /// <summary> 
        /// 打开AGP/MASK/LPT/PORT/USB端口的映射句柄 
        /// </summary> 
        /// <param name="lpFileName"> 
        /// 端口名称：AGP\COMX\MASK\PORT\LPTX\USBXXX 
        /// 各端口匹配情况： 
        /// AGP=8 
        /// COM=COM1~COM255 
        /// LPT=LPT1~LPT3 
        /// Mask=0 
        /// USB=USBXXX 
        /// </param> 
        /// <param name="dwDesiredAccess"></param> 
        /// <param name="dwShareMode"></param> 
        /// <param name="lpSecurityAttributes"></param> 
        /// <param name="dwCreationDispostion"></param> 
        /// <param name="dwFlagsAndAttributes"></param> 
        /// <param name="hTemplateFile"></param> 
        /// <returns></returns> 
        [DllImport("kernel32.dll", EntryPoint = "CreateFile")]
        private static extern int CreateFile(String lpFileName, UInt32 dwDesiredAccess, int dwShareMode, int lpSecurityAttributes, int dwCreationDispostion, int dwFlagsAndAttributes, int hTemplateFile);

        /// <summary> 
        /// 向打印机端口发送数据 
        /// </summary> 
        /// <param name="hFile"></param> 
        /// <param name="lpBuffer"></param> 
        /// <param name="nNumberOfBytesToWrite"></param> 
        /// <param name="lpNumberOfBytesWritten"></param> 
        /// <param name="lpOverlapped"></param> 
        /// <returns></returns> 
        [DllImport("kernel32.dll", EntryPoint = "WriteFile")]
        private static extern bool WriteFile(int hFile, byte[] lpBuffer, int nNumberOfBytesToWrite, ref int lpNumberOfBytesWritten, int lpOverlapped);

        /////////////////////////////////////////////////////////////////// 
        /// <summary> 
        /// 〈构造器〉 
        /// </summary> 
        /// <param name="name">端口名称：LPT1\\LPT2\\LPT3</param> 
        public LPTPrinter(String name)
        {
            // 获取打印机端口的名称
            this.LPTName = name;
        }

        /// <summary> 
        /// 〈方法功能〉 
        /// 关闭当前活动LPT句柄 
        /// </summary> 
        /// <returns></returns> 
        public Boolean Close()
        {
            // 当前LPT句柄已被打开 
            if (this.isOpened == true)
            {
                // CloseHandle's result is ignored; the handle is reset to invalid either way.
                this.isOpened = false;

                // 关闭并将当前活动句柄置为无效 
                LPTPrinter.CloseHandle(this.handle);
                this.handle = LPTPrinter.Const_InvalidHandle;
            }

            // Always true, including when nothing was open.
            return true;
        }

        /// <summary> 
        /// 〈方法功能〉 
        /// 获取LPT端口状态：了解当前端口是否可用 
        ///  
        /// 备用名：Port 
        /// </summary> 
        /// <returns></returns> 
        public Boolean getStatus()
        {
            // 打开当前LPT句柄 
            if (this.Open() == false)
            {
                // True only means the port could be opened at this moment. If a caller already had
                // it open, Open returns true and the Close below still closes that caller's
                // handle.
                return false;
            }

            // 关闭当前LPT句柄 
            this.Close();

            return true;
        }

        /// <summary> 
        /// 〈方法功能〉 
        /// 1.以指定模式打开LPT 
        /// &nbsp;&nbsp; 指定类型：访问类型为独占方式 
        ///  
        /// 2.句柄关闭之前是不允许再次被打开的 
        /// &nbsp;&nbsp; 注：为为避免句柄不被关闭，使用Close方法 
        ///  
        /// 3.使用完毕后，最后调用Close方法关闭该端口的句柄 
        ///  
        /// 备用名：DeviceOpen 
        /// </summary> 
        /// <returns></returns> 
        public Boolean Open()
        {
            // 句柄已经打开 
            if (this.isOpened == true)
            {
                // A second Open reuses the current handle instead of opening the port again.
                return true;
            }

            // 以独占方式打开LPT句柄 
            this.handle = LPTPrinter.CreateFile(this.LPTName, 0X40000000, 0, 0, 3, 0, 0);

            // 若打开不成功，则标记为未打开 
            if (this.handle == LPTPrinter.Const_InvalidHandle)
            {
                // CreateFile returns -1 on failure. With write access (0x40000000), no sharing (0)
                // and open-existing (3), it fails when the port does not exist or another handle
                // holds it.
                this.isOpened = false;
            }

            // 若打开成功，则标记为已打开 
            else
            {
                this.isOpened = true;
            }

            return this.isOpened;
        }

        /// <summary> 
        /// 〈方法功能〉 
        /// 向LPT发送命令（含句柄的正常打开和关闭） 
        ///  
        /// 备用属性名：LogicalAddress 
        ///  
        /// 出现超时现象的原因： 
        /// 1.打印机已离线 
        /// 2.选择了无效的LPT端口 
        /// </summary> 
        /// <param name="cmd"></param> 
        /// <returns></returns> 
        public Boolean SendCommand(byte[] cmd)
        {
            // 实际传输的数据长度 
            int transLength;

            // 标记状态 
            bool state;

            // 打开端口 
            this.Open();

            // 端口打开失败 
            if (this.handle == LPTPrinter.Const_InvalidHandle)
            {
                // Open's return value is not used; failure is detected through the handle instead.
                return false;
            }

            // 若命令不可空值 
            if (cmd != null)
            {
                // 命令内容不可为空 
                if (cmd.Length > 0)
                {
                    // 向打印机端口发送数据 
                    transLength = 0;
                    // A synchronous write with no overlapped structure. Only the return value is
                    // kept; the byte count is not compared with cmd.Length.
                    state = LPTPrinter.WriteFile(this.handle, cmd, cmd.Length, ref transLength, 0);
                }
                else
                {
                    // An empty command returns before Close, so the handle opened above stays
                    // open.
                    return false;
                }
            }
            else
            {
                // A null command also returns before Close and leaves the port open.
                return false;
            }

            // 关闭当前端口句柄 
            this.Close();

            // The port is closed after every send, so each command reopens it, and another caller
            // can take it in between.
            return state;
        }
    }//class OF END 
}
