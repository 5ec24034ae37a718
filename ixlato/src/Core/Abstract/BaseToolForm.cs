/*
 * Base form for tool windows. Each window opens centred, shows in the taskbar and starts on top of
 * other windows; a one-shot timer clears TopMost after about one second so other windows can cover
 * it.
 */
using System.Windows.Forms;

namespace _ixlato.Core.Abstract
{
    /// <summary>
    /// 工具窗体基类
    /// 提供通用的窗体行为定制
    /// </summary>
    public abstract class BaseToolForm : Form
    {
        public BaseToolForm()
        {
            InitializeToolForm();
        }

        private void InitializeToolForm()
        {
            // 设置默认属性
            this.TopMost = true; // 保持在最前面
            this.WindowState = FormWindowState.Normal; // 正常窗口状态，不自动最小化
            this.ShowInTaskbar = true; // 显示在任务栏
            this.StartPosition = FormStartPosition.CenterScreen; // 在屏幕中央显示
            
            // 1秒后取消置顶状态，允许其他窗口覆盖
            System.Windows.Forms.Timer topMostTimer = new System.Windows.Forms.Timer();
            topMostTimer.Interval = 1000; // 1秒
            topMostTimer.Tick += (s, args) =>
            {
                // Stopping and disposing the timer on its first tick makes it fire only once. The
                // Forms timer ticks on the UI thread, so setting TopMost here is allowed.
                topMostTimer.Stop();
                topMostTimer.Dispose();
                this.TopMost = false; // 取消置顶
            };
            topMostTimer.Start();
        }

        /// <summary>
        /// 获取工具名称（用于显示）
        /// </summary>
        protected abstract string GetToolName();
    }
}
