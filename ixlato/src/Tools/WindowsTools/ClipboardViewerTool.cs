/*
 * Opens the clipboard page in Windows Settings through the process helper and turns its boolean
 * result into a fixed success or failure message; Windows 10 is the declared minimum.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 剪贴板查看器工具 - 查看剪贴板内容
    /// </summary>
    public class ClipboardViewerTool : BaseSystemTool
    {
        public override string Name => "剪贴板查看器";
        public override string Description => "查看剪贴板内容";

        // 支持Windows 10及以上
        public override Version MinimumWindowsVersion => new Version(10, 0);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // The settings scheme and the page name are passed as separate file and argument
            // strings.
            return ProcessHelper.SafeStartProcess("ms-settings:", "clipboard", noWindow: false)
                ? ToolExecutionResult.CreateSuccess("已成功打开剪贴板设置")
                : ToolExecutionResult.CreateFailure("无法打开剪贴板设置");
        }
    }
}
