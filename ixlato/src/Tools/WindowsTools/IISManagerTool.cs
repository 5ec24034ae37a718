/*
 * Opens the IIS manager by starting inetmgr.exe through the shared process helper, and turns the
 * helper's boolean into a success or failure result for the host.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// IIS管理器工具
    /// </summary>
    public class IISManagerTool : BaseSystemTool
    {
        public override string Name => "IIS管理器";
        public override string Description => "管理Internet信息服务";

        /// <summary>
        /// Declares 5.1 as the lowest Windows version, which is below the 6.0 floor that several
        /// other tools here use.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(5, 1);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Starts inetmgr.exe. The failure text tells the user IIS may not be installed.
            bool success = ProcessHelper.StartWindowsTool("inetmgr.exe", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开IIS管理器")
                : ToolExecutionResult.CreateFailure("无法打开IIS管理器（可能未安装IIS功能）");
        }
    }
}
