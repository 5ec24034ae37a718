/*
 * Opens the inactivity manager form as a modal dialog and, by overriding the security check, lets
 * it run without administrator rights.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using _ixlato.Core.Abstract;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.UI.Forms;

namespace _ixlato.Tools.UtilityTools
{
    /// <summary>
    /// 无动作时工具
    /// 监控鼠标和键盘活动，在指定时间内无操作时执行指定动作
    /// </summary>
    public class InactivityTool : BaseSystemTool
    {
        public override string Name => "无动作时";
        
        public override string Description => "监控鼠标和键盘活动，在指定时间内无操作时执行关机、重启、锁定屏幕等动作";
        
        public override Image Icon => SystemIcons.Shield.ToBitmap();

        /// <summary>
        /// Sets 6.0 as the lowest accepted version, above the 5.1 used by most tools in this
        /// folder.
        /// </summary>
        public override Version MinimumWindowsVersion => new Version(6, 0); // Vista+

        /// <summary>
        /// Success only means the manager form was opened and closed, not that monitoring is
        /// active.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            try
            {
                // 获取主窗体作为父窗体
                Form parentForm = MainFormManager.GetMainForm();
                
                // 创建并显示无动作时管理窗口
                using (var inactivityForm = new InactivityManagerForm())
                {
                    // Without a main form the dialog opens unowned; either way the call blocks
                    // until the form closes.
                    if (parentForm != null)
                    {
                        inactivityForm.ShowDialog(parentForm);
                    }
                    else
                    {
                        inactivityForm.ShowDialog();
                    }
                }
                
                // Success is returned once the form closes, whatever the user set up in it.
                return ToolExecutionResult.CreateSuccess("无动作时管理界面已打开");
            }
            catch (Exception ex)
            {
                return ToolExecutionResult.CreateFailure($"打开无动作时管理界面失败: {ex.Message}", ex);
            }
        }
        
        /// <summary>
        /// 重写PerformSecurityCheck方法，允许普通用户运行无动作时工具
        /// </summary>
        protected override bool PerformSecurityCheck()
        {
            // The override returns true for every caller, so the base class check is not applied
            // to this tool.
            try
            {
                // 不强制要求管理员权限，基本功能可以在普通用户下运行
                return true; // 允许普通用户运行
            }
            catch
            {
                return false;
            }
        }
    }
}
