/*
 * Builds a launcher window that lists each enabled chat model and each enabled image model from
 * AiAssistantManager.GetConfig() as a clickable card, followed by a final card that opens a web
 * page in the default browser. The constructor first builds the fixed header and scrolling card
 * area, then fills that area from the configuration. Each card routes clicks from itself and from
 * its child controls to one callback. For a model card, the callback checks that ApiKey and
 * ModelName are present and then shows the matching chat or image form as a modal dialog.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Models;
using _ixlato.Core.Managers;
using _ixlato.UI.Controls;

namespace _ixlato.UI.Forms
{
    public class AiAssistantForm : Form
    {
        private Panel _headerPanel;
        private Label _titleLabel;
        /// <summary>
        /// Outer scrolling container with padding; it holds only the flow panel that lays out the
        /// cards.
        /// </summary>
        private Panel _categoryPanel;
        /// <summary>
        /// Card container; LoadCategories clears and refills it, so every card lives here.
        /// </summary>
        private FlowLayoutPanel _categoryFlowPanel;

        public AiAssistantForm()
        {
            // Must run before LoadCategories, which reads _categoryFlowPanel and would hit a null
            // field otherwise.
            InitializeComponent();
            LoadCategories();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            // 窗体设置
            this.Text = "AI助手";
            this.Size = new Size(1000, 700);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(800, 600);
            this.Font = new Font("微软雅黑", 9F, FontStyle.Regular);
            this.BackColor = Color.FromArgb(245, 247, 250);
            
            // 设置窗口图标
            try
            {
                this.Icon = Utils.IconHelper.LoadAiAssistantIcon();
            }
            catch
            {
                this.Icon = SystemIcons.Application;
            }

            // 标题栏
            _headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 90,
                BackColor = Color.White,
                Padding = new Padding(30, 20, 30, 20)
            };

            var titleIcon = new Label
            {
                Text = "🤖",
                Font = new Font("Segoe UI Emoji", 24F),
                Size = new Size(45, 45),
                Location = new Point(25, 18),
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = Color.Transparent
            };
            _headerPanel.Controls.Add(titleIcon);

            _titleLabel = new Label
            {
                Text = "AI 智能助手",
                Font = new Font("微软雅黑", 18F, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 30, 30),
                AutoSize = true,
                Location = new Point(75, 20)
            };
            _headerPanel.Controls.Add(_titleLabel);

            var subtitleLabel = new Label
            {
                Text = "选择下方功能开始使用",
                Font = new Font("微软雅黑", 9F),
                ForeColor = Color.FromArgb(120, 120, 120),
                AutoSize = true,
                Location = new Point(77, 52)
            };
            _headerPanel.Controls.Add(subtitleLabel);

            // 分类区域
            _categoryPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(245, 247, 250),
                Padding = new Padding(30, 20, 30, 30),
                AutoScroll = true
            };

            _categoryFlowPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                WrapContents = true,
                Padding = new Padding(0),
                BackColor = Color.Transparent
            };
            _categoryPanel.Controls.Add(_categoryFlowPanel);

            // 添加到窗体（按Dock顺序）
            this.Controls.Add(_categoryPanel);
            this.Controls.Add(_headerPanel);

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Clearing first keeps repeated calls from stacking duplicate cards. Card order is fixed:
        /// chat models, then image models, then the empty hint if needed, then the "more" card. For
        /// example, two enabled chat models, one disabled chat model and one enabled image model
        /// give three model cards plus the "more" card.
        /// </summary>
        private void LoadCategories()
        {
            _categoryFlowPanel.Controls.Clear();

            var config = AiAssistantManager.GetConfig();
            // Only models with IsEnabled set appear; a disabled model gets no card at all rather
            // than a greyed-out one.
            var chatModels = config.ModelConfigs.Where(m => m.ModelType == AiModelType.Chat && m.IsEnabled).ToList();
            var imageModels = config.ModelConfigs.Where(m => m.ModelType == AiModelType.Image && m.IsEnabled).ToList();

            // 为每个模型创建聊天入口
            foreach (var model in chatModels)
            {
                // Each lambda captures that iteration's model, because a C# foreach variable is
                // fresh per iteration, so every card opens its own model.
                var card = CreateCategoryCard(model.DisplayName, "💬", "智能对话助手，支持上下文理解", Color.FromArgb(59, 130, 246), 
                    () => OpenChatInterface(model));
                _categoryFlowPanel.Controls.Add(card);
            }

            // 为每个模型创建图片生成入口
            foreach (var model in imageModels)
            {
                var card = CreateCategoryCard(model.DisplayName, "🎨", "AI图片生成，将想法变为现实", Color.FromArgb(139, 92, 246), 
                    () => OpenImageInterface(model));
                _categoryFlowPanel.Controls.Add(card);
            }

            // 如果没有模型，显示提示
            if (chatModels.Count == 0 && imageModels.Count == 0)
            {
                // Shown only when both lists are empty; the "more" card below is still added after
                // it.
                var hintLabel = new Label
                {
                    Text = "暂无可用的AI模型\n\n请在源代码中配置API信息：\nCore/Managers/AiAssistantManager.cs",
                    Font = new Font("微软雅黑", 10F),
                    ForeColor = Color.Gray,
                    AutoSize = true,
                    Padding = new Padding(10),
                    TextAlign = ContentAlignment.TopLeft
                };
                _categoryFlowPanel.Controls.Add(hintLabel);
            }

            // 添加"更多"入口（最后）
            var moreCard = CreateCategoryCard("更多", "🌐", "访问在线AI助手，体验更多功能", Color.FromArgb(34, 197, 94), 
                () => OpenMoreAiWebsite());
            _categoryFlowPanel.Controls.Add(moreCard);
        }

        /// <summary>
        /// Returns a 450x100 card whose title and description take accentColor and the text passed
        /// in. WinForms does not pass a click on a child control up to its parent, so the card and
        /// each child are wired to onClick separately, and a click anywhere on the card runs it
        /// once.
        /// </summary>
        private Panel CreateCategoryCard(string title, string icon, string description, Color accentColor, Action onClick)
        {
            // 创建卡片主面板
            var card = new Panel
            {
                Size = new Size(450, 100),
                BackColor = Color.White,
                Margin = new Padding(0, 0, 20, 20),
                Cursor = Cursors.Hand,
                BorderStyle = BorderStyle.FixedSingle
            };

            // 悬停效果
            card.MouseEnter += (s, e) => card.BackColor = Color.FromArgb(249, 250, 251);
            // MouseLeave on the card also fires when the pointer moves onto one of its children,
            // so each child re-applies the hover colour in its own MouseEnter to keep the card
            // highlighted.
            card.MouseLeave += (s, e) => card.BackColor = Color.White;
            card.Click += (s, e) => onClick();

            // 左侧图标容器面板（独立可点击）
            var iconPanel = new Panel
            {
                Location = new Point(15, 15),
                Size = new Size(70, 70),
                BackColor = Color.FromArgb(240, 245, 255),
                Cursor = Cursors.Hand
            };
            // The icon panel keeps its own light blue background while hovered; only the card
            // behind it changes colour.
            iconPanel.Click += (s, e) => onClick();
            iconPanel.MouseEnter += (s, e) => card.BackColor = Color.FromArgb(249, 250, 251);
            iconPanel.MouseLeave += (s, e) => card.BackColor = Color.White;

            // 图标Label（放在iconPanel中，设置Dock填充整个面板）
            var iconLabel = new Label
            {
                Text = icon,
                Font = new Font("Segoe UI Emoji", 28F),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = Color.Transparent,
                Cursor = Cursors.Hand
            };
            // The label fills the icon panel, so without this handler the icon area would swallow
            // clicks.
            iconLabel.Click += (s, e) => onClick();
            iconPanel.Controls.Add(iconLabel);

            // 标题Label
            var titleLabel = new Label
            {
                Text = title,
                Font = new Font("微软雅黑", 14F, FontStyle.Bold),
                ForeColor = accentColor,
                Location = new Point(100, 20),
                Size = new Size(330, 28),
                BackColor = Color.White,
                Cursor = Cursors.Hand,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft
            };
            titleLabel.Click += (s, e) => onClick();
            // The title has an opaque white background, so it changes its own colour along with
            // the card's to avoid a white strip while hovered.
            titleLabel.MouseEnter += (s, e) => { card.BackColor = Color.FromArgb(249, 250, 251); titleLabel.BackColor = Color.FromArgb(249, 250, 251); };
            titleLabel.MouseLeave += (s, e) => { card.BackColor = Color.White; titleLabel.BackColor = Color.White; };

            // 描述Label
            var descLabel = new Label
            {
                Text = description,
                Font = new Font("微软雅黑", 10F),
                ForeColor = Color.FromArgb(100, 100, 100),
                Location = new Point(100, 52),
                Size = new Size(330, 28),
                BackColor = Color.White,
                Cursor = Cursors.Hand,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft
            };
            descLabel.Click += (s, e) => onClick();
            // Mirrors the title's hover handling for the description line.
            descLabel.MouseEnter += (s, e) => { card.BackColor = Color.FromArgb(249, 250, 251); descLabel.BackColor = Color.FromArgb(249, 250, 251); };
            descLabel.MouseLeave += (s, e) => { card.BackColor = Color.White; descLabel.BackColor = Color.White; };

            // 添加控件到卡片
            card.Controls.Add(iconPanel);
            card.Controls.Add(titleLabel);
            card.Controls.Add(descLabel);
            
            // 确保文本标签在前面
            titleLabel.BringToFront();
            descLabel.BringToFront();

            return card;
        }

        /// <summary>
        /// Validates the configuration before building any form. Exceptions from the form's
        /// constructor or from ShowDialog are caught here and shown as a message box, so they do
        /// not escape the card's click handler.
        /// </summary>
        private void OpenChatInterface(AiModelConfig model)
        {
            try
            {
                // 检查API配置
                if (string.IsNullOrWhiteSpace(model.ApiKey) || string.IsNullOrWhiteSpace(model.ModelName))
                {
                    MessageBox.Show(
                        this,
                        $"模型 '{model.DisplayName}' 的API配置不完整\n\n请在源代码中配置API信息：\nCore/Managers/AiAssistantManager.cs",
                        "配置提示",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );
                    return;
                }

                // ShowDialog blocks until the chat form closes. A form shown modally is hidden
                // rather than disposed when it closes, so the using block releases it.
                using (var chatForm = new AiChatForm(model))
                {
                    chatForm.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    $"打开聊天界面失败：{ex.Message}",
                    "错误",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Same flow as OpenChatInterface, but it opens the image generation form and uses its own
        /// error text.
        /// </summary>
        private void OpenImageInterface(AiModelConfig model)
        {
            try
            {
                // 检查API配置
                if (string.IsNullOrWhiteSpace(model.ApiKey) || string.IsNullOrWhiteSpace(model.ModelName))
                {
                    MessageBox.Show(
                        this,
                        $"模型 '{model.DisplayName}' 的API配置不完整\n\n请在源代码中配置API信息：\nCore/Managers/AiAssistantManager.cs",
                        "配置提示",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );
                    return;
                }

                // Disposed after the modal dialog closes, as with the chat form.
                using (var imageForm = new AiImageGeneratorForm(model))
                {
                    imageForm.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    $"打开图片生成界面失败：{ex.Message}",
                    "错误",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Opens the page in the user's default browser and shows a message box if that fails, for
        /// example when no handler is registered for web links.
        /// </summary>
        private void OpenMoreAiWebsite()
        {
            try
            {
                // UseShellExecute must be true for a URL to be handed to the shell. With it false,
                // which is the default on .NET Core, Process.Start treats the string as an
                // executable path and fails.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://assistant.example/chat.html",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    this,
                    $"打开浏览器失败：{ex.Message}",
                    "错误",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }
    }
}
