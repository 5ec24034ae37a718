/*
 * Opens the network connections Control Panel item through ProcessHelper.OpenControlPanelItem and
 * turns the boolean outcome into a fixed success or failure result.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 网络连接工具
    /// </summary>
    public class NetworkConnectionsTool : BaseSystemTool
    {
        public override string Name => "网络连接";
        public override string Description => "查看和管理网络适配器连接";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // The Control Panel file name is passed as is; a false return is not retried.
            bool success = ProcessHelper.OpenControlPanelItem("ncpa.cpl");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开网络连接")
                : ToolExecutionResult.CreateFailure("无法打开网络连接");
        }
    }
}
