/*
 * Opens the Internet Options Control Panel item through ProcessHelper.OpenControlPanelItem and
 * reports the boolean outcome as a fixed success or failure result.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// Internet选项工具
    /// </summary>
    public class InternetOptionsTool : BaseSystemTool
    {
        public override string Name => "Internet选项";
        public override string Description => "配置Internet Explorer和网络设置";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // A single attempt with no minimum version override and no fallback launch.
            bool success = ProcessHelper.OpenControlPanelItem("inetcpl.cpl");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开Internet选项")
                : ToolExecutionResult.CreateFailure("无法打开Internet选项");
        }
    }
}
