using System;
using System.Drawing;
using System.Windows.Forms;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// AI对话窗体：每次提问都把整段对话发送给模型
    /// </summary>
    public class AiChatForm : Form
    {
        private readonly AiModelConfig _model;
        private readonly ChatSession _session;
        private RichTextBox _conversationTextBox;
        private TextBox _inputTextBox;
        private Button _sendButton;
        private Button _clearButton;
        private Label _statusLabel;

        public AiChatForm(AiModelConfig model)
        {
            _model = model;
            _session = new ChatSession { ModelId = model.ModelId, Title = model.DisplayName };
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Text = $"AI对话 - {_model.DisplayName}";
            Size = new Size(720, 600);
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font("微软雅黑", 9F);
            Icon = IconHelper.LoadAiAssistantIcon();

            _conversationTextBox = new RichTextBox
            {
                Location = new Point(12, 12),
                Size = new Size(680, 420),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                ReadOnly = true,
                BackColor = Color.White
            };

            _inputTextBox = new TextBox
            {
                Location = new Point(12, 442),
                Size = new Size(580, 70),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Multiline = true,
                ScrollBars = ScrollBars.Vertical
            };

            _sendButton = new Button
            {
                Location = new Point(602, 442),
                Size = new Size(90, 32),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Text = "发送"
            };
            _sendButton.Click += SendButton_Click;

            _clearButton = new Button
            {
                Location = new Point(602, 480),
                Size = new Size(90, 32),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Text = "新对话"
            };
            _clearButton.Click += (s, e) =>
            {
                _session.Messages.Clear();
                _conversationTextBox.Clear();
                _statusLabel.Text = "已开始新对话";
            };

            _statusLabel = new Label
            {
                Location = new Point(12, 520),
                Size = new Size(680, 22),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "输入问题后点击发送",
                ForeColor = Color.Gray
            };

            Controls.Add(_conversationTextBox);
            Controls.Add(_inputTextBox);
            Controls.Add(_sendButton);
            Controls.Add(_clearButton);
            Controls.Add(_statusLabel);
            ResumeLayout(false);
        }

        private async void SendButton_Click(object sender, EventArgs e)
        {
            string question = _inputTextBox.Text.Trim();
            if (question.Length == 0)
                return;

            // Added before the request because ChatAsync is given the whole Messages list, and the
            // new question must be its last entry.
            _session.Messages.Add(new ChatMessage("user", question));
            AppendMessage("我", question, Color.FromArgb(59, 130, 246));
            _inputTextBox.Clear();
            // Disabled until the reply or error arrives, so a second question cannot be sent while
            // this one is pending. The finally block re-enables it on both paths.
            _sendButton.Enabled = false;
            _statusLabel.Text = "正在等待回复...";

            try
            {
                string answer = await AiService.ChatAsync(_model, _session.Messages);
                _session.Messages.Add(new ChatMessage("assistant", answer));
                _session.UpdatedAt = DateTime.Now;
                AppendMessage(_model.DisplayName, answer, Color.FromArgb(16, 185, 129));
                _statusLabel.Text = "就绪";
            }
            catch (Exception ex)
            {
                // 没有得到回复的问题不留在对话中
                _session.Messages.RemoveAt(_session.Messages.Count - 1);
                LogManager.LogError("AI对话请求失败", ex);
                AppendMessage("错误", ex.Message, Color.FromArgb(239, 68, 68));
                _statusLabel.Text = "请求失败";
            }
            finally
            {
                _sendButton.Enabled = true;
            }
        }

        private void AppendMessage(string speaker, string text, Color color)
        {
            // Moving the caret to the end first makes SelectionColor apply to the text appended
            // next, not to an earlier selection.
            _conversationTextBox.SelectionStart = _conversationTextBox.TextLength;
            _conversationTextBox.SelectionColor = color;
            _conversationTextBox.AppendText($"{speaker}（{DateTime.Now:HH:mm:ss}）：{Environment.NewLine}");
            // Reset so the message body is black and only the speaker line carries the colour.
            _conversationTextBox.SelectionColor = Color.Black;
            _conversationTextBox.AppendText(text + Environment.NewLine + Environment.NewLine);
            _conversationTextBox.ScrollToCaret();
        }
    }
}
