using System;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Managers;

namespace _ixlato
{
    /// <summary>
    /// 主程序
    /// </summary>
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // 数据目录必须在读取AppConfig之前存在
            AppPaths.EnsureDataDirectoryExists();
            LogManager.CleanupIfOversized(AppConfig.Instance.GetInt("AppSettings", "LogCleanupSizeMB", 1));
            LogManager.LogInfo("程序启动");
        }
    }
}
