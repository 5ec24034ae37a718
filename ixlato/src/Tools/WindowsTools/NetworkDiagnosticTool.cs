/*
 * Starts the msdt.exe diagnostic host with a network diagnostic id on Windows 6.0 or later,
 * mapping the boolean launch result to a fixed success or failure message.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 网络诊断工具
    /// </summary>
    public class NetworkDiagnosticTool : BaseSystemTool
    {
        public override string Name => "网络诊断";
        public override string Description => "诊断和修复网络连接问题";

        public override Version MinimumWindowsVersion => new Version(6, 0);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // The -id argument selects which diagnostic msdt.exe runs; the tool reports only
            // whether the process launch succeeded, not the diagnosis itself.
            bool success = ProcessHelper.StartWindowsTool("msdt.exe", "-id NetworkDiagnosticsDA");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功启动网络诊断")
                : ToolExecutionResult.CreateFailure("无法启动网络诊断");
        }
    }
}
