using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using QRCoder;
using ZXing;
using _ixlato.Core.Managers;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 二维码工具：生成（文本、URL、WiFi、联系人，可设置大小和颜色）、从图片解析、扫描屏幕
    /// </summary>
    public class QRCodeToolForm : Form
    {
        private ComboBox _typeComboBox;
        private TextBox _contentTextBox;
        private TextBox _ssidTextBox;
        private TextBox _wifiPasswordTextBox;
        private ComboBox _wifiAuthComboBox;
        private TextBox _contactNameTextBox;
        private TextBox _contactPhoneTextBox;
        private TextBox _contactEmailTextBox;
        /// <summary>
        /// The three input panels share one location. UpdateInputPanels keeps exactly one of them
        /// visible per type.
        /// </summary>
        private Panel _textPanel;
        private Panel _wifiPanel;
        private Panel _contactPanel;
        private NumericUpDown _sizeNumericUpDown;
        private Button _foregroundButton;
        private Button _backgroundButton;
        private PictureBox _qrPictureBox;
        private PictureBox _decodePictureBox;
        private TextBox _decodeResultTextBox;
        private Label _statusLabel;

        public QRCodeToolForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Text = "二维码工具";
            Size = new Size(720, 560);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Font = new Font("微软雅黑", 9F);

            var tabControl = new TabControl { Location = new Point(10, 10), Size = new Size(685, 470) };
            tabControl.TabPages.Add(CreateGenerateTab());
            tabControl.TabPages.Add(CreateDecodeTab());
            _statusLabel = new Label { Location = new Point(12, 490), Size = new Size(680, 22), Text = "就绪" };

            Controls.Add(tabControl);
            Controls.Add(_statusLabel);
            ResumeLayout(false);
        }

        private TabPage CreateGenerateTab()
        {
            var page = new TabPage("生成二维码");

            page.Controls.Add(new Label { Text = "类型：", Location = new Point(10, 15), Size = new Size(60, 23) });
            _typeComboBox = new ComboBox { Location = new Point(75, 12), Size = new Size(120, 25), DropDownStyle = ComboBoxStyle.DropDownList };
            _typeComboBox.Items.AddRange(new object[] { "文本", "URL", "WiFi", "联系人" });
            _typeComboBox.SelectedIndexChanged += (s, e) => UpdateInputPanels();
            page.Controls.Add(_typeComboBox);

            // 文本和URL
            _textPanel = new Panel { Location = new Point(10, 45), Size = new Size(300, 220) };
            _contentTextBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
            _textPanel.Controls.Add(_contentTextBox);

            // WiFi
            _wifiPanel = new Panel { Location = new Point(10, 45), Size = new Size(300, 220) };
            // Rows are 35 pixels apart, so the encryption combo at y=70 lines up as a third row.
            _ssidTextBox = AddField(_wifiPanel, "网络名称：", 0);
            _wifiPasswordTextBox = AddField(_wifiPanel, "密码：", 1);
            _wifiPanel.Controls.Add(new Label { Text = "加密方式：", Location = new Point(0, 73), Size = new Size(80, 23) });
            _wifiAuthComboBox = new ComboBox { Location = new Point(85, 70), Size = new Size(210, 25), DropDownStyle = ComboBoxStyle.DropDownList };
            _wifiAuthComboBox.Items.AddRange(new object[] { "WPA/WPA2", "WEP", "无密码" });
            _wifiAuthComboBox.SelectedIndex = 0;
            _wifiPanel.Controls.Add(_wifiAuthComboBox);

            // 联系人
            _contactPanel = new Panel { Location = new Point(10, 45), Size = new Size(300, 220) };
            _contactNameTextBox = AddField(_contactPanel, "姓名：", 0);
            _contactPhoneTextBox = AddField(_contactPanel, "电话：", 1);
            _contactEmailTextBox = AddField(_contactPanel, "邮箱：", 2);

            page.Controls.Add(_textPanel);
            page.Controls.Add(_wifiPanel);
            page.Controls.Add(_contactPanel);

            page.Controls.Add(new Label { Text = "模块像素：", Location = new Point(10, 283), Size = new Size(75, 23) });
            // Pixels per QR module. For example, a 25-module code with its 4-module quiet zone on
            // each side comes out 33 × 8 = 264 pixels wide.
            _sizeNumericUpDown = new NumericUpDown { Location = new Point(90, 280), Size = new Size(60, 25), Minimum = 1, Maximum = 40, Value = 8 };
            page.Controls.Add(_sizeNumericUpDown);

            // The buttons' BackColor holds the chosen colour and is read directly when generating.
            _foregroundButton = new Button { Text = "前景色", Location = new Point(10, 315), Size = new Size(90, 28), BackColor = Color.Black, ForeColor = Color.White };
            _backgroundButton = new Button { Text = "背景色", Location = new Point(110, 315), Size = new Size(90, 28), BackColor = Color.White };
            _foregroundButton.Click += (s, e) => PickColor(_foregroundButton);
            _backgroundButton.Click += (s, e) => PickColor(_backgroundButton);
            page.Controls.Add(_foregroundButton);
            page.Controls.Add(_backgroundButton);

            var generateButton = new Button { Text = "生成", Location = new Point(10, 360), Size = new Size(90, 30) };
            var saveButton = new Button { Text = "保存图片", Location = new Point(110, 360), Size = new Size(90, 30) };
            var copyButton = new Button { Text = "复制图片", Location = new Point(210, 360), Size = new Size(90, 30) };
            generateButton.Click += (s, e) => GenerateButton_Click();
            saveButton.Click += (s, e) => SaveButton_Click();
            copyButton.Click += (s, e) => CopyButton_Click();
            page.Controls.Add(generateButton);
            page.Controls.Add(saveButton);
            page.Controls.Add(copyButton);

            _qrPictureBox = new PictureBox { Location = new Point(325, 12), Size = new Size(340, 420), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
            page.Controls.Add(_qrPictureBox);

            // Set last, after all panels exist, because the SelectedIndexChanged handler toggles
            // their visibility.
            _typeComboBox.SelectedIndex = 0;
            return page;
        }

        private TabPage CreateDecodeTab()
        {
            var page = new TabPage("解析和扫描");
            var openButton = new Button { Text = "从图片解析", Location = new Point(10, 12), Size = new Size(110, 30) };
            var scanButton = new Button { Text = "扫描屏幕", Location = new Point(130, 12), Size = new Size(110, 30) };
            openButton.Click += (s, e) => OpenImageButton_Click();
            scanButton.Click += (s, e) => ScanScreenButton_Click();
            page.Controls.Add(openButton);
            page.Controls.Add(scanButton);

            page.Controls.Add(new Label { Text = "解析结果：", Location = new Point(10, 55), Size = new Size(100, 23) });
            _decodeResultTextBox = new TextBox { Location = new Point(10, 80), Size = new Size(300, 340), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            _decodePictureBox = new PictureBox { Location = new Point(325, 12), Size = new Size(340, 420), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
            page.Controls.Add(_decodeResultTextBox);
            page.Controls.Add(_decodePictureBox);
            return page;
        }

        private static TextBox AddField(Panel panel, string label, int row)
        {
            panel.Controls.Add(new Label { Text = label, Location = new Point(0, 3 + row * 35), Size = new Size(80, 23) });
            var textBox = new TextBox { Location = new Point(85, row * 35), Size = new Size(210, 25) };
            panel.Controls.Add(textBox);
            return textBox;
        }

        private void UpdateInputPanels()
        {
            // Indexes follow the type items: 0 text and 1 URL share the text panel, 2 is WiFi and
            // 3 is contact.
            _textPanel.Visible = _typeComboBox.SelectedIndex <= 1;
            _wifiPanel.Visible = _typeComboBox.SelectedIndex == 2;
            _contactPanel.Visible = _typeComboBox.SelectedIndex == 3;
        }

        private void PickColor(Button button)
        {
            using (var dialog = new ColorDialog { Color = button.BackColor })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    button.BackColor = dialog.Color;
                    // Button text switches between white and black with the colour's brightness so
                    // the label stays readable.
                    button.ForeColor = dialog.Color.GetBrightness() < 0.5f ? Color.White : Color.Black;
                }
            }
        }

        /// <summary>
        /// 按类型生成二维码内容
        /// </summary>
        private string BuildPayload()
        {
            switch (_typeComboBox.SelectedIndex)
            {
                case 1:
                    return new PayloadGenerator.Url(_contentTextBox.Text.Trim()).ToString();
                case 2:
                    var auth = _wifiAuthComboBox.SelectedIndex == 1 ? PayloadGenerator.WiFi.Authentication.WEP
                        : _wifiAuthComboBox.SelectedIndex == 2 ? PayloadGenerator.WiFi.Authentication.nopass
                        : PayloadGenerator.WiFi.Authentication.WPA;
                    // The password is passed untrimmed, so leading or trailing spaces remain part
                    // of it.
                    return new PayloadGenerator.WiFi(_ssidTextBox.Text.Trim(), _wifiPasswordTextBox.Text, auth).ToString();
                case 3:
                    return new PayloadGenerator.ContactData(PayloadGenerator.ContactData.ContactOutputType.VCard3,
                        _contactNameTextBox.Text.Trim(), "", phone: _contactPhoneTextBox.Text.Trim(), email: _contactEmailTextBox.Text.Trim()).ToString();
                default:
                    // Plain text is also kept untrimmed, unlike the URL.
                    return _contentTextBox.Text;
            }
        }

        /// <summary>
        /// 生成二维码图片
        /// </summary>
        private static Bitmap CreateQrCode(string payload, int pixelsPerModule, Color foreground, Color background)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(payload, QRCodeGenerator.ECCLevel.Q, true))
            using (var code = new QRCode(data))
            {
                // The final true draws the quiet zone, the blank border scanners need. The
                // returned bitmap outlives the disposed generator objects and belongs to the
                // caller.
                return code.GetGraphic(pixelsPerModule, foreground, background, true);
            }
        }

        /// <summary>
        /// 解析图片中的二维码，找不到时返回null
        /// </summary>
        private static string DecodeQrCode(Bitmap image)
        {
            // AutoRotate and TryHarder trade speed for finding rotated or small codes, such as a
            // code that is one small part of a full-screen capture.
            var reader = new BarcodeReader { AutoRotate = true };
            reader.Options.TryHarder = true;
            return reader.Decode(image)?.Text;
        }

        private void GenerateButton_Click()
        {
            // Only the first field of each type is required. The index mapping matches
            // UpdateInputPanels.
            bool empty = _typeComboBox.SelectedIndex <= 1 ? string.IsNullOrWhiteSpace(_contentTextBox.Text)
                : _typeComboBox.SelectedIndex == 2 ? string.IsNullOrWhiteSpace(_ssidTextBox.Text)
                : string.IsNullOrWhiteSpace(_contactNameTextBox.Text);
            if (empty)
            {
                MessageBox.Show(this, "请输入二维码内容！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                // The old image is disposed only after the new one is assigned, and only on
                // success, so the box never shows a disposed bitmap.
                var old = _qrPictureBox.Image;
                _qrPictureBox.Image = CreateQrCode(BuildPayload(), (int)_sizeNumericUpDown.Value, _foregroundButton.BackColor, _backgroundButton.BackColor);
                old?.Dispose();
                _statusLabel.Text = $"已生成二维码（{_qrPictureBox.Image.Width}×{_qrPictureBox.Image.Height}）";
            }
            catch (Exception ex)
            {
                LogManager.LogError("生成二维码失败", ex);
                MessageBox.Show(this, $"生成二维码失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void SaveButton_Click()
        {
            if (_qrPictureBox.Image == null)
            {
                _statusLabel.Text = "请先生成二维码";
                return;
            }
            using (var dialog = new SaveFileDialog { Filter = "PNG图片|*.png|JPEG图片|*.jpg|BMP图片|*.bmp", FileName = $"二维码_{DateTime.Now:yyyyMMdd_HHmmss}.png" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // FilterIndex is 1-based: 2 is JPEG, 3 is BMP, and anything else is PNG.
                var format = dialog.FilterIndex == 2 ? ImageFormat.Jpeg : dialog.FilterIndex == 3 ? ImageFormat.Bmp : ImageFormat.Png;
                _qrPictureBox.Image.Save(dialog.FileName, format);
                _statusLabel.Text = "已保存：" + dialog.FileName;
            }
        }

        private void CopyButton_Click()
        {
            if (_qrPictureBox.Image == null)
            {
                _statusLabel.Text = "请先生成二维码";
                return;
            }
            Clipboard.SetImage(_qrPictureBox.Image);
            _statusLabel.Text = "二维码图片已复制到剪贴板";
        }

        private void OpenImageButton_Click()
        {
            using (var dialog = new OpenFileDialog { Filter = "图片文件|*.png;*.jpg;*.jpeg;*.bmp;*.gif|所有文件|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    // ShowDecoded takes ownership of the new bitmap and disposes the previously
                    // shown one.
                    ShowDecoded(new Bitmap(dialog.FileName));
                }
                catch (ArgumentException)
                {
                    // new Bitmap throws ArgumentException for files that are not readable images.
                    _statusLabel.Text = "无法读取图片：" + System.IO.Path.GetFileName(dialog.FileName);
                }
            }
        }

        private void ScanScreenButton_Click()
        {
            // 先隐藏本窗口，截取整个屏幕再解析
            Hide();
            // DoEvents processes the hide and the pause gives the window time to disappear, so it
            // is not captured in the screenshot.
            Application.DoEvents();
            System.Threading.Thread.Sleep(300);
            // Only the primary screen is captured, so codes on other monitors are not found.
            var bounds = Screen.PrimaryScreen.Bounds;
            var screen = new Bitmap(bounds.Width, bounds.Height);
            using (var graphics = Graphics.FromImage(screen))
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            // Shown again before decoding, so the window returns even when no code is found.
            Show();
            ShowDecoded(screen);
        }

        /// <summary>
        /// Takes ownership of image and disposes the bitmap shown before it.
        /// </summary>
        private void ShowDecoded(Bitmap image)
        {
            var old = _decodePictureBox.Image;
            _decodePictureBox.Image = image;
            old?.Dispose();
            // null means no code was found, and the result box is then cleared.
            string text = DecodeQrCode(image);
            _decodeResultTextBox.Text = text ?? "";
            _statusLabel.Text = text == null ? "未找到二维码" : "解析成功";
        }
    }
}
