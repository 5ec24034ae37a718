/*
 * Defines five tools that each open a System Properties page by starting an executable through
 * ProcessHelper.SafeStartProcess and turning its boolean outcome into a success or failure
 * ToolExecutionResult with a fixed message. Each tool subclasses BaseSystemTool and overrides
 * Name, Description and ExecuteInternal; only the protection tool also sets a minimum Windows
 * version. The advanced settings, environment variables and startup-and-recovery tools all start
 * the same SystemPropertiesAdvanced.exe, so they open the same dialog and differ only in their
 * names and result messages. None of the classes hold fields, so each call is independent.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 高级系统设置工具
    /// </summary>
    public class AdvancedSystemSettingsTool : BaseSystemTool
    {
        public override string Name => "高级系统设置";
        public override string Description => "配置高级系统设置";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // The result depends only on whether SafeStartProcess reports the launch as started;
            // the executable is started with no arguments.
            bool success = ProcessHelper.SafeStartProcess("SystemPropertiesAdvanced.exe");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开高级系统设置")
                : ToolExecutionResult.CreateFailure("无法打开高级系统设置");
        }
    }

    /// <summary>
    /// 环境变量工具
    /// </summary>
    public class EnvironmentVariablesTool : BaseSystemTool
    {
        public override string Name => "环境变量";
        public override string Description => "编辑系统环境变量";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Starts the same executable as AdvancedSystemSettingsTool with no arguments, so only
            // the name and the messages below set this tool apart.
            bool success = ProcessHelper.SafeStartProcess("SystemPropertiesAdvanced.exe");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开环境变量设置")
                : ToolExecutionResult.CreateFailure("无法打开环境变量设置");
        }
    }

    /// <summary>
    /// 启动和故障恢复工具
    /// </summary>
    public class StartupAndRecoveryTool : BaseSystemTool
    {
        public override string Name => "启动和故障恢复";
        public override string Description => "配置启动和故障恢复选项";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Again the same executable as the two tools above; a false result yields this tool's
            // own failure message and nothing else differs.
            bool success = ProcessHelper.SafeStartProcess("SystemPropertiesAdvanced.exe");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开启动和故障恢复设置")
                : ToolExecutionResult.CreateFailure("无法打开启动和故障恢复设置");
        }
    }

    /// <summary>
    /// 系统保护工具
    /// </summary>
    public class SystemProtectionTool : BaseSystemTool
    {
        public override string Name => "系统保护";
        public override string Description => "配置系统保护和还原点";

        /// <summary>
        /// Declares a minimum Windows version of 6.0; the other tools in this file leave the base
        /// class value in place.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 0);

        protected override ToolExecutionResult ExecuteInternal()
        {
            bool success = ProcessHelper.SafeStartProcess("SystemPropertiesProtection.exe");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开系统保护")
                : ToolExecutionResult.CreateFailure("无法打开系统保护");
        }
    }

    /// <summary>
    /// 远程设置工具
    /// </summary>
    public class RemoteSettingsTool : BaseSystemTool
    {
        public override string Name => "远程设置";
        public override string Description => "配置远程桌面和远程协助";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Starts the remote page's own executable, with no fallback if the launch reports
            // failure.
            bool success = ProcessHelper.SafeStartProcess("SystemPropertiesRemote.exe");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开远程设置")
                : ToolExecutionResult.CreateFailure("无法打开远程设置");
        }
    }
}
