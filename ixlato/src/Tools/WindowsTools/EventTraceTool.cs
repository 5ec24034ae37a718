/*
 * Opens the Event Viewer console aimed at one kernel log channel, passing a /c: argument through
 * ProcessHelper.StartWindowsTool and mapping the boolean launch result to a fixed success or
 * failure message.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 事件跟踪工具
    /// </summary>
    public class EventTraceTool : BaseSystemTool
    {
        public override string Name => "事件跟踪";
        public override string Description => "高级事件跟踪和日志分析";

        public override Version MinimumWindowsVersion => new Version(6, 0);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // The second argument names the Microsoft-Windows-Kernel-General/Operational channel;
            // a false result gets no retry without it.
            bool success = ProcessHelper.StartWindowsTool("eventvwr.msc", "/c:Microsoft-Windows-Kernel-General/Operational");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开事件跟踪")
                : ToolExecutionResult.CreateFailure("无法打开事件跟踪");
        }
    }
}
