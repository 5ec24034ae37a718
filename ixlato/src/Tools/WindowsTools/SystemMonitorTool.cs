/*
 * Starts perfmon.exe with the /sys switch through ProcessHelper.StartWindowsTool and maps the
 * boolean launch result to a fixed success or failure message.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 系统监视器工具
    /// </summary>
    public class SystemMonitorTool : BaseSystemTool
    {
        public override string Name => "系统监视器";
        public override string Description => "实时监视系统性能";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // One attempt with no minimum version override; a false result is not retried without
            // the switch.
            bool success = ProcessHelper.StartWindowsTool("perfmon.exe", "/sys");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开系统监视器")
                : ToolExecutionResult.CreateFailure("无法打开系统监视器");
        }
    }
}
