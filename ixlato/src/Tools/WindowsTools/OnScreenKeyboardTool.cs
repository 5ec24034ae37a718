/*
 * Starts the on-screen keyboard, osk.exe, with an empty argument string; only the launcher's
 * boolean result decides between fixed success and failure messages, and no minimum version is
 * declared here.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 屏幕键盘工具 - 显示虚拟键盘
    /// </summary>
    public class OnScreenKeyboardTool : BaseSystemTool
    {
        public override string Name => "屏幕键盘";
        public override string Description => "显示虚拟键盘";

        protected override ToolExecutionResult ExecuteInternal()
        {
            return ProcessHelper.StartWindowsTool("osk.exe", "")
                ? ToolExecutionResult.CreateSuccess("已成功打开屏幕键盘")
                : ToolExecutionResult.CreateFailure("无法打开屏幕键盘");
        }
    }
}
