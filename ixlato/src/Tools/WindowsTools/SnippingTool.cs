/*
 * Opens a screen-capture tool chosen by the running Windows version and reports whether the launch
 * worked.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 截图工具 - 截取屏幕图像
    /// </summary>
    public class SnippingTool : BaseSystemTool
    {
        public override string Name => "截图工具";
        public override string Description => "截取屏幕图像";

        // 支持Windows Vista及以上
        public override Version MinimumWindowsVersion => new Version(6, 0);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // SystemInfoHelper supplies the version. A major number of 10 or more (for example
            // 10.0) takes the ms-screenclip: URI, while 6.1 falls back to SnippingTool.exe.
            var osVersion = SystemInfoHelper.GetWindowsVersion();
            
            // Windows 10/11优先使用新截图工具
            if (osVersion.Major >= 10)
            {
                return ProcessHelper.StartWindowsTool("ms-screenclip:", "")
                    ? ToolExecutionResult.CreateSuccess("已成功打开截图工具")
                    : ToolExecutionResult.CreateFailure("无法打开截图工具");
            }
            else
            {
                // Both branches produce the same messages, so the result does not show which
                // launcher was used.
                return ProcessHelper.StartWindowsTool("SnippingTool.exe", "")
                    ? ToolExecutionResult.CreateSuccess("已成功打开截图工具")
                    : ToolExecutionResult.CreateFailure("无法打开截图工具");
            }
        }
    }
}
