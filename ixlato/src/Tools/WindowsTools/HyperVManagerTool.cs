/*
 * Opens the Hyper-V management console through ProcessHelper.StartWindowsTool for Windows 6.1 or
 * later and maps the boolean launch result to a fixed success or failure message.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// Hyper-V管理器工具
    /// </summary>
    public class HyperVManagerTool : BaseSystemTool
    {
        public override string Name => "Hyper-V管理器";
        public override string Description => "管理虚拟机和虚拟网络";

        public override Version MinimumWindowsVersion => new Version(6, 1);

        protected override ToolExecutionResult ExecuteInternal()
        {
            bool success = ProcessHelper.StartWindowsTool("virtmgmt.msc", "");

            // The failure message names a missing Hyper-V feature as the likely cause, but the
            // code never checks whether the feature is installed.
            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开Hyper-V管理器")
                : ToolExecutionResult.CreateFailure("无法打开Hyper-V管理器（可能未安装Hyper-V功能）");
        }
    }

}
