/*
 * Launches the Windows Character Map and reports the launch as a tool result.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 字符映射表工具 - 查看和复制特殊字符
    /// </summary>
    public class CharacterMapTool : BaseSystemTool
    {
        public override string Name => "字符映射表";
        public override string Description => "查看和复制特殊字符";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Only the boolean from ProcessHelper.StartWindowsTool is used; no reason for a
            // failure is passed on.
            return ProcessHelper.StartWindowsTool("charmap.exe", "")
                ? ToolExecutionResult.CreateSuccess("已成功打开字符映射表")
                : ToolExecutionResult.CreateFailure("无法打开字符映射表");
        }
    }
}
