/*
 * Two tools that each open a command prompt by starting cmd.exe through the process helper. One
 * runs telnet in it, the other prints a list of network commands, and both map the helper's
 * boolean to a result.
 */
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// Telnet客户端工具
    /// </summary>
    public class TelnetClientTool : BaseSystemTool
    {
        public override string Name => "Telnet客户端";
        public override string Description => "使用Telnet连接到远程服务器";

        /// <summary>
        /// The helper launches cmd.exe, and telnet runs inside it. The "/k" switch also keeps the
        /// window open after telnet exits.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // Telnet通常通过命令提示符使用
            bool success = ProcessHelper.StartWindowsTool("cmd.exe", "/k telnet");

            return success
                ? ToolExecutionResult.CreateSuccess("已成功启动Telnet客户端")
                : ToolExecutionResult.CreateFailure("无法启动Telnet客户端（可能未安装）");
        }
    }

    /// <summary>
    /// 网络命令行工具
    /// </summary>
    public class NetworkCommandsTool : BaseSystemTool
    {
        public override string Name => "网络命令工具";
        public override string Description => "打开命令提示符执行网络命令";

        protected override ToolExecutionResult ExecuteInternal()
        {
            // The echoed text lists commands for the user to type. "/k" leaves the prompt open for
            // them.
            bool success = ProcessHelper.StartWindowsTool("cmd.exe", "/k echo 网络诊断命令: ipconfig, ping, nslookup, tracert, netstat");

            // The failure text names the command prompt, because cmd.exe is the only process this
            // tool starts.
            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开网络命令工具")
                : ToolExecutionResult.CreateFailure("无法打开命令提示符");
        }
    }
}
