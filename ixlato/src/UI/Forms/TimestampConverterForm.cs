/*
 * Converts between Unix timestamps and local date-time text in a fixed-size, dark-themed dialog
 * built entirely in code. The constructor creates the controls and binds their events first, then
 * fills the precision and format lists and shows the current time, so those events already fire
 * during start-up. Two input boxes feed two large display labels. The buttons convert and also
 * write the result into the opposite input box, while typing only updates the opposite label. A
 * gray ForeColor marks an input box as holding placeholder text, and the handlers that read a box
 * check that color first.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using _ixlato.Core.Abstract;
using _ixlato.Utils;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 时间戳转换器工具窗体
    /// </summary>
    public class TimestampConverterForm : BaseToolForm
    {
        // UI控件
        private Label _dateTimeDisplayLabel;
        /// <summary>
        /// Shows the timestamp from the last conversion or update, and holds the text its
        /// neighbouring copy button copies.
        /// </summary>
        private Label _timestampDisplayLabel;
        private Button _copyDateTimeDisplayButton;
        private Button _copyTimestampDisplayButton;
        /// <summary>
        /// Holds either user input or the gray placeholder; the handlers tell the two apart by the
        /// gray ForeColor, not by the text.
        /// </summary>
        private TextBox _timestampInputTextBox;
        private TextBox _dateTimeInputTextBox;
        private Button _copyTimestampInputButton;
        private Button _copyDateTimeInputButton;
        private Button _convertToDateTimeButton; // ↓ 转换按钮 (Unix -> DateTime)
        private Button _convertToTimestampButton; // ↑ 转换按钮 (DateTime -> Unix)
        /// <summary>
        /// Selected index 0 to 3 picks seconds, milliseconds, microseconds or nanoseconds; both
        /// precision helpers switch on this index, so the item order must match them.
        /// </summary>
        private ComboBox _precisionComboBox;
        private Button _updateDateTimeButton; // 更新按钮
        /// <summary>
        /// Its selected item is used directly as a custom .NET format string for every displayed
        /// date-time; changing the selection recomputes nothing until the next conversion or
        /// update.
        /// </summary>
        private ComboBox _formatComboBox;

        /// <summary>
        /// Construction order matters: the controls must exist and the handlers must be bound
        /// before InitializeData fills the lists and writes the current time into them.
        /// </summary>
        public TimestampConverterForm()
        {
            InitializeComponent();
            // Runs after the handlers are bound, so writing the current time into the input boxes
            // raises their TextChanged events; those see the boxes still gray and do nothing.
            InitializeData();
        }

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            // 基本设置
            this.SuspendLayout();
            this.Text = "时间戳转换器";
            this.Size = new Size(600, 500);
            this.MinimumSize = new Size(500, 400);
            this.MaximizeBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Font = new Font("微软雅黑", 9F, FontStyle.Regular);
            
            // 设置时钟图标 - 从Windows系统图标中提取时间相关的图标
            try
            {
                this.Icon = ExtractClockIcon();
            }
            catch
            {
                this.Icon = SystemIcons.Information; // 备用图标
            }

            // 创建控件
            CreateControls();
            LayoutControls();

            // 绑定事件
            BindEvents();

            this.ResumeLayout(false);
        }

        /// <summary>
        /// 创建控件
        /// </summary>
        private void CreateControls()
        {
            // 第一行 - 日期时间显示
            _dateTimeDisplayLabel = new Label
            {
                Text = "2025-01-01 12:00:00",
                Location = new Point(20, 20),
                Size = new Size(400, 40),
                Font = new Font("微软雅黑", 16F, FontStyle.Bold),
                ForeColor = Color.FromArgb(255, 140, 0), // 橙色
                TextAlign = ContentAlignment.MiddleLeft,
                BackColor = Color.FromArgb(45, 45, 45)
            };

            // Copies whatever the date-time display label currently shows.
            _copyDateTimeDisplayButton = new Button
            {
                Text = "复制",
                Location = new Point(430, 25),
                Size = new Size(60, 30),
                BackColor = Color.FromArgb(107, 107, 107), // 优雅灰配色
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("微软雅黑", 9F)
            };

            // 第二行 - 时间戳显示
            _timestampDisplayLabel = new Label
            {
                Text = "1640995200",
                Location = new Point(20, 70),
                Size = new Size(400, 40),
                Font = new Font("微软雅黑", 16F, FontStyle.Bold),
                ForeColor = Color.FromArgb(255, 140, 0), // 橙色
                TextAlign = ContentAlignment.MiddleLeft,
                BackColor = Color.FromArgb(45, 45, 45)
            };

            // Copies the text of the timestamp display label.
            _copyTimestampDisplayButton = new Button
            {
                Text = "复制",
                Location = new Point(430, 75),
                Size = new Size(60, 30),
                BackColor = Color.FromArgb(107, 107, 107), // 优雅灰配色
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("微软雅黑", 9F)
            };

            // 时间戳输入说明
            var timestampInputLabel = new Label
            {
                Text = "时间戳(Unix timestamp)",
                Location = new Point(20, 130),
                Size = new Size(150, 20),
                Font = new Font("微软雅黑", 9F),
                ForeColor = Color.White
            };

            // 时间戳输入区域
            _timestampInputTextBox = new TextBox
            {
                Location = new Point(20, 155),
                Size = new Size(300, 25),
                Font = new Font("Consolas", 10F),
                Text = "输入Unix时间戳",
                ForeColor = Color.Gray,
                BackColor = Color.FromArgb(60, 60, 60),
                BorderStyle = BorderStyle.FixedSingle
            };

            // Copies the timestamp input, but only when it holds real input rather than the
            // placeholder.
            _copyTimestampInputButton = new Button
            {
                Text = "复制",
                Location = new Point(330, 155),
                Size = new Size(60, 25),
                BackColor = Color.FromArgb(107, 107, 107), // 优雅灰配色
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("微软雅黑", 9F)
            };

            // 转换按钮
            _convertToDateTimeButton = new Button
            {
                Text = "↓ 转换",
                Location = new Point(20, 190),
                Size = new Size(80, 30),
                BackColor = Color.FromArgb(107, 107, 107), // 优雅灰配色
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("微软雅黑", 9F)
            };

            // Converts the date-time input to a timestamp at the selected precision and fills both
            // the timestamp label and the timestamp input box.
            _convertToTimestampButton = new Button
            {
                Text = "↑ 转换",
                Location = new Point(110, 190),
                Size = new Size(80, 30),
                BackColor = Color.FromArgb(107, 107, 107), // 优雅灰配色
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("微软雅黑", 9F)
            };

            // 精度下拉框
            _precisionComboBox = new ComboBox
            {
                Location = new Point(200, 190),
                Size = new Size(100, 30),
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Color.FromArgb(60, 60, 60),
                ForeColor = Color.White,
                Font = new Font("微软雅黑", 9F)
            };

            // 本地时间输入说明
            var dateTimeInputLabel = new Label
            {
                Text = "本地时间(GMT +08)",
                Location = new Point(20, 240),
                Size = new Size(150, 20),
                Font = new Font("微软雅黑", 9F),
                ForeColor = Color.White
            };

            // 本地时间输入区域
            _dateTimeInputTextBox = new TextBox
            {
                Location = new Point(20, 265),
                Size = new Size(300, 25),
                Font = new Font("Consolas", 10F),
                Text = "输入日期时间",
                ForeColor = Color.Gray,
                BackColor = Color.FromArgb(60, 60, 60),
                BorderStyle = BorderStyle.FixedSingle
            };

            // Copies the date-time input box when it is not showing its placeholder.
            _copyDateTimeInputButton = new Button
            {
                Text = "复制",
                Location = new Point(330, 265),
                Size = new Size(60, 25),
                BackColor = Color.FromArgb(107, 107, 107), // 优雅灰配色
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("微软雅黑", 9F)
            };

            // Replaces both labels and both input boxes with the current local time, using the
            // selected format and precision.
            _updateDateTimeButton = new Button
            {
                Text = "更新",
                Location = new Point(400, 265),
                Size = new Size(60, 25),
                BackColor = Color.FromArgb(0, 120, 215), // 蓝色
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("微软雅黑", 9F)
            };

            // 时间格式下拉框
            _formatComboBox = new ComboBox
            {
                Location = new Point(20, 310),
                Size = new Size(370, 25),
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Color.FromArgb(60, 60, 60),
                ForeColor = Color.White,
                Font = new Font("微软雅黑", 9F)
            };

            // 添加控件到窗体
            this.BackColor = Color.FromArgb(45, 45, 45);
            
            // Every control is placed by an absolute Location inside the fixed dialog, with no
            // layout panel, so positions must be adjusted by hand.
            this.Controls.AddRange(new Control[] {
                _dateTimeDisplayLabel,
                _copyDateTimeDisplayButton,
                _timestampDisplayLabel,
                _copyTimestampDisplayButton,
                timestampInputLabel,
                _timestampInputTextBox,
                _copyTimestampInputButton,
                _convertToDateTimeButton,
                _convertToTimestampButton,
                _precisionComboBox,
                dateTimeInputLabel,
                _dateTimeInputTextBox,
                _copyDateTimeInputButton,
                _updateDateTimeButton,
                _formatComboBox
            });
        }

        /// <summary>
        /// 布局控件
        /// </summary>
        private void LayoutControls()
        {
            // 设置按钮样式
            SetButtonStyle(_convertToDateTimeButton);
            // LayoutControls only restyles buttons; their positions were already fixed in
            // CreateControls.
            SetButtonStyle(_convertToTimestampButton);
            SetButtonStyle(_copyDateTimeDisplayButton);
            SetButtonStyle(_copyTimestampDisplayButton);
            SetButtonStyle(_copyTimestampInputButton);
            SetButtonStyle(_copyDateTimeInputButton);
            SetButtonStyle(_updateDateTimeButton);
        }

        /// <summary>
        /// 设置按钮样式
        /// </summary>
        private void SetButtonStyle(Button button)
        {
            // BorderSize takes effect because every button here was created with FlatStyle.Flat;
            // setting it to 0 removes the border that flat style draws.
            button.FlatAppearance.BorderSize = 0;
            button.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// 绑定事件
        /// </summary>
        private void BindEvents()
        {
            // Click conversions also write their result into the opposite input box, unlike the
            // live TextChanged conversions.
            _convertToDateTimeButton.Click += ConvertToDateTimeButton_Click;
            _convertToTimestampButton.Click += ConvertToTimestampButton_Click;
            
            // Each copy handler checks for empty text, because Clipboard.SetText rejects null or
            // empty strings.
            _copyDateTimeDisplayButton.Click += CopyDateTimeDisplayButton_Click;
            _copyTimestampDisplayButton.Click += CopyTimestampDisplayButton_Click;
            _copyTimestampInputButton.Click += CopyTimestampInputButton_Click;
            _copyDateTimeInputButton.Click += CopyDateTimeInputButton_Click;
            // Recomputes both directions from DateTime.Now.
            _updateDateTimeButton.Click += UpdateDateTimeButton_Click;

            // 添加文本框焦点事件来处理提示文本
            _timestampInputTextBox.TextChanged += TimestampInputTextBox_TextChanged;
            // Typing triggers a live conversion into the opposite display label only.
            _dateTimeInputTextBox.TextChanged += DateTimeInputTextBox_TextChanged;
            // Enter and Leave swap the placeholder in and out, and they keep the gray color in
            // step with the placeholder text because the other handlers test the color.
            _timestampInputTextBox.Enter += TimestampInputTextBox_Enter;
            _timestampInputTextBox.Leave += TimestampInputTextBox_Leave;
            _dateTimeInputTextBox.Enter += DateTimeInputTextBox_Enter;
            _dateTimeInputTextBox.Leave += DateTimeInputTextBox_Leave;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitializeData()
        {
            // 初始化精度下拉框
            _precisionComboBox.Items.AddRange(new[] { "秒(s)", "毫秒(ms)", "微秒(μs)", "纳秒(ns)" });
            // Index 0 means seconds; the precision helpers treat index -1 (nothing selected) the
            // same way.
            _precisionComboBox.SelectedIndex = 0; // 默认选择秒

            // 初始化时间格式下拉框
            _formatComboBox.Items.AddRange(new[] {
                "yyyy-MM-dd HH:mm:ss",
                "yyyy/MM/dd HH:mm:ss",
                "MM/dd/yyyy HH:mm:ss",
                "dd/MM/yyyy HH:mm:ss",
                "yyyy-MM-dd",
                "MM/dd/yyyy",
                "dd/MM/yyyy",
                "HH:mm:ss",
                "yyyy-MM-dd HH:mm:ss.fff"
            });
            // Selecting the first format before SetCurrentDateTime lets GetDateTimeFormat return a
            // selected item instead of its fallback, although both are the same pattern.
            _formatComboBox.SelectedIndex = 0;

            // 设置当前时间
            SetCurrentDateTime();
        }

        /// <summary>
        /// 时间戳转换为本地时间按钮点击事件
        /// </summary>
        private void ConvertToDateTimeButton_Click(object sender, EventArgs e)
        {
            // Errors are swallowed, so invalid input simply leaves the labels and boxes unchanged.
            try
            {
                var timestampText = _timestampInputTextBox.Text.Trim();
                // The gray check stops the placeholder text from being parsed as input.
                if (string.IsNullOrEmpty(timestampText) || _timestampInputTextBox.ForeColor == Color.Gray)
                {
                    return;
                }

                // Only whole integers are accepted; input such as 1.5, or a value beyond the range
                // of long, returns without any change.
                if (!long.TryParse(timestampText, out long timestamp))
                {
                    return;
                }

                // An explicit conversion only goes ahead for results between local years 1970 and
                // 2100, unlike the live TextChanged path, which converts any value that DateTime
                // can hold.
                if (!ValidateTimestamp(timestamp, GetTimestampPrecision()))
                {
                    return;
                }

                // Precision is read from the combo box at click time, so switching units
                // reinterprets the same digits.
                var dateTime = ConvertTimestampToDateTime(timestamp, GetTimestampPrecision());
                var format = GetDateTimeFormat();
                // The format string is applied with the current culture, so '/' and ':' in the
                // chosen pattern become that culture's separators.
                var formattedDateTime = dateTime.ToString(format);

                // 更新显示区域
                _dateTimeDisplayLabel.Text = formattedDateTime;
                
                // 同时更新本地时间输入框
                _dateTimeInputTextBox.Text = formattedDateTime;
                // Text is assigned before the color is set to white. A box that was still gray
                // ignores the TextChanged this raises. A box that was already white reparses the
                // new text and refreshes the timestamp label from it.
                _dateTimeInputTextBox.ForeColor = Color.White;
            }
            catch
            {
                // 静默处理错误
            }
        }

        /// <summary>
        /// 本地时间转换为时间戳按钮点击事件
        /// </summary>
        private void ConvertToTimestampButton_Click(object sender, EventArgs e)
        {
            try
            {
                var dateTimeText = _dateTimeInputTextBox.Text.Trim();
                // Placeholder text is recognised by the gray color, not by comparing strings.
                if (string.IsNullOrEmpty(dateTimeText) || _dateTimeInputTextBox.ForeColor == Color.Gray)
                {
                    return;
                }

                // ParseDateTime throws when nothing matches, and the catch below turns that into
                // no change.
                var dateTime = ParseDateTime(dateTimeText);
                // A value parsed with DateTimeStyles.None normally has Kind Unspecified, which
                // ToUniversalTime inside the conversion treats as local time.
                var timestamp = ConvertDateTimeToTimestamp(dateTime, GetTimestampPrecision());

                // 更新显示区域
                _timestampDisplayLabel.Text = timestamp.ToString();
                
                // 同时更新时间戳输入框
                _timestampInputTextBox.Text = timestamp.ToString();
                // Follows the same order as the other direction. If this box was already white,
                // its TextChanged has just recomputed the date-time label from the new timestamp.
                _timestampInputTextBox.ForeColor = Color.White;
            }
            catch
            {
                // 静默处理错误
            }
        }

        /// <summary>
        /// 复制日期时间显示按钮点击事件
        /// </summary>
        private void CopyDateTimeDisplayButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The empty-text check avoids SetText throwing, and clipboard access failures,
                // such as another process holding the clipboard, fall into the silent catch.
                if (!string.IsNullOrEmpty(_dateTimeDisplayLabel.Text))
                {
                    Clipboard.SetText(_dateTimeDisplayLabel.Text);
                }
            }
            catch
            {
                // 静默处理错误
            }
        }

        /// <summary>
        /// 复制时间戳显示按钮点击事件
        /// </summary>
        private void CopyTimestampDisplayButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(_timestampDisplayLabel.Text))
                {
                    Clipboard.SetText(_timestampDisplayLabel.Text);
                }
            }
            catch
            {
                // 静默处理错误
            }
        }

        /// <summary>
        /// 复制时间戳输入按钮点击事件
        /// </summary>
        private void CopyTimestampInputButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Both conditions are needed: an empty box would make SetText throw, and a gray
                // box holds only the placeholder.
                if (!string.IsNullOrEmpty(_timestampInputTextBox.Text) && _timestampInputTextBox.ForeColor != Color.Gray)
                {
                    Clipboard.SetText(_timestampInputTextBox.Text);
                }
            }
            catch
            {
                // 静默处理错误
            }
        }

        /// <summary>
        /// 复制时间输入按钮点击事件
        /// </summary>
        private void CopyDateTimeInputButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Uses the same two guards as the timestamp copy: the box must not be empty and
                // must not hold the gray placeholder.
                if (!string.IsNullOrEmpty(_dateTimeInputTextBox.Text) && _dateTimeInputTextBox.ForeColor != Color.Gray)
                {
                    Clipboard.SetText(_dateTimeInputTextBox.Text);
                }
            }
            catch
            {
                // 静默处理错误
            }
        }

        /// <summary>
        /// 更新时间按钮点击事件
        /// </summary>
        private void UpdateDateTimeButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Reading DateTime.Now once means the label, the box and the timestamp all
                // describe the same instant.
                var now = DateTime.Now;
                var format = GetDateTimeFormat();
                var formattedDateTime = now.ToString(format);
                // At seconds precision the fractional second is dropped; at the sub-second
                // precisions any fraction below the chosen unit is dropped by the cast.
                var timestamp = ConvertDateTimeToTimestamp(now, GetTimestampPrecision());

                // 更新显示区域
                _dateTimeDisplayLabel.Text = formattedDateTime;
                _timestampDisplayLabel.Text = timestamp.ToString();
                
                // 同时更新输入框
                _dateTimeInputTextBox.Text = formattedDateTime;
                // If a box is already white, assigning its Text raises TextChanged, which
                // recomputes the opposite label from the text just written, after the labels above
                // were set.
                _dateTimeInputTextBox.ForeColor = Color.White;
                _timestampInputTextBox.Text = timestamp.ToString();
                _timestampInputTextBox.ForeColor = Color.White;
            }
            catch
            {
                // 静默处理错误
            }
        }

        /// <summary>
        /// 时间戳输入文本变化事件 - 实时转换
        /// </summary>
        private void TimestampInputTextBox_TextChanged(object sender, EventArgs e)
        {
            // Live conversion updates only the date-time label, leaves the other input box
            // untouched and does not call ValidateTimestamp.
            var timestampText = _timestampInputTextBox.Text.Trim();
            if (!string.IsNullOrEmpty(timestampText) && _timestampInputTextBox.ForeColor != Color.Gray)
            {
                // Partial input that is not yet a whole number, such as a lone '-', is ignored
                // until it parses.
                if (long.TryParse(timestampText, out long timestamp))
                {
                    try
                    {
                        // Values outside DateTime's range make the Add call throw, and the catch
                        // turns that into no update. For example, the 13-digit value
                        // 1,700,000,000,000 entered at seconds precision lands here.
                        var dateTime = ConvertTimestampToDateTime(timestamp, GetTimestampPrecision());
                        var format = GetDateTimeFormat();
                        var formattedDateTime = dateTime.ToString(format);

                        // 更新显示区域
                        _dateTimeDisplayLabel.Text = formattedDateTime;
                    }
                    catch
                    {
                        // 转换失败时不更新
                    }
                }
            }
        }

        /// <summary>
        /// 时间输入文本变化事件 - 实时转换
        /// </summary>
        private void DateTimeInputTextBox_TextChanged(object sender, EventArgs e)
        {
            var dateTimeText = _dateTimeInputTextBox.Text.Trim();
            // Failed parses are expected while the user is still typing, so errors are swallowed
            // and the previous label value stays.
            if (!string.IsNullOrEmpty(dateTimeText) && _dateTimeInputTextBox.ForeColor != Color.Gray)
            {
                try
                {
                    var dateTime = ParseDateTime(dateTimeText);
                    var timestamp = ConvertDateTimeToTimestamp(dateTime, GetTimestampPrecision());

                    // 更新显示区域
                    _timestampDisplayLabel.Text = timestamp.ToString();
                }
                catch
                {
                    // 解析失败时不更新
                }
            }
        }

        /// <summary>
        /// 时间戳输入框获得焦点事件
        /// </summary>
        private void TimestampInputTextBox_Enter(object sender, EventArgs e)
        {
            // Both the placeholder string and the gray color must match, so a box holding a
            // converted value is not cleared when it gains focus.
            if (_timestampInputTextBox.Text == "输入Unix时间戳" && _timestampInputTextBox.ForeColor == Color.Gray)
            {
                _timestampInputTextBox.Text = "";
                // Clearing the text while the box is still gray keeps TextChanged from acting on
                // the empty string; turning it white afterwards makes the characters typed next
                // count as input.
                _timestampInputTextBox.ForeColor = Color.White;
            }
        }

        /// <summary>
        /// 时间戳输入框失去焦点事件
        /// </summary>
        private void TimestampInputTextBox_Leave(object sender, EventArgs e)
        {
            // Leaving an empty box restores the placeholder; whitespace-only text is not empty
            // here, so it stays as input.
            if (string.IsNullOrEmpty(_timestampInputTextBox.Text))
            {
                _timestampInputTextBox.Text = "输入Unix时间戳";
                _timestampInputTextBox.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// 时间输入框获得焦点事件
        /// </summary>
        private void DateTimeInputTextBox_Enter(object sender, EventArgs e)
        {
            // Uses the same focus handling as the timestamp box, with this box's own placeholder
            // string.
            if (_dateTimeInputTextBox.Text == "输入日期时间" && _dateTimeInputTextBox.ForeColor == Color.Gray)
            {
                _dateTimeInputTextBox.Text = "";
                _dateTimeInputTextBox.ForeColor = Color.White;
            }
        }

        /// <summary>
        /// 时间输入框失去焦点事件
        /// </summary>
        private void DateTimeInputTextBox_Leave(object sender, EventArgs e)
        {
            // Restores this box's placeholder and gray color only when the box is completely
            // empty.
            if (string.IsNullOrEmpty(_dateTimeInputTextBox.Text))
            {
                _dateTimeInputTextBox.Text = "输入日期时间";
                _dateTimeInputTextBox.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// 时间戳转换为本地时间
        /// </summary>
        private DateTime ConvertTimestampToDateTime(long timestamp, bool useMilliseconds)
        {
            // Unix time counts from midnight on 1 January 1970 UTC, and the result is converted to
            // the machine's local zone.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            
            if (useMilliseconds)
            {
                // 处理不同精度的时间戳
                long multiplier = GetTimestampPrecisionMultiplier();
                // The timestamp is scaled to milliseconds using a multiplier of 1 for ms, 1000 for
                // μs and 1,000,000 for ns. For example, 3,000,000,000 ns / 1,000,000 = 3000 ms,
                // which is 00:00:03 UTC on 1 January 1970.
                double divisor = (double)timestamp / multiplier;
                // AddMilliseconds throws ArgumentOutOfRangeException when the result falls outside
                // DateTime's range, and each caller catches it.
                return epoch.AddMilliseconds(divisor).ToLocalTime();
            }
            else
            {
                // For example, 86400 gives 2 January 1970 00:00 UTC before the local conversion.
                return epoch.AddSeconds(timestamp).ToLocalTime();
            }
        }

        /// <summary>
        /// 本地时间转换为时间戳
        /// </summary>
        private long ConvertDateTimeToTimestamp(DateTime dateTime, bool useMilliseconds)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // ToUniversalTime treats Local and Unspecified values as local time and shifts them to
            // UTC; a value already of Kind Utc is left as it is.
            var utcDateTime = dateTime.ToUniversalTime();
            var timeSpan = utcDateTime - epoch;

            if (useMilliseconds)
            {
                long multiplier = GetTimestampPrecisionMultiplier();
                // Reverses the scaling above: total milliseconds times the multiplier. So 3 s
                // after the epoch gives 3000 at ms and 3,000,000,000 at ns, and the cast drops any
                // remaining fraction toward zero.
                return (long)(timeSpan.TotalMilliseconds * multiplier);
            }
            else
            {
                // The cast truncates toward zero: 1.9 s after the epoch gives 1, and 1.9 s before
                // it gives -1.
                return (long)timeSpan.TotalSeconds;
            }
        }

        /// <summary>
        /// 解析本地时间字符串
        /// </summary>
        private DateTime ParseDateTime(string dateTimeText)
        {
            // 尝试多种常见格式
            var formats = new[]
            {
                "yyyy-MM-dd HH:mm:ss",
                "yyyy/MM/dd HH:mm:ss",
                "MM/dd/yyyy HH:mm:ss",
                "dd/MM/yyyy HH:mm:ss",
                "yyyy-MM-dd HH:mm",
                "yyyy/MM/dd HH:mm",
                "MM/dd/yyyy HH:mm",
                "dd/MM/yyyy HH:mm",
                "yyyy-MM-dd",
                "MM/dd/yyyy",
                "dd/MM/yyyy",
                "yyyy年MM月dd日 HH:mm:ss",
                "yyyy年MM月dd日",
                "MM月dd日 HH:mm:ss",
                "MM月dd日"
            };

            // Formats are tried in order and the first exact match wins, so the ambiguous
            // 03/04/2025 is read month-first as 4 March 2025.
            foreach (var format in formats)
            {
                // InvariantCulture makes '/' and ':' match literally here, even though the output
                // side formats with the current culture.
                if (DateTime.TryParseExact(dateTimeText, format, System.Globalization.CultureInfo.InvariantCulture, 
                    System.Globalization.DateTimeStyles.None, out DateTime result))
                {
                    return result;
                }
            }

            // 如果所有格式都失败，尝试DateTime.Parse
            if (DateTime.TryParse(dateTimeText, out DateTime parsedResult))
            {
                // The fallback uses the current culture and its own looser rules, so input that
                // every listed pattern rejects can still parse here.
                return parsedResult;
            }

            // Every caller catches this and leaves its outputs unchanged.
            throw new ArgumentException($"无法解析日期时间格式：{dateTimeText}");
        }

        /// <summary>
        /// 获取当前选择的时间格式
        /// </summary>
        private string GetDateTimeFormat()
        {
            // Falls back to the first listed pattern when nothing is selected.
            return _formatComboBox.SelectedItem?.ToString() ?? "yyyy-MM-dd HH:mm:ss";
        }

        /// <summary>
        /// 获取时间戳精度
        /// </summary>
        private bool GetTimestampPrecision()
        {
            // Only reports whether a sub-second unit is selected; the scale itself comes from
            // GetTimestampPrecisionMultiplier, and the conversions use the two together.
            switch (_precisionComboBox.SelectedIndex)
            {
                case 0: return false; // 秒
                case 1: return true;  // 毫秒
                case 2: return true;  // 微秒 (除以1000)
                case 3: return true;  // 纳秒 (除以1000000)
                default: return false;
            }
        }

        /// <summary>
        /// 获取时间戳精度倍数
        /// </summary>
        private long GetTimestampPrecisionMultiplier()
        {
            // The value divides a timestamp down to milliseconds and multiplies milliseconds back
            // out. The conversions ask for it only when GetTimestampPrecision is true, which means
            // indices 1 to 3.
            switch (_precisionComboBox.SelectedIndex)
            {
                case 0: return 1L;        // 秒
                case 1: return 1L;        // 毫秒
                case 2: return 1000L;     // 微秒 (除以1000)
                case 3: return 1000000L;  // 纳秒 (除以1000000)
                default: return 1L;
            }
        }

        /// <summary>
        /// 设置当前时间
        /// </summary>
        private void SetCurrentDateTime()
        {
            // Start-up counterpart of the update button, called from InitializeData.
            try
            {
                var now = DateTime.Now;
                var format = GetDateTimeFormat();
                var formattedDateTime = now.ToString(format);
                var timestamp = ConvertDateTimeToTimestamp(now, GetTimestampPrecision());

                // 设置显示区域
                _dateTimeDisplayLabel.Text = formattedDateTime;
                _timestampDisplayLabel.Text = timestamp.ToString();

                // 设置输入框
                _dateTimeInputTextBox.Text = formattedDateTime;
                // Text is written while the boxes are still gray from CreateControls, so their
                // TextChanged handlers skip it; only then are they turned white to mark the values
                // as real input.
                _dateTimeInputTextBox.ForeColor = Color.White;
                _timestampInputTextBox.Text = timestamp.ToString();
                _timestampInputTextBox.ForeColor = Color.White;
            }
            catch
            {
                // 静默处理错误
            }
        }

        /// <summary>
        /// 验证时间戳是否有效
        /// </summary>
        private bool ValidateTimestamp(long timestamp, bool useMilliseconds)
        {
            // Repeats ConvertTimestampToDateTime's arithmetic, so the value checked is the same
            // one the button will then display.
            try
            {
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime dateTime;
                
                if (useMilliseconds)
                {
                    // 处理不同精度的时间戳
                    long multiplier = GetTimestampPrecisionMultiplier();
                    double divisor = (double)timestamp / multiplier;
                    dateTime = epoch.AddMilliseconds(divisor).ToLocalTime();
                }
                else
                {
                    // Out-of-range values throw from the Add call and are reported as invalid by
                    // the catch.
                    dateTime = epoch.AddSeconds(timestamp).ToLocalTime();
                }

                // 检查是否在合理的年份范围内
                return dateTime.Year >= 1970 && dateTime.Year <= 2100;
            }
            catch
            {
                // At seconds precision, 5,000,000,000 lands in 2128 and fails the year check,
                // while 1,700,000,000,000 throws and ends up here.
                return false;
            }
        }

        /// <summary>
        /// 获取时间戳类型描述
        /// </summary>
        private string GetTimestampTypeDescription(long timestamp)
        {
            // Maps the precision index to descriptive text; the timestamp argument plays no part
            // in the result.
            switch (_precisionComboBox.SelectedIndex)
            {
                case 0: return "秒级时间戳";
                case 1: return "毫秒级时间戳";
                case 2: return "微秒级时间戳";
                case 3: return "纳秒级时间戳";
                default: return "时间戳";
            }
        }

        /// <summary>
        /// 获取工具名称
        /// </summary>
        protected override string GetToolName()
        {
            // Override of BaseToolForm's GetToolName, returning the same text as the window title.
            return "时间戳转换器";
        }

        /// <summary>
        /// 提取时钟图标
        /// </summary>
        /// <returns>时钟图标</returns>
        private Icon ExtractClockIcon()
        {
            // Any failure falls back to the Information icon, so icon problems do not stop the
            // form from opening.
            try
            {
                // 从Windows系统图标中提取时间相关的图标
                string systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                // The path is built from the system folder rather than left to the DLL search
                // path.
                string shell32Path = System.IO.Path.Combine(systemPath, "shell32.dll");

                // Only a non-zero handle is passed to IconHelper; a zero result falls through to
                // the fallback icon.
                IntPtr hIcon = ExtractIcon(IntPtr.Zero, shell32Path, 24);
                if (hIcon != IntPtr.Zero)
                {
                    return IconHelper.FromExtractedHandle(hIcon);
                }
            }
            catch
            {
                // 如果提取失败，使用系统默认图标
            }
            
            return SystemIcons.Information; // 备用图标
        }

        /// <summary>
        /// 用于提取系统图标的Windows API
        /// </summary>
        /// <param name="hInst">模块句柄</param>
        /// <param name="lpszExeFileName">文件路径</param>
        /// <param name="nIconIndex">图标索引</param>
        /// <returns>图标句柄</returns>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr ExtractIcon(IntPtr hInst, string lpszExeFileName, int nIconIndex);
    }
}
