/*
 * Opens the QR code form as a modal dialog. It also supplies a tool icon taken from the system
 * shell32.dll, trying a fixed list of icon indexes in order. When none can be extracted, it falls
 * back to the Information system icon.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Core.Managers;
using _ixlato.UI.Forms;
using _ixlato.Utils;

namespace _ixlato.Tools.UtilityTools
{
    /// <summary>
    /// 二维码工具
    /// 提供二维码生成、解析、扫描等功能
    /// </summary>
    public class QRCodeTool : BaseSystemTool
    {
        /// <summary>
        /// Win32 ExtractIcon returns a handle to the icon at the given index in a file, or
        /// IntPtr.Zero when there is none; a zero module handle is passed.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr ExtractIcon(IntPtr hInst, string lpszExeFileName, int nIconIndex);

        public override string Name => "二维码工具";
        
        public override string Description => "专业的二维码生成和解析工具，支持文本、URL、WiFi、联系人等多种类型，可自定义样式和大小";
        
        public override Image Icon 
        { 
            get 
            {
                try
                {
                    // Any extraction failure falls back to the Information system icon; the getter
                    // builds a new bitmap on every read.
                    return ExtractQRCodeIcon().ToBitmap();
                }
                catch
                {
                    return SystemIcons.Information.ToBitmap();
                }
            }
        }

        /// <summary>
        /// 提取二维码图标
        /// </summary>
        /// <returns>二维码图标</returns>
        private Icon ExtractQRCodeIcon()
        {
            try
            {
                // 从系统shell32.dll中提取图标
                string shell32Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "shell32.dll");
                
                // The path is built from the System folder; if that file is missing, no extraction
                // is tried and the fallback is used.
                if (File.Exists(shell32Path))
                {
                    // 依次尝试不同的图标索引
                    int[] iconIndexes = { 3, 239, 1, 2, 24, 23 }; // 常用的图标索引
                    
                    // Indexes are tried in the listed order, and the first nonzero handle wins, so
                    // later indexes are then skipped.
                    foreach (int index in iconIndexes)
                    {
                        IntPtr iconHandle = ExtractIcon(IntPtr.Zero, shell32Path, index);
                        if (iconHandle != IntPtr.Zero)
                        {
                            // 从句柄创建图标
                            return IconHelper.FromExtractedHandle(iconHandle);
                        }
                    }
                }
            }
            catch
            {
                // 如果提取失败，使用默认图标
            }
            
            // Reached when the file is missing, every index yields a zero handle, or an exception
            // was swallowed above.
            return SystemIcons.Information;
        }

        public override Version MinimumWindowsVersion => new Version(5, 1); // Windows XP+

        protected override ToolExecutionResult ExecuteInternal()
        {
            try
            {
                var mainForm = MainFormManager.GetMainForm();
                // The form is disposed when the dialog closes; it is owned by the main form when
                // one is found.
                using (var qrForm = new QRCodeToolForm())
                {
                    if (mainForm != null)
                    {
                        qrForm.ShowDialog(mainForm);
                    }
                    else
                    {
                        qrForm.ShowDialog();
                    }
                }
                
                return ToolExecutionResult.CreateSuccess("二维码工具界面已打开");
            }
            catch (Exception ex)
            {
                return ToolExecutionResult.CreateFailure("打开二维码工具失败: " + ex.Message, ex);
            }
        }
    }
}
