/*
 * Appends timestamped INFO and ERROR lines to a single log file under the program directory. A
 * static lock serialises the directory check and the append, so lines from concurrent callers in
 * the same process do not interleave.
 */
using System;
using System.IO;

namespace CommonService
{
    /// <summary>
    /// 日志，写入程序目录下 logs/PromotionService.log
    /// </summary>
    public class LogHelper
    {
        private static readonly object locker = new object();

        public static void Info(string title, string message, string detail = "", string extra = "")
        {
            // Empty parts still leave their separating spaces inside the line; only the ends are
            // trimmed.
            Write("INFO", string.Join(" ", title, message, detail, extra).Trim());
        }

        public static void Error(string message, Exception e)
        {
            Write("ERROR", message + " " + e);
        }

        private static void Write(string level, string line)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "logs");
            lock (locker)
            {
                // The folder is (re)created on every write if it is missing, so deleting it at
                // runtime does no harm.
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "PromotionService.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + line + Environment.NewLine);
            }
        }
    }
}
