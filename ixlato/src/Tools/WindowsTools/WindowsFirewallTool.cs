/*
 * Opens the firewall Control Panel item through ProcessHelper.OpenControlPanelItem for Windows 5.1
 * or later and turns the boolean outcome into a fixed success or failure result.
 */
using System;
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// Windows防火墙工具
    /// </summary>
    public class WindowsFirewallTool : BaseSystemTool
    {
        public override string Name => "Windows防火墙";
        public override string Description => "配置Windows防火墙设置";

        public override Version MinimumWindowsVersion => new Version(5, 1);

        protected override ToolExecutionResult ExecuteInternal()
        {
            // Unlike FirewallRulesTool, which starts the wf.msc console, this opens the Control
            // Panel item and has no fallback.
            bool success = ProcessHelper.OpenControlPanelItem("firewall.cpl");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开Windows防火墙")
                : ToolExecutionResult.CreateFailure("无法打开Windows防火墙");
        }
    }
}
