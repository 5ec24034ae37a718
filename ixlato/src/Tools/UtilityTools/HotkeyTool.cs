/*
 * Launches the hotkey binding manager as a modal window, parented to the main form when one is
 * available. It returns a success result after the window closes, or a failure result with the
 * exception attached if anything throws.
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
    /// 快捷键绑定工具
    /// 提供全局快捷键绑定和按键重映射功能
    /// </summary>
    public class HotkeyTool : BaseSystemTool
    {
        public override string Name => "快捷键绑定";
        
        public override string Description => "创建和管理全局快捷键绑定，支持按键重映射和组合键模拟";
        
        public override Image Icon => SystemIcons.Application.ToBitmap();

        public override Version MinimumWindowsVersion => new Version(5, 1);

        protected override ToolExecutionResult ExecuteInternal()
        {
            try
            {
                // 获取主窗体作为父窗体
                Form parentForm = MainFormManager.GetMainForm();
                
                // 创建并显示快捷键管理窗口
                using (var hotkeyForm = new HotkeyManagerForm())
                {
                    // When the main form is null, the code falls back to the parameterless
                    // ShowDialog, which lets WinForms use the currently active window as owner.
                    if (parentForm != null)
                    {
                        hotkeyForm.ShowDialog(parentForm);
                    }
                    else
                    {
                        hotkeyForm.ShowDialog();
                    }
                }
                
                return ToolExecutionResult.CreateSuccess("快捷键绑定管理界面已打开");
            }
            catch (Exception ex)
            {
                // The message embeds only ex.Message, while the full exception goes in the second
                // argument for callers that need the stack trace.
                return ToolExecutionResult.CreateFailure($"打开快捷键绑定管理界面失败: {ex.Message}", ex);
            }
        }
    }
}
