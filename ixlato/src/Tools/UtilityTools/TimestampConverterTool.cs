/*
 * Opens the timestamp converter form as a modal dialog, owned by the main form when it exists, and
 * disposes it when the dialog returns. It reports success afterward, or failure with the caught
 * exception.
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
    public class TimestampConverterTool : BaseSystemTool
    {
        public override string Name => "时间戳转换器";
        
        public override string Description => "专业的Unix时间戳与日期时间转换工具，支持秒级和毫秒级时间戳，提供多种格式输出";
        
        public override Image Icon => SystemIcons.Information.ToBitmap();

        public override Version MinimumWindowsVersion => new Version(5, 1);

        protected override ToolExecutionResult ExecuteInternal()
        {
            try
            {
                var mainForm = MainFormManager.GetMainForm();
                using (var timestampForm = new TimestampConverterForm())
                {
                    // 使用ShowDialog确保模态显示
                    if (mainForm != null)
                    {
                        timestampForm.ShowDialog(mainForm);
                    }
                    else
                    {
                        timestampForm.ShowDialog();
                    }
                }
                
                // Because ShowDialog blocks, this result is returned only once the user has closed
                // the converter, not when it first appears.
                return ToolExecutionResult.CreateSuccess("时间戳转换器界面已打开");
            }
            catch (Exception ex)
            {
                return ToolExecutionResult.CreateFailure("打开时间戳转换器失败: " + ex.Message, ex);
            }
        }
    }
}
