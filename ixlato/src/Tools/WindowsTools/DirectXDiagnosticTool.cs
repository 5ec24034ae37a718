/*
 * Launches the DirectX diagnostic program and reports the launch as a tool result.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// DirectX诊断工具 - 诊断DirectX相关问题
    /// </summary>
    public class DirectXDiagnosticTool : BaseSystemTool
    {
        public override string Name => "DirectX诊断";
        public override string Description => "诊断DirectX相关问题";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Only the boolean from ProcessHelper.StartWindowsTool is used; no reason for a
            // failure is passed on.
            return ProcessHelper.StartWindowsTool("dxdiag.exe", "")
                ? ToolExecutionResult.CreateSuccess("已成功打开DirectX诊断工具")
                : ToolExecutionResult.CreateFailure("无法打开DirectX诊断工具");
        }
    }
}
