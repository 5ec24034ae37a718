using System.Drawing;
using System.Windows.Forms;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 共享的加载提示窗体（非模态）
    /// </summary>
    public class LoadingForm : Form
    {
        /// <summary>
        /// One shared instance. Show reuses it and HideLoading clears it, so at most one loading
        /// window exists at a time.
        /// </summary>
        private static LoadingForm _current;
        private readonly Label _messageLabel;

        private LoadingForm()
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(360, 110);
            Text = "请稍候";
            Font = new Font("微软雅黑", 9F);

            _messageLabel = new Label
            {
                Location = new Point(20, 15),
                Size = new Size(310, 22),
                TextAlign = ContentAlignment.MiddleCenter
            };
            var progressBar = new ProgressBar
            {
                Location = new Point(20, 45),
                Size = new Size(310, 16),
                Style = ProgressBarStyle.Marquee
            };
            Controls.Add(_messageLabel);
            Controls.Add(progressBar);
        }

        /// <summary>
        /// 显示加载提示；已显示时只更新文字
        /// </summary>
        public static void Show(string message, Form owner)
        {
            if (_current == null || _current.IsDisposed)
            {
                _current = new LoadingForm();
                // CenterParent applies only with a live owner. Otherwise the window stays centred
                // on the screen.
                if (owner != null && !owner.IsDisposed)
                {
                    _current.StartPosition = FormStartPosition.CenterParent;
                    _current.Owner = owner;
                }
                _current.Show();
            }
            _current._messageLabel.Text = message;
            // Forces an immediate repaint, so the new text appears even if the UI thread stays
            // busy afterwards.
            _current.Refresh();
        }

        /// <summary>
        /// 关闭加载提示（未显示时什么也不做）
        /// </summary>
        public static void HideLoading()
        {
            if (_current != null && !_current.IsDisposed)
                _current.Close();
            // Cleared even when already disposed, so the next Show builds a fresh window.
            _current = null;
        }
    }
}
