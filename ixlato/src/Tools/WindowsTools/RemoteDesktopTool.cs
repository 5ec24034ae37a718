/*
 * Opens the Remote Desktop Connection client with one call to the process helper and reports
 * whether that start succeeded.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 远程桌面工具
    /// </summary>
    public class RemoteDesktopTool : BaseSystemTool
    {
        public override string Name => "远程桌面连接";
        public override string Description => "连接到远程计算机";

        /// <summary>
        /// This tool overrides no minimum Windows version, so the base class's setting applies to
        /// it.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // Starts mstsc.exe with no arguments, so no target computer is preselected.
            bool success = ProcessHelper.StartWindowsTool("mstsc.exe", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开远程桌面连接")
                : ToolExecutionResult.CreateFailure("无法打开远程桌面连接");
        }
    }
}
