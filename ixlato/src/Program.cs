using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Initializers;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.UI.Forms;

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
            // Runs before the first log line, so the startup entry goes into a fresh file when the
            // old one was too large. The default limit is 1 MB.
            LogManager.CleanupIfOversized(AppConfig.Instance.GetInt("AppSettings", "LogCleanupSizeMB", 1));
            LogManager.LogInfo("程序启动");

            // 加载窗体显示初始化进度；工具加载完成后才创建主窗口
            LoadingForm.Show("正在启动...", null);
            var context = new ApplicationContext();
            // Runs synchronously up to its first await. Continuations are posted to this thread
            // and run once Application.Run starts the message loop.
            StartAsync(context);
            Application.Run(context);

            // Reached only after the message loop ends, so services stop after every window has
            // closed.
            BackgroundServiceManager.Instance.StopAll();
            BackgroundServiceManager.Instance.Dispose();
            NotificationManager.Dispose();
            LogManager.LogInfo("程序退出");
        }

        /// <summary>
        /// Initialization failures are logged and the main window is still created, possibly with
        /// no tools loaded.
        /// </summary>
        private static async void StartAsync(ApplicationContext context)
        {
            try
            {
                await ToolInitializer.InitializeAsync(message => LoadingForm.Show(message, null));
            }
            catch (Exception ex)
            {
                LogManager.LogError("初始化工具失败", ex);
            }
            LoadingForm.HideLoading();

            var mainForm = new Form1();
            context.MainForm = mainForm;
            // Application.Exit（如更新后退出）在模态对话框中调用时，主窗口被释放也要结束消息循环
            mainForm.Disposed += (s, e) => Application.ExitThread();
            mainForm.Show();

            // 首次运行时创建桌面快捷方式
            if (DesktopShortcutManager.ShouldCreateDesktopShortcut())
                DesktopShortcutManager.CreateDesktopShortcut();

            // Started only after the main window is visible.
            BackgroundServiceManager.Instance.Initialize();

            if (UserSettings.CheckUpdateOnStartup)
                await CheckProgramUpdateAsync(mainForm);

            if (!AppConfig.Instance.GetBool("ThirdPartyTools", "DontRemindUpdate", false))
                await RemindThirdPartyUpdatesAsync(mainForm);
        }

        /// <summary>
        /// 启动时检查程序更新，有新版本时打开检查更新窗口
        /// </summary>
        private static async Task CheckProgramUpdateAsync(Form owner)
        {
            try
            {
                // CheckForUpdates blocks, so it runs on the pool. The continuation returns to the
                // UI thread to show the dialog.
                var info = await Task.Run(() => UpdateManager.Instance.CheckForUpdates());
                // The main window may have been closed while the check was running.
                if (info.HasUpdate && !owner.IsDisposed)
                {
                    using (var dialog = new UpdateCheckDialog())
                        dialog.ShowDialog(owner);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogWarning("启动时检查更新失败", ex);
            }
        }

        /// <summary>
        /// 启动时检查第三方软件更新（云端模式：已安装的软件；本地模式：分类配置），有更新时打开更新管理窗口
        /// </summary>
        private static async Task RemindThirdPartyUpdatesAsync(Form owner)
        {
            try
            {
                string mode = AppConfig.Instance.GetString("ThirdPartyTools", "Mode", "Cloud");
                // Any mode other than "Local" or "Cloud" skips the check.
                ConfigUpdateInfo updates = mode == "Local" ? await LocalModeManager.CheckCloudUpdateAsync()
                    : mode == "Cloud" ? await ThirdPartyToolManager.CheckInstalledSoftwareUpdateAsync()
                    : null;
                if (updates != null && updates.HasUpdate && !owner.IsDisposed)
                {
                    using (var dialog = new ThirdPartyUpdateManagerForm())
                        dialog.ShowDialog(owner);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogWarning("启动时检查第三方软件更新失败", ex);
            }
        }
    }
}
