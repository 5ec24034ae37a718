/*
 * Opens the Windows Features dialog by starting optionalfeatures.exe through the process helper,
 * and returns a success or failure result based on the helper's boolean.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// Windows功能管理工具
    /// </summary>
    public class WindowsFeaturesTool : BaseSystemTool
    {
        public override string Name => "Windows功能";
        public override string Description => "启用或关闭Windows功能";

        /// <summary>
        /// Declares 6.0 as the lowest Windows version, the same floor as several other tools here.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 0);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Starts optionalfeatures.exe with no arguments.
            bool success = ProcessHelper.StartWindowsTool("optionalfeatures.exe", "");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开Windows功能")
                : ToolExecutionResult.CreateFailure("无法打开Windows功能");
        }
    }
}
