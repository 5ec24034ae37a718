using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using _ixlato.Core.Configuration;

namespace _ixlato.Utils
{
    /// <summary>
    /// 图标工具类
    /// </summary>
    public static class IconHelper
    {
        /// <summary>
        /// 从系统文件加载图标
        /// </summary>
        /// <param name="hInst">实例句柄（为IntPtr.Zero表示不使用）</param>
        /// <param name="lpszExeFileName">可执行文件名</param>
        /// <param name="nIconIndex">图标序号，从0开始</param>
        /// <returns>成功返回图标句柄，失败返回IntPtr.Zero</returns>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr ExtractIcon(
            IntPtr hInst,
            string lpszExeFileName,
            int nIconIndex);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// 从ExtractIcon返回的句柄创建图标：Icon.FromHandle不拥有句柄，所以复制图标后销毁该句柄
        /// </summary>
        public static Icon FromExtractedHandle(IntPtr hIcon)
        {
            using (var icon = Icon.FromHandle(hIcon))
            {
                var copy = (Icon)icon.Clone();
                DestroyIcon(hIcon);
                return copy;
            }
        }

        /// <summary>
        /// 加载AI助手专用图标
        /// 尝试从应用程序目录加载logo.ico，如果不存在则尝试从系统图标文件加载
        /// </summary>
        public static Icon LoadAiAssistantIcon()
        {
            // Any failure to read logo.ico, such as a corrupt file, falls through to the system
            // icon attempts instead of throwing.
            try
            {
                // 首先尝试从应用程序目录的logo.ico加载
                string logoPath = Path.Combine(AppPaths.BaseDirectory, "logo.ico");
                if (File.Exists(logoPath))
                {
                    return new Icon(logoPath);
                }
            }
            catch
            {
                // 如果加载失败，继续尝试其他方式
            }

            try
            {
                // 尝试从shell32.dll加载图标
                string systemIconPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "shell32.dll");
                if (File.Exists(systemIconPath))
                {
                    // 依次尝试不同的图标索引
                    int[] iconIndices = { 137, 24, 278, 23 };
                    foreach (int index in iconIndices)
                    {
                        IntPtr hIcon = ExtractIcon(IntPtr.Zero, systemIconPath, index);
                        if (hIcon != IntPtr.Zero)
                        {
                            return FromExtractedHandle(hIcon);
                        }
                    }
                }
            }
            catch
            {
                // 如果提取系统图标也失败，返回默认应用程序图标
            }

            // 最后返回默认图标
            return SystemIcons.Application;
        }

        /// <summary>
        /// 将Icon转换为Image（用于显示）
        /// </summary>
        public static Image IconToImage(Icon icon)
        {
            // A null icon is replaced with the generic application icon, so this method never
            // returns null.
            if (icon == null)
                return SystemIcons.Application.ToBitmap();
            
            return icon.ToBitmap();
        }
    }
}
