/*
 * Opens the Windows troubleshooting interface, trying the Settings page first and the classic
 * Control Panel item second.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// Windows故障排除工具 - 自动诊断和修复系统问题
    /// </summary>
    public class WindowsTroubleshooterTool : BaseSystemTool
    {
        public override string Name => "Windows故障排除";
        public override string Description => "自动诊断和修复系统问题";

        // 最低支持Windows 7
        public override Version MinimumWindowsVersion => new Version(6, 1);

        /// <summary>
        /// SafeStartProcess gets ms-settings: as the file and troubleshoot as the argument, with a
        /// visible window.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // 优先尝试Windows 10/11的新版故障排除界面
            bool success = ProcessHelper.SafeStartProcess("ms-settings:", "troubleshoot", noWindow: false);

            // 如果失败，尝试经典版故障排除界面
            if (!success)
            {
                // Reached only when the Settings launch reports false; the final result reflects
                // whichever attempt ran last.
                success = ProcessHelper.SafeStartProcess("control.exe", "/name Microsoft.Troubleshooting", noWindow: false);
            }

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开Windows故障排除")
                : ToolExecutionResult.CreateFailure("无法打开Windows故障排除");
        }
    }
}
