using System;
using System.IO;
using System.Text;
using _ixlato.Core.Configuration;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 日志管理器：所有日志写入数据目录下的同一个文件
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// One lock serialises appends and deletes across threads, so a delete never runs in the
        /// middle of a write.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// 记录信息日志
        /// </summary>
        public static void LogInfo(string message, Exception ex = null)
        {
            Write("INFO", message, ex);
        }

        /// <summary>
        /// 记录警告日志
        /// </summary>
        public static void LogWarning(string message, Exception ex = null)
        {
            Write("WARN", message, ex);
        }

        /// <summary>
        /// 记录错误日志
        /// </summary>
        public static void LogError(string message, Exception ex = null)
        {
            Write("ERROR", message, ex);
        }

        /// <summary>
        /// 记录调试日志
        /// </summary>
        public static void LogDebug(string message)
        {
            Write("DEBUG", message, null);
        }

        /// <summary>
        /// 获取日志文件大小（格式化）
        /// </summary>
        public static string GetLogFileSizeFormatted()
        {
            // A missing file reports 0, which formats as "0 B".
            long size = File.Exists(AppPaths.LogFile) ? new FileInfo(AppPaths.LogFile).Length : 0;
            return UpdateManager.Instance.FormatFileSize(size);
        }

        /// <summary>
        /// 删除日志文件（文件不存在或被占用时返回false）
        /// </summary>
        public static bool DeleteLogFile()
        {
            lock (_lock)
            {
                try
                {
                    if (!File.Exists(AppPaths.LogFile))
                        return false;
                    File.Delete(AppPaths.LogFile);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 启动时清理日志：超过设定的最大值（MB）时删除日志文件
        /// </summary>
        public static void CleanupIfOversized(int maxSizeMB)
        {
            try
            {
                // The long factors keep the product from overflowing int. For example, 1 gives
                // 1,048,576 bytes. A limit of 0 deletes any non-empty file, and a negative limit
                // deletes even an empty one.
                if (File.Exists(AppPaths.LogFile) && new FileInfo(AppPaths.LogFile).Length > maxSizeMB * 1024L * 1024L)
                    DeleteLogFile();
            }
            catch
            {
                // 清理失败不影响启动
            }
        }

        /// <summary>
        /// 写入一条日志，任何异常都被忽略
        /// </summary>
        private static void Write(string level, string message, Exception ex)
        {
            try
            {
                var line = new StringBuilder();
                // Local time with milliseconds, so entries written within the same second still
                // sort in order.
                line.Append($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [{level}] {message}");
                if (ex != null)
                    line.Append(Environment.NewLine).Append(ex);
                line.Append(Environment.NewLine);

                lock (_lock)
                {
                    // Called on every write so logging recovers if the data directory is removed
                    // while running; it does nothing when the directory exists.
                    Directory.CreateDirectory(AppPaths.DataDirectory);
                    File.AppendAllText(AppPaths.LogFile, line.ToString(), Encoding.UTF8);
                }
            }
            catch
            {
                // 日志失败不影响调用方
            }
        }
    }
}
