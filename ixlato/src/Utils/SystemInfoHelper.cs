using System;
using System.Security.Principal;
using Microsoft.Win32;

namespace _ixlato.Utils
{
    /// <summary>
    /// 系统信息帮助类（所有方法都不抛出异常）
    /// </summary>
    public static class SystemInfoHelper
    {
        /// <summary>
        /// 获取Windows版本号
        /// </summary>
        public static Version GetWindowsVersion()
        {
            // 没有清单的.NET 4.8程序在Windows 10上得到6.2，所以先读注册表
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    // If either DWORD value or the build string is missing, the code falls through
                    // to Environment.OSVersion. Example: 10, 0 and "19045" give 10.0.19045.
                    object major = key?.GetValue("CurrentMajorVersionNumber");
                    object minor = key?.GetValue("CurrentMinorVersionNumber");
                    int build;
                    if (major != null && minor != null && int.TryParse(key.GetValue("CurrentBuildNumber") as string, out build))
                        return new Version(Convert.ToInt32(major), Convert.ToInt32(minor), build);
                }
            }
            catch
            {
                // 读取失败时使用Environment.OSVersion
            }

            try
            {
                return Environment.OSVersion.Version;
            }
            catch
            {
                // 0.0 keeps the method from throwing or returning null, and stands for an unknown
                // version.
                return new Version(0, 0);
            }
        }

        /// <summary>
        /// 获取Windows版本名称，例如"Windows 10"
        /// </summary>
        public static string GetWindowsVersionName()
        {
            return WindowsVersionHelper.GetVersionName(GetWindowsVersion());
        }

        /// <summary>
        /// 检查当前是否以管理员身份运行
        /// </summary>
        public static bool IsRunningAsAdministrator()
        {
            try
            {
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch
            {
                // Any failure counts as not elevated, so callers never see an exception.
                return false;
            }
        }
    }
}
