/*
 * Opens Windows Update by picking a launch path from the major version reported by
 * SystemInfoHelper: the ms-settings scheme for major version 10 or above, wuapp.exe otherwise.
 * Each path returns its own result directly, and neither falls back to the other.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// Windows更新工具
    /// </summary>
    public class WindowsUpdateTool : BaseSystemTool
    {
        public override string Name => "Windows更新";
        public override string Description => "检查和安装系统更新";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Windows 10/11使用URI方案
            var windowsVersion = SystemInfoHelper.GetWindowsVersion();

            if (windowsVersion.Major >= 10)
            {
                // The scheme and the page name are passed as two arguments; unlike
                // WindowsDefenderTool, a false result here is returned at once without trying the
                // older executable.
                bool success = ProcessHelper.SafeStartProcess("ms-settings:", "windowsupdate");

                return success
                    ? ToolExecutionResult.CreateSuccess("已成功打开Windows更新")
                    : ToolExecutionResult.CreateFailure("无法打开Windows更新");
            }
            else
            {
                // Windows 7/8使用wuapp.exe
                bool success = ProcessHelper.StartWindowsTool("wuapp.exe", "");

                return success
                    ? ToolExecutionResult.CreateSuccess("已成功打开Windows更新")
                    : ToolExecutionResult.CreateFailure("无法打开Windows更新");
            }
        }
    }
}
