/*
 * Appends timestamped error text to Log.txt in the program folder.
 */
using System;
using System.IO;

namespace VELTALIX.Exam.Common
{
    /// <summary>
    /// 错误日志，写在程序旁的 Log.txt
    /// </summary>
    public class Loger
    {
        private static readonly object locker = new object();

        public static void LogErr(Exception ex)
        {
            LogErr(ex.ToString());
        }

        public static void LogErr(string message)
        {
            // The lock keeps writes from different threads of this process from interleaving in
            // the file.
            lock (locker)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
            }
        }
    }
}
