/*
 * Launches the Windows Paint program and reports the launch as a tool result.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 画图工具 - Windows系统画图程序
    /// </summary>
    public class PaintTool : BaseSystemTool
    {
        public override string Name => "画图";
        public override string Description => "Windows系统画图程序";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Only the boolean from ProcessHelper.StartWindowsTool is used; no reason for a
            // failure is passed on.
            return ProcessHelper.StartWindowsTool("mspaint.exe", "")
                ? ToolExecutionResult.CreateSuccess("已成功打开画图")
                : ToolExecutionResult.CreateFailure("无法打开画图");
        }
    }
}
