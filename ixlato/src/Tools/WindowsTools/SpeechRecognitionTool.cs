/*
 * Opens speech recognition settings by running control.exe with sapi.cpl as its argument, not a
 * separate executable, and asks for a visible window; the boolean launch result picks fixed
 * messages, and Vista is the declared minimum.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 语音识别工具 - Windows语音识别
    /// </summary>
    public class SpeechRecognitionTool : BaseSystemTool
    {
        public override string Name => "语音识别";
        public override string Description => "Windows语音识别";

        // 支持Windows Vista及以上
        public override Version MinimumWindowsVersion => new Version(6, 0);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // 使用Windows语音识别设置
            return ProcessHelper.SafeStartProcess("control.exe", "sapi.cpl", noWindow: false)
                ? ToolExecutionResult.CreateSuccess("已成功打开语音识别设置")
                : ToolExecutionResult.CreateFailure("无法打开语音识别设置");
        }
    }
}
