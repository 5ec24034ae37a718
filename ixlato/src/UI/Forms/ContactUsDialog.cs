/*
 * Shows a fixed-size modal dialog with two read-only contact IDs, each beside a copy button, plus
 * a close button. Clicking a copy button puts its ID on the clipboard and shows a green
 * confirmation on that button for two seconds. Each button has its own restore timer, kept in its
 * own field. A second click during that window only restarts the timer. Dispose stops and releases
 * any timer still pending.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace _ixlato.UI.Forms
{
    public class ContactUsDialog : Form
    {
        private Label _titleLabel;
        private Label _contentLabel;
        private Label _qqLabel;
        private TextBox _qqTextBox;
        private Button _qqCopyButton;
        private Label _wechatLabel;
        private TextBox _wechatTextBox;
        private Button _wechatCopyButton;
        private Button _closeButton;
        /// <summary>
        /// Null when no confirmation is pending. It is set and cleared only through the callbacks
        /// passed to CopyToClipboard.
        /// </summary>
        private Timer _qqCopyTimer;
        private Timer _wechatCopyTimer;

        private const string QQ_NUMBER = "123456789";
        private const string WECHAT_ID = "sample_wechat";

        public ContactUsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Places every control at fixed pixel positions. The close button is both accept and
        /// cancel button, so Enter and Esc both close the dialog with DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            // 设置窗体属性
            Text = "联系我们";
            Size = new Size(400, 300);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Font = new Font("微软雅黑", 9F);

            // 标题标签
            _titleLabel = new Label
            {
                Location = new Point(20, 20),
                Size = new Size(360, 30),
                Text = "联系我们",
                Font = new Font("微软雅黑", 14F, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter
            };
            Controls.Add(_titleLabel);

            // 内容标签
            _contentLabel = new Label
            {
                Location = new Point(20, 60),
                Size = new Size(360, 50),
                Text = "软件投稿/投诉与建议",
                Font = new Font("微软雅黑", 10F),
                TextAlign = ContentAlignment.MiddleCenter
            };
            Controls.Add(_contentLabel);

            // QQ标签
            _qqLabel = new Label
            {
                Location = new Point(20, 120),
                Size = new Size(80, 25),
                Text = "联系QQ：",
                Font = new Font("微软雅黑", 9F),
                TextAlign = ContentAlignment.MiddleLeft
            };
            Controls.Add(_qqLabel);

            // QQ文本框
            _qqTextBox = new TextBox
            {
                Location = new Point(100, 120),
                Size = new Size(150, 25),
                Text = QQ_NUMBER,
                ReadOnly = true,
                Font = new Font("微软雅黑", 9F),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White
            };
            Controls.Add(_qqTextBox);

            // QQ复制按钮
            _qqCopyButton = new Button
            {
                Location = new Point(260, 120),
                Size = new Size(80, 25),
                Text = "复制",
                Font = new Font("微软雅黑", 9F),
                UseVisualStyleBackColor = true
            };
            _qqCopyButton.Click += QqCopyButton_Click;
            Controls.Add(_qqCopyButton);

            // 微信标签
            _wechatLabel = new Label
            {
                Location = new Point(20, 155),
                Size = new Size(80, 25),
                Text = "联系微信：",
                Font = new Font("微软雅黑", 9F),
                TextAlign = ContentAlignment.MiddleLeft
            };
            Controls.Add(_wechatLabel);

            // 微信文本框
            _wechatTextBox = new TextBox
            {
                Location = new Point(100, 155),
                Size = new Size(150, 25),
                Text = WECHAT_ID,
                ReadOnly = true,
                Font = new Font("微软雅黑", 9F),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White
            };
            Controls.Add(_wechatTextBox);

            // 微信复制按钮
            _wechatCopyButton = new Button
            {
                Location = new Point(260, 155),
                Size = new Size(80, 25),
                Text = "复制",
                Font = new Font("微软雅黑", 9F),
                UseVisualStyleBackColor = true
            };
            _wechatCopyButton.Click += WechatCopyButton_Click;
            Controls.Add(_wechatCopyButton);

            // 关闭按钮
            _closeButton = new Button
            {
                Location = new Point(160, 210),
                Size = new Size(80, 30),
                Text = "关闭",
                Font = new Font("微软雅黑", 9F),
                UseVisualStyleBackColor = true,
                DialogResult = DialogResult.OK
            };
            _closeButton.Click += (s, e) => Close();
            Controls.Add(_closeButton);

            AcceptButton = _closeButton;
            CancelButton = _closeButton;

            ResumeLayout(false);
        }

        /// <summary>
        /// The getter and setter pair lets each button keep its own timer field, so the two
        /// confirmations run independently.
        /// </summary>
        private void CopyToClipboard(string text, Button button, Action<Timer> setTimer, Func<Timer> getTimer)
        {
            try
            {
                Clipboard.SetText(text);
                
                // 保存原始文本和颜色
                string originalText = button.Text;
                // On a repeat click these would hold the confirmation look, so that path returns
                // before the tick could capture them.
                Color originalColor = button.BackColor;
                
                // 之前的计时器还没恢复按钮：按钮仍显示"已复制"，只重新计时，由它恢复原始文本和颜色
                var currentTimer = getTimer();
                // For example, clicks at 0 ms and 1500 ms restore the button at 3500 ms instead of
                // 2000 ms.
                if (currentTimer != null)
                {
                    currentTimer.Stop();
                    currentTimer.Start();
                    return;
                }
                
                // 更改按钮文本和颜色
                button.Text = "已复制";
                button.BackColor = Color.LightGreen;
                
                // 创建新的计时器恢复状态
                Timer timer = new Timer();
                timer.Interval = 2000;
                // The tick fires once: it restores the button, then stops and disposes itself and
                // clears the field so Dispose skips it.
                timer.Tick += (s, args) =>
                {
                    button.Text = originalText;
                    button.BackColor = originalColor;
                    timer.Stop();
                    timer.Dispose();
                    setTimer(null);
                };
                // Stored before Start so that a click arriving before the first tick finds this
                // timer and reuses it.
                setTimer(timer);
                timer.Start();
            }
            catch (Exception ex)
            {
                // SetText throws before the button is changed, so a failure leaves the button as
                // it was.
                MessageBox.Show(this, "复制失败：" + ex.Message, "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void QqCopyButton_Click(object sender, EventArgs e)
        {
            CopyToClipboard(QQ_NUMBER, _qqCopyButton, timer => _qqCopyTimer = timer, () => _qqCopyTimer);
        }

        private void WechatCopyButton_Click(object sender, EventArgs e)
        {
            CopyToClipboard(WECHAT_ID, _wechatCopyButton, timer => _wechatCopyTimer = timer, () => _wechatCopyTimer);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops any pending restore timer so it cannot tick against the disposed button.
                try
                {
                    _qqCopyTimer?.Stop();
                    _qqCopyTimer?.Dispose();
                    _wechatCopyTimer?.Stop();
                    _wechatCopyTimer?.Dispose();
                }
                catch { }
            }
            base.Dispose(disposing);
        }
    }
}
