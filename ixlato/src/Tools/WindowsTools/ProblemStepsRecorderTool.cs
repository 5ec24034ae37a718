/*
 * Launches the Windows problem steps recorder and declares Windows 6.1 as the minimum version.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 问题步骤记录器工具 - 记录重现问题的步骤
    /// </summary>
    public class ProblemStepsRecorderTool : BaseSystemTool
    {
        public override string Name => "问题步骤记录器";
        public override string Description => "记录重现问题的步骤";

        // 支持Windows 7及以上
        public override Version MinimumWindowsVersion => new Version(6, 1);

        /// <summary>
        /// This method does not check the version itself; it only turns the boolean from
        /// ProcessHelper.StartWindowsTool into a success or failure result.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            return ProcessHelper.StartWindowsTool("psr.exe", "")
                ? ToolExecutionResult.CreateSuccess("已成功打开问题步骤记录器")
                : ToolExecutionResult.CreateFailure("无法打开问题步骤记录器");
        }
    }
}
