using System;
using System.IO;
using System.Reflection;
using System.Text;
using _ixlato.Core.Configuration;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 桌面快捷方式管理器：在桌面放一个指向本程序的 Internet 快捷方式文件（.url，无需 COM）
    /// </summary>
    public static class DesktopShortcutManager
    {
        private static string ShortcutPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ixlato.url");

        /// <summary>
        /// 创建桌面快捷方式，并记下已经创建过
        /// </summary>
        public static bool CreateDesktopShortcut()
        {
            try
            {
                string exePath = Assembly.GetEntryAssembly().Location;
                Directory.CreateDirectory(Path.GetDirectoryName(ShortcutPath));
                File.WriteAllText(ShortcutPath,
                    $"[InternetShortcut]\r\nURL=file:///{exePath.Replace('\\', '/').TrimStart('/')}\r\nIconFile={exePath}\r\nIconIndex=0\r\n",
                    Encoding.UTF8);

                AppConfig.Instance.SetBool("AppSettings", "DesktopShortcutCreated", true);
                AppConfig.Instance.SaveConfiguration();
                LogManager.LogInfo($"已创建桌面快捷方式: {ShortcutPath}");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError("创建桌面快捷方式失败", ex);
                return false;
            }
        }

        /// <summary>
        /// 删除桌面快捷方式（不存在时返回false）
        /// </summary>
        public static bool DeleteDesktopShortcut()
        {
            try
            {
                if (!File.Exists(ShortcutPath))
                    return false;
                File.Delete(ShortcutPath);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError("删除桌面快捷方式失败", ex);
                return false;
            }
        }

        /// <summary>
        /// 桌面快捷方式是否存在
        /// </summary>
        public static bool DesktopShortcutExists()
        {
            return File.Exists(ShortcutPath);
        }

        /// <summary>
        /// 是否应当创建：从未创建过（首次运行）
        /// </summary>
        public static bool ShouldCreateDesktopShortcut()
        {
            return !AppConfig.Instance.GetBool("AppSettings", "DesktopShortcutCreated", false);
        }
    }
}
