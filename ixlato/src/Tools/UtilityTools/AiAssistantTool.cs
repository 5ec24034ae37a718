/*
 * Exposes the assistant window as a tool. ExecuteInternal looks up the main form and shows the
 * assistant form as a dialog owned by it, or with no owner when none is found. It then disposes
 * the form and turns the outcome into a ToolExecutionResult, with any exception becoming a failure
 * that carries its message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Core.Managers;
using _ixlato.UI.Forms;
using _ixlato.Utils;

namespace _ixlato.Tools.UtilityTools
{
    /// <summary>
    /// AI助手工具
    /// </summary>
    public class AiAssistantTool : BaseSystemTool
    {
        public override string Name => "AI助手";
        
        public override string Description => "智能AI助手，支持Grok 4.1对话和图片生成，可独立配置API信息";
        
        public override Image Icon 
        { 
            // Each read runs the helper and the conversion again, because nothing is cached here.
            get 
            {
                // 使用专门的AI助手图标方法
                var icon = IconHelper.LoadAiAssistantIcon();
                return IconHelper.IconToImage(icon);
            }
        }

        public override Version MinimumWindowsVersion => new Version(6, 1); // Windows 7+

        protected override ToolExecutionResult ExecuteInternal()
        {
            try
            {
                var mainForm = MainFormManager.GetMainForm();
                using (var aiForm = new AiAssistantForm())
                {
                    // 使用ShowDialog确保模态显示
                    if (mainForm != null)
                    {
                        // ShowDialog blocks until the user closes the window, so the success
                        // result below is produced only after the form is gone.
                        aiForm.ShowDialog(mainForm);
                    }
                    else
                    {
                        aiForm.ShowDialog();
                    }
                }
                
                return ToolExecutionResult.CreateSuccess("AI助手界面已打开");
            }
            catch (Exception ex)
            {
                return ToolExecutionResult.CreateFailure("打开AI助手失败: " + ex.Message, ex);
            }
        }
    }
}
