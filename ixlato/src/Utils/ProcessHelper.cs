using System;
using System.Diagnostics;
using _ixlato.Core.Managers;

namespace _ixlato.Utils
{
    /// <summary>
    /// 进程启动帮助类：启动失败时返回false，不抛出异常
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// 启动Windows工具（.exe、.msc、.cpl或URI），按名称交给外壳执行
        /// </summary>
        public static bool StartWindowsTool(string fileName, string arguments)
        {
            return SafeStartProcess(fileName, arguments);
        }

        /// <summary>
        /// 安全启动进程
        /// </summary>
        /// <param name="fileName">程序名称或URI方案（如"ms-settings:"）</param>
        /// <param name="arguments">参数；URI方案时为页面名称</param>
        /// <param name="workingDirectory">工作目录</param>
        /// <param name="noWindow">是否不显示窗口</param>
        public static bool SafeStartProcess(string fileName, string arguments = "", string workingDirectory = "", bool noWindow = false)
        {
            try
            {
                // URI方案与页面拼接为一个地址，例如 ms-settings: + windowsupdate
                if (fileName.EndsWith(":") && !string.IsNullOrEmpty(arguments))
                {
                    fileName += arguments;
                    arguments = "";
                }

                // CreateNoWindow only takes effect without the shell, so noWindow also turns shell
                // execution off. A URI, .msc or .cpl name then cannot start, and the call returns
                // false.
                var startInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments ?? "",
                    UseShellExecute = !noWindow,
                    CreateNoWindow = noWindow
                };
                if (!string.IsNullOrEmpty(workingDirectory))
                    startInfo.WorkingDirectory = workingDirectory;

                // Start may return null when the shell hands the request to a process that is
                // already running. The handle is released at once and nothing waits, so true only
                // means no exception was thrown.
                Process.Start(startInfo)?.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogWarning($"启动进程失败: {fileName} {arguments}", ex);
                return false;
            }
        }

        /// <summary>
        /// 打开控制面板项，空字符串打开控制面板主页
        /// </summary>
        public static bool OpenControlPanelItem(string item)
        {
            return SafeStartProcess("control.exe", item ?? "");
        }
    }
}
