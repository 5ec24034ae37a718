/*
 * Opens the hardware information window as a modal dialog, owned by the main form when one is
 * available, and reports success or failure as a ToolExecutionResult. The using block disposes the
 * form once the dialog returns, since closing a dialog does not dispose it.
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
    /// 硬件信息工具
    /// </summary>
    public class HardwareInfoTool : BaseSystemTool
    {
        public override string Name => "硬件信息";

        public override string Description => "显示详细的硬件信息，包括CPU、内存、硬盘、显卡等，以及系统运行时间";

        public override Image Icon => SystemIcons.Application.ToBitmap();

        public override Version MinimumWindowsVersion => new Version(5, 1);

        protected override ToolExecutionResult ExecuteInternal()
        {
            try
            {
                var mainForm = MainFormManager.GetMainForm();
                using (var hwInfoForm = new HardwareInfoForm())
                {
                    if (mainForm != null)
                    {
                        hwInfoForm.ShowDialog(mainForm);
                    }
                    else
                    {
                        hwInfoForm.ShowDialog();
                    }
                }

                // This line is reached only after the dialog closes. Any exception from creating
                // or showing the form goes to the catch instead.
                return ToolExecutionResult.CreateSuccess("硬件信息界面已打开");
            }
            catch (Exception ex)
            {
                return ToolExecutionResult.CreateFailure("打开硬件信息界面失败: " + ex.Message, ex);
            }
        }
    }
}
