/*
 * Opens the startup apps page of Windows Settings through the shell and wraps any launch error in
 * a failure result.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 启动项管理工具
    /// 通过Windows设置界面管理开机自动启动的应用程序
    /// </summary>
    public class StartupManagerTool : BaseSystemTool
    {
        public override string Name => "启动项管理";
        public override string Description => "打开Windows设置中的启动项管理页面，管理开机自动启动的应用程序";

        /// <summary>
        /// A new bitmap is made from the system application icon on every read of Icon.
        /// </summary>
        public override Image Icon => SystemIcons.Application.ToBitmap();

        // 最低支持Windows XP (5.1)
        public override Version MinimumWindowsVersion => new Version(5, 1);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // UseShellExecute must be true so that the shell resolves the ms-settings: URI instead
            // of trying to run it as a file.
            try
            {
                // 使用ms-settings协议直接打开Windows设置中的启动项页面
                var startInfo = new ProcessStartInfo
                {
                    FileName = "ms-settings:startupapps",
                    UseShellExecute = true
                };

                Process.Start(startInfo);

                return ToolExecutionResult.CreateSuccess("已打开Windows设置中的启动项管理页面");
            }
            catch (Exception ex)
            {
                // The exception message goes into the result text and the exception object into
                // the result itself.
                return ToolExecutionResult.CreateFailure($"打开启动项管理页面失败: {ex.Message}", ex);
            }
        }
    }
}
