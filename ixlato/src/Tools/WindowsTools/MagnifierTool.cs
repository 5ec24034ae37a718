/*
 * Starts magnify.exe with an empty argument string; the launcher's true or false result alone
 * picks a fixed success or failure message, with no exception detail attached.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 放大镜工具 - 放大屏幕内容
    /// </summary>
    public class MagnifierTool : BaseSystemTool
    {
        public override string Name => "放大镜";
        public override string Description => "放大屏幕内容";

        protected override ToolExecutionResult ExecuteInternal()
        {
            return ProcessHelper.StartWindowsTool("magnify.exe", "")
                ? ToolExecutionResult.CreateSuccess("已成功打开放大镜")
                : ToolExecutionResult.CreateFailure("无法打开放大镜");
        }
    }
}
