/*
 * Opens the quick-copy management dialog as a tool action and reports the outcome as a
 * ToolExecutionResult. The dialog is modal and owned by the main form when one is found. Any
 * exception thrown while creating or running the dialog is turned into a failure result instead of
 * propagating.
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
    /// 快捷复制工具
    /// </summary>
    public class QuickCopyTool : BaseSystemTool
    {
        public override string Name => "快捷复制粘贴";
        public override string Description => "管理快捷复制项和分级，支持快捷键复制和粘贴，实现多任务内容管理";
        public override Image Icon => SystemIcons.Application.ToBitmap();
        public override Version MinimumWindowsVersion => new Version(5, 1);

        protected override ToolExecutionResult ExecuteInternal()
        {
            try
            {
                // 获取主窗体作为父窗体
                var mainForm = MainFormManager.GetMainForm();
                
                // 创建并显示快捷复制管理界面
                using (var quickCopyForm = new QuickCopyManagerForm())
                {
                    if (mainForm != null)
                    {
                        // ShowDialog blocks until the user closes the dialog, so execution stays
                        // here for the whole session.
                        quickCopyForm.ShowDialog(mainForm);
                    }
                    else
                    {
                        quickCopyForm.ShowDialog();
                    }
                }
                
                // Reached only after the dialog has closed and been disposed, so this success
                // means the dialog ran without throwing.
                return ToolExecutionResult.CreateSuccess("快捷复制粘贴管理界面已打开");
            }
            catch (Exception ex)
            {
                // The exception object is passed along as well as its message, so callers can
                // inspect the full error.
                return ToolExecutionResult.CreateFailure("打开快捷复制粘贴管理界面失败: " + ex.Message, ex);
            }
        }
    }
}
