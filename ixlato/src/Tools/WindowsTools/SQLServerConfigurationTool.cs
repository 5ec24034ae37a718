/*
 * Opens the SQL Server configuration manager console by trying four version-specific console file
 * names in descending order through ProcessHelper.StartWindowsTool, stopping at the first launch
 * that reports success.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// SQL Server配置管理器工具
    /// </summary>
    public class SQLServerConfigurationTool : BaseSystemTool
    {
        public override string Name => "SQL Server配置管理器";
        public override string Description => "配置SQL Server服务和网络";

        public override Version MinimumWindowsVersion => new Version(5, 1);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // 尝试打开SQL Server配置管理器
            bool success = ProcessHelper.StartWindowsTool("SQLServerManager15.msc", "");

            // 如果SQL Server 2019未安装，尝试其他版本
            if (!success)
            {
                // Each later attempt runs only while success is still false; for example, if the
                // 15 and 14 consoles fail and 13 starts, the 12 console is never tried.
                success = ProcessHelper.StartWindowsTool("SQLServerManager14.msc", "");
            }

            if (!success)
            {
                success = ProcessHelper.StartWindowsTool("SQLServerManager13.msc", "");
            }

            if (!success)
            {
                success = ProcessHelper.StartWindowsTool("SQLServerManager12.msc", "");
            }

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开SQL Server配置管理器")
                : ToolExecutionResult.CreateFailure("无法打开SQL Server配置管理器（可能未安装SQL Server）");
        }
    }
}
