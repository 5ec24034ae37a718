/*
 * A WinForms dialog takes a text prompt, one of three image sizes and a count of 1 to 4, and sends
 * them with the model config given to the constructor to AiService.GenerateImageAsync, then shows
 * each returned URL as a card holding the downloaded picture. GenerateButton_Click drives the
 * flow: it guards on _isProcessing, locks the inputs, awaits the service, and passes the URL list
 * to DisplayImagesAsync. DisplayImagesAsync replaces the old cards and builds new ones one by one
 * through CreateImagePanelAsync. Each card's buttons act on that card's URL: open it through the
 * shell, download it again to a file through SaveImageAsync, or copy the bitmap already shown to
 * the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// AI图片生成窗口
    /// </summary>
    public class AiImageGeneratorForm : Form
    {
        /// <summary>
        /// Set once in the constructor; read for the window title, the header text and each
        /// generate request.
        /// </summary>
        private readonly AiModelConfig _modelConfig;
        private Panel _headerPanel;
        private Label _titleLabel;
        private Panel _inputPanel;
        private Label _promptLabel;
        private TextBox _promptTextBox;
        private Label _sizeLabel;
        private ComboBox _sizeComboBox;
        private Label _numberLabel;
        private NumericUpDown _numberNumeric;
        private Button _generateButton;
        private Label _statusLabel;
        private Panel _resultPanel;
        private FlowLayoutPanel _imageFlowPanel;
        /// <summary>
        /// True only while one generate request is running; it is cleared in the click handler's
        /// finally, so a second click during the await cannot start an overlapping request.
        /// </summary>
        private bool _isProcessing = false;

        public AiImageGeneratorForm(AiModelConfig modelConfig)
        {
            // Must be assigned before InitializeComponent, which reads DisplayName for the title
            // and header.
            _modelConfig = modelConfig;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            // 窗体设置
            this.Text = $"{_modelConfig.DisplayName} - 图片生成";
            this.Size = new Size(1000, 800);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(800, 600);
            this.Font = new Font("微软雅黑", 9F);
            this.BackColor = Color.FromArgb(245, 247, 250);

            // 设置图标
            try
            {
                this.Icon = IconHelper.LoadAiAssistantIcon();
            }
            catch
            {
                this.Icon = SystemIcons.Application;
            }

            // 顶部标题栏
            _headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 60,
                BackColor = Color.White,
                Padding = new Padding(20, 0, 20, 0)
            };
            this.Controls.Add(_headerPanel);

            _titleLabel = new Label
            {
                Text = $"🎨 {_modelConfig.DisplayName}",
                Font = new Font("微软雅黑", 14F, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 30, 30),
                Location = new Point(20, 17),
                AutoSize = true
            };
            _headerPanel.Controls.Add(_titleLabel);

            // 输入面板
            _inputPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 200,
                BackColor = Color.White,
                Padding = new Padding(20)
            };
            this.Controls.Add(_inputPanel);

            _promptLabel = new Label
            {
                Text = "描述你想生成的图片：",
                Location = new Point(20, 20),
                Size = new Size(200, 25),
                Font = new Font("微软雅黑", 10F, FontStyle.Bold)
            };
            _inputPanel.Controls.Add(_promptLabel);

            _promptTextBox = new TextBox
            {
                Location = new Point(20, 50),
                Size = new Size(940, 60),
                Multiline = true,
                Font = new Font("微软雅黑", 10F),
                BorderStyle = BorderStyle.FixedSingle,
                ScrollBars = ScrollBars.Vertical,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            _inputPanel.Controls.Add(_promptTextBox);

            _sizeLabel = new Label
            {
                Text = "图片尺寸：",
                Location = new Point(20, 120),
                Size = new Size(100, 25),
                Font = new Font("微软雅黑", 9.5F)
            };
            _inputPanel.Controls.Add(_sizeLabel);

            _sizeComboBox = new ComboBox
            {
                Location = new Point(120, 120),
                Size = new Size(150, 25),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("微软雅黑", 9.5F)
            };
            _sizeComboBox.Items.AddRange(new object[] { "1024x1024", "1792x1024", "1024x1792" });
            _sizeComboBox.SelectedIndex = 0;
            _inputPanel.Controls.Add(_sizeComboBox);

            _numberLabel = new Label
            {
                Text = "生成数量：",
                Location = new Point(300, 120),
                Size = new Size(100, 25),
                Font = new Font("微软雅黑", 9.5F)
            };
            _inputPanel.Controls.Add(_numberLabel);

            _numberNumeric = new NumericUpDown
            {
                Location = new Point(400, 120),
                Size = new Size(80, 25),
                Minimum = 1,
                Maximum = 4,
                Value = 1,
                Font = new Font("微软雅黑", 9.5F)
            };
            _inputPanel.Controls.Add(_numberNumeric);

            _generateButton = new Button
            {
                Text = "生成图片",
                Location = new Point(520, 115),
                Size = new Size(120, 35),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(139, 92, 246),
                ForeColor = Color.White,
                Font = new Font("微软雅黑", 10F, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            _generateButton.FlatAppearance.BorderSize = 0;
            _generateButton.Click += GenerateButton_Click;
            _inputPanel.Controls.Add(_generateButton);

            _statusLabel = new Label
            {
                Text = "就绪",
                Location = new Point(20, 160),
                Size = new Size(940, 25),
                ForeColor = Color.Gray,
                Font = new Font("微软雅黑", 9F),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            _inputPanel.Controls.Add(_statusLabel);

            // 结果面板
            _resultPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(245, 247, 250),
                Padding = new Padding(20),
                AutoScroll = true
            };
            this.Controls.Add(_resultPanel);

            _imageFlowPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                WrapContents = true,
                Padding = new Padding(0)
            };
            _resultPanel.Controls.Add(_imageFlowPanel);

            this.ResumeLayout(false);
        }

        /// <summary>
        /// An async void event handler, so every exception is caught here; an exception escaping it
        /// would not reach any caller. The prompt is trimmed first, so input made only of spaces is
        /// rejected by the check below.
        /// </summary>
        private async void GenerateButton_Click(object sender, EventArgs e)
        {
            if (_isProcessing)
                return;

            string prompt = _promptTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(prompt))
            {
                MessageBox.Show(this, "请输入图片描述", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                _isProcessing = true;
                _generateButton.Enabled = false;
                _promptTextBox.Enabled = false;
                _sizeComboBox.Enabled = false;
                _numberNumeric.Enabled = false;
                _statusLabel.Text = "正在生成图片，请稍候...";
                _statusLabel.ForeColor = Color.FromArgb(139, 92, 246);

                // Number comes from the NumericUpDown, so it is 1 to 4. Because the combo box is a
                // DropDownList with index 0 preselected, SelectedItem is always one of the three
                // size strings.
                var request = new ImageGenerationRequest
                {
                    Prompt = prompt,
                    Number = (int)_numberNumeric.Value,
                    Size = _sizeComboBox.SelectedItem.ToString()
                };

                // The count shown below is whatever the service returns, which can differ from the
                // requested number. An empty list clears the old cards and shows none.
                var imageUrls = await AiService.GenerateImageAsync(_modelConfig, request);

                _statusLabel.Text = $"成功生成 {imageUrls.Count} 张图片";
                _statusLabel.ForeColor = Color.FromArgb(16, 185, 129);

                // 显示图片
                await DisplayImagesAsync(imageUrls);
            }
            catch (Exception ex)
            {
                _statusLabel.Text = $"生成失败";
                _statusLabel.ForeColor = Color.FromArgb(239, 68, 68);
                MessageBox.Show(this, $"生成图片失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on success and on failure, so the form never stays locked after a request.
                _isProcessing = false;
                _generateButton.Enabled = true;
                _promptTextBox.Enabled = true;
                _sizeComboBox.Enabled = true;
                _numberNumeric.Enabled = true;
            }
        }

        /// <summary>
        /// Cards are awaited one after another, so they appear in URL order. A card that fails to
        /// build is logged and skipped, and the rest still load.
        /// </summary>
        private async Task DisplayImagesAsync(List<string> imageUrls)
        {
            // Previous results are removed, and disposed with their images, before the new batch
            // is shown; each run replaces rather than appends.
            var oldPanels = new Control[_imageFlowPanel.Controls.Count];
            // The snapshot keeps references to the old cards after Clear empties the live
            // collection, so they can still be disposed.
            _imageFlowPanel.Controls.CopyTo(oldPanels, 0);
            _imageFlowPanel.Controls.Clear();
            foreach (var oldPanel in oldPanels)
            {
                // Only direct children are checked, which is enough because each card's PictureBox
                // sits directly in its panel.
                foreach (Control child in oldPanel.Controls)
                    (child as PictureBox)?.Image?.Dispose();
                oldPanel.Dispose();
            }

            foreach (var url in imageUrls)
            {
                try
                {
                    var imagePanel = await CreateImagePanelAsync(url);
                    _imageFlowPanel.Controls.Add(imagePanel);
                }
                catch (Exception ex)
                {
                    LogManager.LogError($"加载图片失败: {url}", ex);
                }
            }
        }

        /// <summary>
        /// A failed download does not throw out of here. The picture falls back to an error icon,
        /// so a card is still added for that URL.
        /// </summary>
        private async Task<Panel> CreateImagePanelAsync(string imageUrl)
        {
            var panel = new Panel
            {
                Size = new Size(310, 370),
                BackColor = Color.White,
                Margin = new Padding(0, 0, 15, 15),
                BorderStyle = BorderStyle.FixedSingle
            };

            // 图片
            var pictureBox = new PictureBox
            {
                Location = new Point(10, 10),
                Size = new Size(290, 290),
                SizeMode = PictureBoxSizeMode.Zoom,
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.FromArgb(245, 247, 250)
            };

            try
            {
                // A new HttpClient is created and disposed for each image.
                using (var client = new HttpClient())
                {
                    var imageBytes = await client.GetByteArrayAsync(imageUrl);
                    // Image.FromStream needs its stream to stay open for the life of the image, so
                    // the memory stream is left to the image.
                    pictureBox.Image = Image.FromStream(new MemoryStream(imageBytes));
                }
            }
            catch
            {
                // Because of this fallback, Copy on a failed card copies the error icon.
                pictureBox.Image = SystemIcons.Error.ToBitmap();
            }

            panel.Controls.Add(pictureBox);

            // 按钮面板
            var buttonPanel = new FlowLayoutPanel
            {
                Location = new Point(10, 310),
                Size = new Size(290, 50),
                FlowDirection = FlowDirection.LeftToRight,
                BackColor = Color.Transparent
            };

            // 打开按钮
            var openButton = new Button
            {
                Text = "打开",
                Size = new Size(90, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(59, 130, 246),
                ForeColor = Color.White,
                Font = new Font("微软雅黑", 9F),
                Cursor = Cursors.Hand
            };
            openButton.FlatAppearance.BorderSize = 0;
            // The lambda captures this card's imageUrl and passes it to Process.Start, which hands
            // it to whatever the system associates with it. Any failure is reported in a message
            // box.
            openButton.Click += (s, e) =>
            {
                try
                {
                    System.Diagnostics.Process.Start(imageUrl);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"打开图片失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            buttonPanel.Controls.Add(openButton);

            // 保存按钮
            var saveButton = new Button
            {
                Text = "保存",
                Size = new Size(90, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(16, 185, 129),
                ForeColor = Color.White,
                Font = new Font("微软雅黑", 9F),
                Cursor = Cursors.Hand,
                Margin = new Padding(5, 0, 0, 0)
            };
            saveButton.FlatAppearance.BorderSize = 0;
            // Saving fetches the URL again rather than writing the bitmap on screen.
            saveButton.Click += async (s, e) => await SaveImageAsync(imageUrl);
            buttonPanel.Controls.Add(saveButton);

            // 复制按钮
            var copyButton = new Button
            {
                Text = "复制",
                Size = new Size(90, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(139, 92, 246),
                ForeColor = Color.White,
                Font = new Font("微软雅黑", 9F),
                Cursor = Cursors.Hand,
                Margin = new Padding(5, 0, 0, 0)
            };
            copyButton.FlatAppearance.BorderSize = 0;
            copyButton.Click += (s, e) =>
            {
                // Copies the in-memory bitmap, so no network access is needed.
                if (pictureBox.Image != null)
                {
                    Clipboard.SetImage(pictureBox.Image);
                    MessageBox.Show(this, "图片已复制到剪贴板", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            };
            buttonPanel.Controls.Add(copyButton);

            panel.Controls.Add(buttonPanel);

            return panel;
        }

        /// <summary>
        /// The download happens only after the user confirms the dialog, and any error from the
        /// dialog, network or disk is shown as a message. The default name follows the pattern
        /// AI_Image_yyyyMMdd_HHmmss.png.
        /// </summary>
        private async Task SaveImageAsync(string imageUrl)
        {
            try
            {
                using (var saveDialog = new SaveFileDialog
                {
                    Filter = "PNG图片|*.png|JPEG图片|*.jpg|所有文件|*.*",
                    DefaultExt = "png",
                    FileName = $"AI_Image_{DateTime.Now:yyyyMMdd_HHmmss}.png"
                })
                if (saveDialog.ShowDialog(this) == DialogResult.OK)
                {
                    using (var client = new HttpClient())
                    {
                        var imageBytes = await client.GetByteArrayAsync(imageUrl);
                        // The downloaded bytes are written unchanged, so picking the JPEG filter
                        // only changes the extension and does not re-encode the image.
                        File.WriteAllBytes(saveDialog.FileName, imageBytes);
                    }

                    MessageBox.Show(this, "图片已保存", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"保存图片失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
