/*
 * Launches the Windows Calculator and reports the launch as a tool result.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 计算器工具 - Windows系统计算器
    /// </summary>
    public class CalculatorTool : BaseSystemTool
    {
        public override string Name => "计算器";
        public override string Description => "Windows系统计算器";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Only the boolean from ProcessHelper.StartWindowsTool is used; no reason for a
            // failure is passed on.
            return ProcessHelper.StartWindowsTool("calc.exe", "")
                ? ToolExecutionResult.CreateSuccess("已成功打开计算器")
                : ToolExecutionResult.CreateFailure("无法打开计算器");
        }
    }
}
