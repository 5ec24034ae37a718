/*
 * Launches Windows Notepad with no file argument and reports the launch as a tool result.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 记事本工具 - Windows系统记事本
    /// </summary>
    public class NotepadTool : BaseSystemTool
    {
        public override string Name => "记事本";
        public override string Description => "Windows系统记事本";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Only the boolean from ProcessHelper.StartWindowsTool is used; no reason for a
            // failure is passed on.
            return ProcessHelper.StartWindowsTool("notepad.exe", "")
                ? ToolExecutionResult.CreateSuccess("已成功打开记事本")
                : ToolExecutionResult.CreateFailure("无法打开记事本");
        }
    }
}
