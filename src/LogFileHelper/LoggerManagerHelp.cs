/*
 * Appends one timestamped line per call to a file for the current day, under Log in the
 * application folder. The three public methods differ only in the level tag they pass to Add.
 */
using System;
using System.IO;

namespace LogFileHelper
{
    /// <summary>
    /// 日志：每条一行写入程序目录下Log文件夹的当天日志文件
    /// </summary>
    public static class LoggerManagerHelp
    {
        /// <summary>
        /// Serialises directory creation and appends across threads of this process so that lines
        /// do not interleave.
        /// </summary>
        private static readonly object logLock = new object();

        /// <summary>
        /// 严重错误
        /// </summary>
        public static void AddFatal(string message, Exception ex = null)
        {
            Add("FATAL", message, ex);
        }

        /// <summary>
        /// 警告
        /// </summary>
        public static void AddWarn(string message, Exception ex = null)
        {
            Add("WARN", message, ex);
        }

        /// <summary>
        /// 信息
        /// </summary>
        public static void AddInfo(string message, Exception ex = null)
        {
            Add("INFO", message, ex);
        }

        private static void Add(string level, string message, Exception ex)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Log");
            // A null ex formats as empty text, leaving a trailing space after the message.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}", DateTime.Now, level, message, ex);
            lock (logLock)
            {
                Directory.CreateDirectory(folder);
                // Newlines in messages and stack traces become " | ", so each entry stays on one
                // line of the file.
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    line.Replace(Environment.NewLine, " | ") + Environment.NewLine);
            }
        }
    }
}
