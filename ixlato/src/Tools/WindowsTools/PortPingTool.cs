/*
 * Opens PortPingForm as a modal window, both from ExecuteInternal and from ShowExtensions,
 * catching any error and showing it in a message box. HasExtensions is fixed false even though
 * ShowExtensions is implemented. The two entry points share no state; each creates and disposes
 * its own form instance.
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
    /// IP端口Ping工具 - 网络诊断和端口连接测试
    /// </summary>
    public class PortPingTool : BaseSystemTool, IToolWithExtensions
    {
        /// <summary>
        /// 工具名称
        /// </summary>
        public override string Name => "IP端口Ping工具";

        /// <summary>
        /// 工具描述
        /// </summary>
        public override string Description => "高性能的IP地址和端口连接检测工具，支持实时延迟显示";

        /// <summary>
        /// 是否具有扩展功能
        /// </summary>
        public bool HasExtensions => false;

        /// <summary>
        /// 扩展按钮文本
        /// </summary>
        public string ExtensionButtonText => "打开工具";

        /// <summary>
        /// 最低支持的Windows版本
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(5, 1);

        /// <summary>
        /// 执行工具的核心逻辑
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            // ShowDialog blocks until the window closes, so the success result below is returned
            // only after the user closes the form.
            try
            {
                // 直接打开端口Ping工具窗口
                using (var form = new PortPingForm())
                {
                    form.ShowDialog();
                }
                return ToolExecutionResult.CreateSuccess("已打开IP端口Ping工具");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"打开IP端口Ping工具时发生错误：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The exception is both shown to the user and attached to the failure result, so
                // the caller receives it without a rethrow.
                return ToolExecutionResult.CreateFailure($"打开IP端口Ping工具失败：{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 显示扩展功能窗口
        /// </summary>
        /// <param name="parentForm">父窗体实例</param>
        public void ShowExtensions(Form parentForm)
        {
            // Creates its own PortPingForm, shown modally with no owner window; parentForm is not
            // used. Errors are shown in a message box and not passed on.
            try
            {
                using (var form = new PortPingForm())
                {
                    form.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"打开IP端口Ping工具时发生错误：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
