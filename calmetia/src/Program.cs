/*
 * Runs the updater: it checks that at least three command-line arguments were given, then runs an
 * UpdateForm built from them as the application's message loop. Any exception thrown while
 * building or running the form is shown in an error box.
 */
using System;
using System.Windows.Forms;

namespace _calmetia.Updater
{
    /// <summary>
    /// 自动更新程序
    /// </summary>
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            try
            {
                // 检查命令行参数
                if (args.Length < 3)
                {
                    // With fewer than three arguments, the usage box is shown and the method
                    // returns without creating a form. Arguments after the third are ignored.
                    MessageBox.Show(
                        "更新器参数不正确\n\n用法：\nUpdater.exe <下载URL> <目标程序路径> <程序名称>",
                        "参数错误",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                    return;
                }

                // The arguments are positional: the download URL, the path of the executable to
                // replace, and the display name used in the window title and heading.
                string downloadUrl = args[0];
                string targetExePath = args[1]; 
                string programName = args[2];

                // 启动更新窗体
                var updateForm = new UpdateForm(downloadUrl, targetExePath, programName);
                // Run blocks until the form closes. The update work runs on the thread the form
                // starts once it has loaded.
                Application.Run(updateForm);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"更新器启动失败：\n\n{ex.Message}",
                    "错误",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }
    }
}
