/*
 * Opens the firewall rules console, with a second attempt through mmc.exe if the direct launch
 * fails, and also offers a port management dialog through IToolWithExtensions. ExecuteInternal and
 * ShowExtensions are independent entry points that share no state.
 */
using System;
using System.Windows.Forms;
using _ixlato.Core.Abstract;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Utils;
using _ixlato.UI.Forms;

namespace _ixlato.Tools.WindowsTools
{
    /// <summary>
    /// 防火墙规则工具
    /// </summary>
    public class FirewallRulesTool : BaseSystemTool, IToolWithExtensions
    {
        public override string Name => "防火墙规则";
        public override string Description => "管理防火墙入站和出站规则";

        public override Version MinimumWindowsVersion => new Version(6, 0);

        public bool HasExtensions => true;
        public string ExtensionButtonText => "端口管理";

        protected override ToolExecutionResult ExecuteInternal()
        {
            bool success = ProcessHelper.StartWindowsTool("wf.msc", "");

            // 如果直接打开失败，尝试通过MMC打开
            if (!success)
            {
                // Reached only when the direct launch returns false; wf.msc is then passed as the
                // argument to mmc.exe, and this second outcome alone decides the result.
                success = ProcessHelper.StartWindowsTool("mmc.exe", "wf.msc");
            }

            return success
                ? ToolExecutionResult.CreateSuccess("已成功打开防火墙规则管理")
                : ToolExecutionResult.CreateFailure("无法打开防火墙规则管理");
        }
        
        /// <summary>
        /// 显示扩展功能窗口
        /// </summary>
        /// <param name="parentForm">父窗体实例</param>
        public void ShowExtensions(Form parentForm)
        {
            try
            {
                // The using block disposes the form once the modal dialog closes, since ShowDialog
                // blocks until then.
                using (var portManagerForm = new FirewallRuleManagerForm())
                {
                    portManagerForm.ShowDialog(parentForm);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and swallowed, so the caller never sees an
                // exception; this message box has no owner window.
                MessageBox.Show($"打开端口管理窗口时发生错误：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
