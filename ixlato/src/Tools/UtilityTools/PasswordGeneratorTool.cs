/*
 * Presents the password generator form modally over the main window, or with no owner if none is
 * found, and wraps the outcome. It returns success once the form has closed and been disposed, or
 * failure with the exception's message and object when construction or display throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Core.Managers;
using _ixlato.UI.Forms;

namespace _ixlato.Tools.UtilityTools
{
    /// <summary>
    /// 密码生成器工具
    /// </summary>
    public class PasswordGeneratorTool : BaseSystemTool
    {
        public override string Name => "密码生成器";
        
        public override string Description => "专业的密码生成器，支持丰富的生成选项、密码安全鉴定、批量生成和复制功能";
        
        public override Image Icon => SystemIcons.Shield.ToBitmap();

        public override Version MinimumWindowsVersion => new Version(5, 1); // Windows XP+

        protected override ToolExecutionResult ExecuteInternal()
        {
            try
            {
                var mainForm = MainFormManager.GetMainForm();
                // The using block disposes the form when ShowDialog returns, because a form shown
                // as a dialog is hidden rather than disposed on close.
                using (var passwordForm = new PasswordGeneratorForm())
                {
                    // 使用ShowDialog确保模态显示
                    if (mainForm != null)
                    {
                        passwordForm.ShowDialog(mainForm);
                    }
                    else
                    {
                        passwordForm.ShowDialog();
                    }
                }
                
                return ToolExecutionResult.CreateSuccess("密码生成器界面已打开");
            }
            catch (Exception ex)
            {
                return ToolExecutionResult.CreateFailure("打开密码生成器失败: " + ex.Message, ex);
            }
        }
    }
}
