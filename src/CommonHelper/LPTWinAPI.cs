/*
 * Declares the kernel32 file calls used to open a port name as a file, write raw bytes to it and
 * release the handle, in that order.
 */
using System;
using System.Runtime.InteropServices;

namespace CommonHelper
{
    /// <summary>
    /// Windows文件接口（kernel32.dll），向并口写入数据
    /// </summary>
    public class LPTWinAPI
    {
        /// <summary>
        /// The handle comes back as an int rather than an IntPtr, so WriteFile and CloseHandle take
        /// that same int.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern int CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(int hFile, byte[] lpBuffer, int nNumberOfBytesToWrite, ref uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(int hObject);
    }
}
