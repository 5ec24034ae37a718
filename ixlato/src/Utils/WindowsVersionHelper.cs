using System;
using _ixlato.Core.Managers;

namespace _ixlato.Utils
{
    /// <summary>
    /// Windows版本检查帮助类
    /// </summary>
    public static class WindowsVersionHelper
    {
        /// <summary>
        /// 检查当前Windows版本是否满足最低要求
        /// </summary>
        /// <param name="minimumVersion">最低版本要求</param>
        /// <returns>是否满足要求</returns>
        public static bool IsVersionSupported(Version minimumVersion)
        {
            try
            {
                Version currentVersion = SystemInfoHelper.GetWindowsVersion();
                // Version comparison treats unspecified components as lower, so a requirement of
                // 6.1 is met by 6.1.7601.
                return currentVersion >= minimumVersion;
            }
            catch (Exception ex)
            {
                LogManager.LogError("检查Windows版本支持失败", ex);
                // When the version cannot be read, the tool is treated as unsupported.
                return false;
            }
        }

        /// <summary>
        /// 检查是否支持Windows 7
        /// </summary>
        public static bool IsWindows7OrLater()
        {
            return IsVersionSupported(new Version(6, 1));
        }

        /// <summary>
        /// 检查是否支持Windows 8
        /// </summary>
        public static bool IsWindows8OrLater()
        {
            return IsVersionSupported(new Version(6, 2));
        }

        /// <summary>
        /// 检查是否支持Windows 10
        /// </summary>
        public static bool IsWindows10OrLater()
        {
            return IsVersionSupported(new Version(10, 0));
        }

        /// <summary>
        /// 检查是否支持Windows 11
        /// </summary>
        public static bool IsWindows11()
        {
            try
            {
                Version version = SystemInfoHelper.GetWindowsVersion();
                // Windows 11的版本号为10.0.x，但需要检查构建号
                return version.Major == 10 && version.Build >= 22000;
            }
            catch (Exception ex)
            {
                LogManager.LogError("检查Windows 11支持失败", ex);
                return false;
            }
        }

        /// <summary>
        /// 获取版本不匹配的错误消息
        /// </summary>
        /// <param name="minimumVersion">最低版本要求</param>
        /// <param name="toolName">工具名称</param>
        /// <returns>错误消息</returns>
        public static string GetVersionErrorMessage(Version minimumVersion, string toolName)
        {
            // Unlike the checks above, nothing here catches an exception from reading the current
            // version.
            Version currentVersion = SystemInfoHelper.GetWindowsVersion();
            string currentVersionName = SystemInfoHelper.GetWindowsVersionName();
            
            string minVersionName = GetVersionName(minimumVersion);
            
            return $"工具 '{toolName}' 需要 {minVersionName} 或更高版本，当前系统为 {currentVersionName}";
        }

        /// <summary>
        /// 根据版本号获取版本名称
        /// </summary>
        internal static string GetVersionName(Version version)
        {
            // The build test has to come before the plain major-10 test, or Windows 11 builds
            // would be named Windows 10. A minimum built as new Version(10, 0) has build -1 and is
            // named Windows 10.
            if (version.Major == 10 && version.Build >= 22000)
                return "Windows 11";
            if (version.Major == 10)
                return "Windows 10";
            if (version.Major == 6 && version.Minor == 3)
                return "Windows 8.1";
            if (version.Major == 6 && version.Minor == 2)
                return "Windows 8";
            if (version.Major == 6 && version.Minor == 1)
                return "Windows 7";
            if (version.Major == 6 && version.Minor == 0)
                return "Windows Vista";
            // Both 5.1 and 5.2 are named Windows XP.
            if (version.Major == 5 && version.Minor >= 1)
                return "Windows XP";
            
            // Any version not listed above shows its raw major and minor numbers.
            return $"Windows {version.Major}.{version.Minor}";
        }
    }
}
