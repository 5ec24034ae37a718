/*
 * Opens the time sync dialog modally, owned by the main form when one exists, and wraps the
 * outcome in a ToolExecutionResult. It does not override MinimumWindowsVersion, so whatever the
 * base class defines applies.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _ixlato.Core.Abstract;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.UI.Forms;

namespace _ixlato.Tools.UtilityTools
{
    /// <summary>
    /// 时间同步工具
    /// </summary>
    public class TimeSyncTool : BaseSystemTool
    {
        public override string Name => "时间同步工具";
        public override string Description => "一键同步和定时同步系统时间，支持自定义时间服务器";
        public override Image Icon => SystemIcons.Information.ToBitmap();

        protected override ToolExecutionResult ExecuteInternal()
        {
            try
            {
                // 获取主窗体作为父窗体
                var mainForm = MainFormManager.GetMainForm();
                
                // The using block disposes the form once the modal dialog returns.
                using (var timeSyncForm = new TimeSyncToolForm())
                {
                    if (mainForm != null)
                    {
                        timeSyncForm.ShowDialog(mainForm);
                    }
                    else
                    {
                        // With no main form, WinForms uses the currently active window, if any, as
                        // the dialog's owner.
                        timeSyncForm.ShowDialog();
                    }
                }
                
                return ToolExecutionResult.CreateSuccess("时间同步工具已打开");
            }
            catch (Exception ex)
            {
                // Any exception from building or showing the form becomes a failure result that
                // keeps the exception.
                return ToolExecutionResult.CreateFailure("打开时间同步工具失败：" + ex.Message, ex);
            }
        }
    }
}
