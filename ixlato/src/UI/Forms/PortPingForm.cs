/*
 * Provides a Windows Forms window that checks whether a host answers, either by ICMP echo or by
 * opening a TCP connection to a port, and lists each attempt with its latency. The constructor
 * builds the controls, wires the events and loads defaults. The start button validates and
 * normalizes the input, then either runs one ping or starts a one-second timer that pings
 * repeatedly. Each ping goes through HighPerformancePingEngine, and its result is appended to a
 * locked history list and inserted at the top of a capped ListView. The _isPinging flag and a
 * per-run CancellationTokenSource are shared by the buttons, the timer and the ping method.
 * Closing the form cancels and disposes the timer, the token source and the engine.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using _ixlato.Core.Abstract;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using _ixlato.Utils;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// IP端口Ping工具
    /// </summary>
    public class PortPingForm : BaseToolForm
    {
        /// <summary>
        /// Performs the actual ICMP and TCP probes for every ping; Cleanup disposes it and sets it
        /// to null when the form closes.
        /// </summary>
        private HighPerformancePingEngine _pingEngine;
        /// <summary>
        /// Replaced with a fresh source each time a run starts, and cancelled by StopPinging and
        /// Cleanup. Each ping reads the token when it begins, so cancelling tells every ping
        /// already in flight for that run to drop its result.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Every completed result is appended here under _historyLock. Only the clear button
        /// empties it, so it keeps all results of a long continuous run even though the ListView
        /// holds at most 1000 rows.
        /// </summary>
        private readonly List<PingResult> _pingHistory;
        
        // UI控件
        private TextBox _ipTextBox;
        private TextBox _portTextBox;
        private Button _pingButton;
        private Button _stopButton;
        private Button _clearButton;
        private Label _statusLabel;
        private Label _latencyLabel;
        private ListView _resultListView;
        private ComboBox _pingTypeComboBox;
        private NumericUpDown _timeoutNumericUpDown;
        private CheckBox _continuousPingCheckBox;
        /// <summary>
        /// Drives continuous mode: each Tick runs one more ping while the checkbox is checked and a
        /// run is active. It is created in InitializeUI and disposed and nulled in Cleanup.
        /// </summary>
        private System.Windows.Forms.Timer _continuousPingTimer;
        private ProgressBar _progressBar;
        private GroupBox _inputGroupBox;
        private GroupBox _resultGroupBox;
        
        // 状态控制
        private bool _isPinging = false;
        /// <summary>
        /// Guards _pingHistory. The ListView and labels are touched from UI-thread handlers or from
        /// inside Invoke calls, not under this lock.
        /// </summary>
        private readonly object _historyLock = new object();
        
        // 引入系统图标提取函数
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr ExtractIcon(IntPtr hInst, string lpszExeFileName, int nIconIndex);
        
        /// <summary>
        /// The steps run in a fixed order: form properties first, then the engine and the history,
        /// then the controls. The controls must exist before handlers are attached to them and
        /// before defaults and the compatibility status are written into them.
        /// </summary>
        public PortPingForm()
        {
            InitializeComponent();
            _pingEngine = new HighPerformancePingEngine();
            _pingHistory = new List<PingResult>();
            _cancellationTokenSource = new CancellationTokenSource();
                
                // 初始化UI和事件处理器
                InitializeUI();
                // Handlers are attached before LoadDefaultSettings, so any text change made by the
                // defaults already goes through Input_TextChanged.
                SetupEventHandlers();
                LoadDefaultSettings();
                
                // 检查系统兼容性
                CheckSystemCompatibility();
                
                // 窗口置顶显示
TopMost = true;
WindowState = FormWindowState.Normal;
ShowInTaskbar = true;
// 延迟取消置顶，让用户能看到窗口
var topMostTimer = new System.Windows.Forms.Timer();
// A one-shot timer: its first Tick, about one second after construction, stops and disposes the
// timer and turns TopMost off. The window opens in front of others and then behaves like a normal
// window.
topMostTimer.Interval = 1000;
topMostTimer.Tick += (s, args) => {
    topMostTimer.Stop();
    topMostTimer.Dispose();
    TopMost = false;
};
topMostTimer.Start();
            }
        
        /// <summary>
        /// 获取工具名称
        /// </summary>
        protected override string GetToolName() => "IP端口Ping工具";
        
        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            
            // 窗体基本属性
            this.Text = "IP端口Ping工具 - 高性能网络检测";
            this.Size = new Size(800, 600);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MinimumSize = new Size(600, 400);
            
            // 设置内置网络检测图标
            try
            {
                this.Icon = ExtractNetworkIcon();
            }
            catch
            {
                this.Icon = SystemIcons.Application;
            }
            
            // 设置窗体样式
            this.BackColor = Color.FromArgb(240, 240, 240);
            this.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            
            this.ResumeLayout(false);
        }
        
        /// <summary>
        /// 初始化UI
        /// </summary>
        private void InitializeUI()
        {
            // 输入组
            _inputGroupBox = new GroupBox
            {
                Text = "目标设置",
                Location = new Point(10, 10),
                Size = new Size(760, 120),
                Font = new Font("Segoe UI", 9F, FontStyle.Bold)
            };
            
            // IP地址输入
            var ipLabel = new Label
            {
                Text = "IP地址/域名:",
                Location = new Point(15, 25),
                Size = new Size(80, 20),
                Font = new Font("Segoe UI", 9F, FontStyle.Regular)
            };
            
            // Default target. ProcessUrlInput may rewrite this text in place when a run starts.
            _ipTextBox = new TextBox
            {
                Location = new Point(100, 23),
                Size = new Size(200, 23),
                Text = "8.8.8.8",
                Font = new Font("Consolas", 9F, FontStyle.Regular)
            };
            
            // 端口输入
            var portLabel = new Label
            {
                Text = "端口:",
                Location = new Point(320, 25),
                Size = new Size(40, 20),
                Font = new Font("Segoe UI", 9F, FontStyle.Regular)
            };
            
            // Read only in TCP mode. ValidateInput and UpdateButtonStates require a value from 1
            // to 65535, and PerformSinglePing parses it again after trimming.
            _portTextBox = new TextBox
            {
                Location = new Point(365, 23),
                Size = new Size(80, 23),
                Text = "80",
                Font = new Font("Consolas", 9F, FontStyle.Regular)
            };
            
            // Ping类型
            var typeLabel = new Label
            {
                Text = "类型:",
                Location = new Point(15, 55),
                Size = new Size(40, 20),
                Font = new Font("Segoe UI", 9F, FontStyle.Regular)
            };
            
            _pingTypeComboBox = new ComboBox
            {
                Location = new Point(60, 53),
                Size = new Size(100, 23),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Segoe UI", 9F, FontStyle.Regular)
            };
            // Item 0 is ICMP and item 1 is TCP. Every mode check in this form compares
            // SelectedIndex with 1, so reordering these items changes behaviour everywhere.
            _pingTypeComboBox.Items.AddRange(new[] { "ICMP Ping", "TCP连接" });
            _pingTypeComboBox.SelectedIndex = 1; // 默认TCP连接
            
            // 超时设置
            var timeoutLabel = new Label
            {
                Text = "超时(ms):",
                Location = new Point(180, 55),
                Size = new Size(60, 20),
                Font = new Font("Segoe UI", 9F, FontStyle.Regular)
            };
            
            // Timeout in milliseconds, from 100 to 30000 in steps of 500; PerformSinglePing casts
            // it to int and passes it to the engine.
            _timeoutNumericUpDown = new NumericUpDown
            {
                Location = new Point(245, 53),
                Size = new Size(80, 23),
                Minimum = 100,
                Maximum = 30000,
                Value = 3000,
                Increment = 500,
                Font = new Font("Segoe UI", 9F, FontStyle.Regular)
            };
            
            // 连续Ping选项
            _continuousPingCheckBox = new CheckBox
            {
                Text = "连续Ping",
                Location = new Point(350, 55),
                Size = new Size(80, 20),
                Font = new Font("Segoe UI", 9F, FontStyle.Regular)
            };
            
            // 操作按钮
            _pingButton = new Button
            {
                Text = "开始Ping",
                Location = new Point(500, 23),
                Size = new Size(80, 30),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold)
            };
            _pingButton.FlatAppearance.BorderSize = 0;
            
            // Starts disabled; UpdateButtonStates enables it exactly while _isPinging is true.
            _stopButton = new Button
            {
                Text = "停止",
                Location = new Point(590, 23),
                Size = new Size(60, 30),
                BackColor = Color.FromArgb(196, 43, 28),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Enabled = false,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold)
            };
            _stopButton.FlatAppearance.BorderSize = 0;
            
            _clearButton = new Button
            {
                Text = "清空",
                Location = new Point(660, 23),
                Size = new Size(60, 30),
                BackColor = Color.FromArgb(107, 107, 107),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold)
            };
            _clearButton.FlatAppearance.BorderSize = 0;
            
            // 状态标签
            _statusLabel = new Label
            {
                Text = "就绪",
                Location = new Point(15, 85),
                Size = new Size(200, 20),
                Font = new Font("Segoe UI", 9F, FontStyle.Regular),
                ForeColor = Color.FromArgb(0, 120, 215)
            };
            
            _latencyLabel = new Label
            {
                Text = "延迟: -- ms",
                Location = new Point(250, 85),
                Size = new Size(150, 20),
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(0, 120, 215)
            };
            
            // Marquee style shows activity only, with no percentage. It is shown when a run starts
            // and hidden when a single ping ends or the run is stopped.
            _progressBar = new ProgressBar
            {
                Location = new Point(450, 85),
                Size = new Size(200, 20),
                Style = ProgressBarStyle.Marquee,
                Visible = false
            };
            
            // The locations given above are relative to this group box, not to the form.
            _inputGroupBox.Controls.AddRange(new Control[]
            {
                ipLabel, _ipTextBox, portLabel, _portTextBox,
                typeLabel, _pingTypeComboBox, timeoutLabel, _timeoutNumericUpDown,
                _continuousPingCheckBox, _pingButton, _stopButton, _clearButton,
                _statusLabel, _latencyLabel, _progressBar
            });
            
            // 结果组
            _resultGroupBox = new GroupBox
            {
                Text = "Ping结果",
                Location = new Point(10, 140),
                Size = new Size(760, 400),
                Font = new Font("Segoe UI", 9F, FontStyle.Bold)
            };
            
            _resultListView = new ListView
            {
                Location = new Point(15, 25),
                Size = new Size(730, 360),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                Font = new Font("Consolas", 9F, FontStyle.Regular),
                BackColor = Color.White
            };
            
            // Seven columns. AddPingResult writes the time as the item text and then six subitems
            // in this same order, so the columns and the subitems must change together.
            _resultListView.Columns.Add("时间", 120);
            _resultListView.Columns.Add("目标", 150);
            _resultListView.Columns.Add("端口", 60);
            _resultListView.Columns.Add("类型", 80);
            _resultListView.Columns.Add("状态", 80);
            _resultListView.Columns.Add("延迟", 80);
            _resultListView.Columns.Add("错误信息", 200);
            
            _resultGroupBox.Controls.Add(_resultListView);
            
            // 添加到窗体
            this.Controls.AddRange(new Control[] { _inputGroupBox, _resultGroupBox });
            
            // 初始化定时器
            _continuousPingTimer = new System.Windows.Forms.Timer
            {
                Interval = 1000 // 每秒执行一次
            };
        }
        
        /// <summary>
        /// 设置事件处理器
        /// </summary>
        private void SetupEventHandlers()
        {
            // The buttons, the checkbox and the timer all lead into StartPinging, StopPinging or
            // PerformSinglePing, which own the run state.
            _pingButton.Click += PingButton_Click;
            _stopButton.Click += StopButton_Click;
            _clearButton.Click += ClearButton_Click;
            _continuousPingCheckBox.CheckedChanged += ContinuousPingCheckBox_CheckedChanged;
            _continuousPingTimer.Tick += ContinuousPingTimer_Tick;
            
            // Any edit to the target or the port re-evaluates whether the start button may be
            // enabled. Changing the ping type does not, because the combo box gets no handler
            // here.
            _ipTextBox.TextChanged += Input_TextChanged;
            _portTextBox.TextChanged += Input_TextChanged;
            
            // While a run is active, closing first asks for confirmation; it then releases
            // resources.
            this.FormClosing += PortPingForm_FormClosing;
        }
        
        /// <summary>
        /// 加载默认设置
        /// </summary>
        private void LoadDefaultSettings()
        {
            // Resets every input to the values InitializeUI already gave it. The buttons are then
            // refreshed explicitly, because assigning an unchanged value may raise no change
            // event.
            _ipTextBox.Text = "8.8.8.8";
            _portTextBox.Text = "80";
            _pingTypeComboBox.SelectedIndex = 1;
            _timeoutNumericUpDown.Value = 3000;
            _continuousPingCheckBox.Checked = false;
            UpdateButtonStates();
        }
        
        /// <summary>
        /// Ping按钮点击事件
        /// </summary>
        private async void PingButton_Click(object sender, EventArgs e)
        {
            // Acts as a toggle: the same button stops an active run or starts a new one.
            if (_isPinging)
            {
                StopPinging();
            }
            else
            {
                await StartPinging();
            }
        }
        
        /// <summary>
        /// 停止按钮点击事件
        /// </summary>
        private void StopButton_Click(object sender, EventArgs e)
        {
            StopPinging();
        }
        
        /// <summary>
        /// 清空按钮点击事件
        /// </summary>
        private void ClearButton_Click(object sender, EventArgs e)
        {
            // Clears the history under the lock. Rows and labels are reset directly because this
            // handler runs on the UI thread. A run in progress keeps going and adds new rows
            // afterwards.
            lock (_historyLock)
            {
                _pingHistory.Clear();
            }
            
            _resultListView.Items.Clear();
            _statusLabel.Text = "结果已清空";
            _latencyLabel.Text = "延迟: -- ms";
        }
        
        /// <summary>
        /// 连续Ping选项改变事件
        /// </summary>
        private void ContinuousPingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Checking or unchecking the box during a run starts or stops the timer at once. With
            // no run active the timer stays stopped, and StartPinging starts it later if the box
            // is checked.
            if (_continuousPingCheckBox.Checked && _isPinging)
            {
                _continuousPingTimer.Start();
            }
            else
            {
                _continuousPingTimer.Stop();
            }
        }
        
        /// <summary>
        /// 连续Ping定时器事件
        /// </summary>
        private async void ContinuousPingTimer_Tick(object sender, EventArgs e)
        {
            // The WinForms timer keeps ticking while this ping is awaited. With a timeout longer
            // than the one-second interval, several pings can be in flight at once, and their rows
            // appear in the order they complete.
            if (_continuousPingCheckBox.Checked && _isPinging)
            {
                await PerformSinglePing();
            }
        }
        
        /// <summary>
        /// 输入框文本改变事件
        /// </summary>
        private void Input_TextChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();
        }
        
        /// <summary>
        /// 窗体关闭事件
        /// </summary>
        private void PortPingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Asks only while a run is active. Answering No cancels the close and skips Cleanup,
            // so the run continues.
            if (_isPinging)
            {
                var result = MessageBox.Show("正在执行Ping操作，确定要关闭吗？", "确认关闭",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
            
            // Cleanup runs for every close that is not cancelled.
            Cleanup();
        }
        
        /// <summary>
        /// 开始Ping操作
        /// </summary>
        private async Task StartPinging()
        {
            // Validation may rewrite the target text by stripping URL parts, and it shows its own
            // message box when it fails.
            if (!ValidateInput())
                return;
            
            _isPinging = true;
            // A new source for each run means cancelling an earlier run does not cancel this one,
            // while pings from the earlier run still hold their own cancelled token.
            _cancellationTokenSource = new CancellationTokenSource();
            UpdateButtonStates();
            _progressBar.Visible = true;
            _statusLabel.Text = "正在Ping...";
            _statusLabel.ForeColor = Color.FromArgb(0, 120, 215);
            
            try
            {
                // In continuous mode the first ping comes from the first timer Tick, about one
                // second later, not immediately.
                if (_continuousPingCheckBox.Checked)
                {
                    _continuousPingTimer.Start();
                }
                else
                {
                    await PerformSinglePing();
                }
            }
            catch (Exception ex)
            {
                _statusLabel.Text = $"错误: {ex.Message}";
                _statusLabel.ForeColor = Color.Red;
            }
        }
        
        /// <summary>
        /// 停止Ping操作
        /// </summary>
        private void StopPinging()
        {
            // Clearing the flag first makes any later Tick do nothing. Cancelling the token then
            // makes pending pings discard their results, so the stopped status set below is not
            // overwritten by a late result.
            _isPinging = false;
            _continuousPingTimer.Stop();
            _cancellationTokenSource?.Cancel();
            UpdateButtonStates();
            _progressBar.Visible = false;
            _statusLabel.Text = "已停止";
            _statusLabel.ForeColor = Color.Gray;
        }
        
        /// <summary>
        /// 执行单次Ping
        /// </summary>
        private async Task PerformSinglePing()
        {
            // Stop and closing the form cancel this token; a result that arrives after that is
            // dropped instead of being shown on a stopped run or a disposed form.
            var token = _cancellationTokenSource.Token;
            try
            {
                // Target, port and timeout are read from the controls on every call, so edits made
                // during continuous mode apply to the next tick without being validated again.
                var target = _ipTextBox.Text.Trim();
                // The port is 0 for ICMP, which AddPingResult shows as --. int.Parse throws if the
                // port text was edited to something invalid after validation; the catch below
                // shows that as an error.
                var port = _pingTypeComboBox.SelectedIndex == 1 ? int.Parse(_portTextBox.Text.Trim()) : 0;
                var timeout = (int)_timeoutNumericUpDown.Value;
                
                PingResult result;
                
                // 根据选择的类型执行不同的ping
                if (_pingTypeComboBox.SelectedIndex == 1) // TCP连接
                {
                    result = await _pingEngine.PingPortAsync(target, port, timeout);
                }
                else // ICMP Ping
                {
                    result = await _pingEngine.PingAsync(target, timeout);
                }
                if (token.IsCancellationRequested) return;
                
                // 在UI线程中更新界面
                this.Invoke(new Action(() =>
                {
                    // Invoke runs this block on the UI thread and waits for it to finish, so the
                    // ListView and the labels are only changed from that thread.
                    AddPingResult(result);
                    UpdateStatusDisplay(result);
                    
                    // Only a single ping ends the run here. In continuous mode _isPinging stays
                    // true and the timer keeps going until Stop is pressed.
                    if (!_continuousPingCheckBox.Checked)
                    {
                        _isPinging = false;
                        UpdateButtonStates();
                        _progressBar.Visible = false;
                    }
                }));
            }
            catch (Exception ex)
            {
                // Errors from a cancelled run are dropped as well, so stopping never leaves an
                // error message in the status label.
                if (token.IsCancellationRequested) return;
                // 在UI线程中处理错误
                this.Invoke(new Action(() =>
                {
                    _statusLabel.Text = $"错误: {ex.Message}";
                    _statusLabel.ForeColor = Color.Red;
                    
                    if (!_continuousPingCheckBox.Checked)
                    {
                        _isPinging = false;
                        UpdateButtonStates();
                        _progressBar.Visible = false;
                    }
                }));
            }
        }
        
        /// <summary>
        /// 添加Ping结果到列表
        /// </summary>
        private void AddPingResult(PingResult result)
        {
            lock (_historyLock)
            {
                _pingHistory.Add(result);
            }

            // 格式化目标地址用于显示
            string displayTarget = FormatTargetForDisplay(result.Target);

            // Time of day with milliseconds, for example 14:03:07.125, which keeps rows apart even
            // when pings complete close together.
            var item = new ListViewItem(result.Timestamp.ToString("HH:mm:ss.fff"));
            item.SubItems.Add(displayTarget);
            // ICMP results carry port 0 and show -- in this column.
            item.SubItems.Add(result.Port > 0 ? result.Port.ToString() : "--");
            item.SubItems.Add(result.Type.ToString());
            item.SubItems.Add(result.Success ? "成功" : "失败");
            item.SubItems.Add(result.Success ? $"{result.Latency}ms" : "--");
            item.SubItems.Add(result.Success ? "" : result.ErrorMessage);
            
            // 设置行颜色
            if (result.Success)
            {
                item.BackColor = Color.FromArgb(240, 255, 240);
                item.ForeColor = Color.FromArgb(0, 100, 0);
            }
            else
            {
                item.BackColor = Color.FromArgb(255, 240, 240);
                item.ForeColor = Color.FromArgb(150, 0, 0);
            }
            
            // Newest first: each new row is inserted at index 0.
            _resultListView.Items.Insert(0, item);
            
            // 限制列表项数量
            if (_resultListView.Items.Count > 1000)
            {
                // Caps the view at 1000 rows. The 1001st insert brings Count to 1001, and the
                // oldest row, at index 1000, is removed to restore 1000. The history list is not
                // trimmed here.
                _resultListView.Items.RemoveAt(_resultListView.Items.Count - 1);
            }
            
            // 自动滚动到顶部
            if (_resultListView.Items.Count > 0)
            {
                // Scrolls back to the newest row, even if the user had scrolled down.
                _resultListView.TopItem = _resultListView.Items[0];
            }
        }
        
        /// <summary>
        /// 格式化目标地址用于显示
        /// </summary>
        private string FormatTargetForDisplay(string target)
        {
            // Null or blank targets are returned unchanged.
            if (string.IsNullOrWhiteSpace(target))
                return target;
                
            var addressType = IPAddressHelper.GetAddressType(target);
            
            switch (addressType)
            {
                case AddressType.IPv6:
                    // IPv6地址格式化显示
                    var formattedIPv6 = IPAddressHelper.FormatIPv6Address(target);
                    // 如果IPv6地址太长，截断显示
                    if (formattedIPv6.Length > 25)
                    {
                        // Cuts the text to 22 characters plus three dots, so the shown text is at
                        // most 25 characters long. For example, a 39-character full address
                        // becomes its first 22 characters followed by three dots.
                        return formattedIPv6.Substring(0, 22) + "...";
                    }
                    return formattedIPv6;
                    
                // IPv4 addresses, domain names and anything unrecognized are shown exactly as
                // entered.
                case AddressType.IPv4:
                    // IPv4地址直接显示
                    return target;
                    
                case AddressType.Domain:
                    // 域名地址直接显示
                    return target;
                    
                default:
                    // 未知类型直接显示
                    return target;
            }
        }
        
        /// <summary>
        /// 更新状态显示
        /// </summary>
        private void UpdateStatusDisplay(PingResult result)
        {
            // Matches the row colours: green status and latency on success; red on failure, with
            // the latency reset to --.
            if (result.Success)
            {
                _statusLabel.Text = "连接成功";
                _statusLabel.ForeColor = Color.FromArgb(0, 150, 0);
                _latencyLabel.Text = $"延迟: {result.Latency}ms";
                _latencyLabel.ForeColor = Color.FromArgb(0, 150, 0);
            }
            else
            {
                _statusLabel.Text = "连接失败";
                _statusLabel.ForeColor = Color.Red;
                _latencyLabel.Text = "延迟: -- ms";
                _latencyLabel.ForeColor = Color.Red;
            }
        }
        
        /// <summary>
        /// 验证输入
        /// </summary>
        private bool ValidateInput()
        {
            // A blank target stops the start before any other check, and focus returns to the box.
            if (string.IsNullOrWhiteSpace(_ipTextBox.Text))
            {
                MessageBox.Show("请输入IP地址或域名", "输入错误",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _ipTextBox.Focus();
                return false;
            }
            
            // 处理URL输入
            var input = _ipTextBox.Text.Trim();
            var processedInput = ProcessUrlInput(input);
            
            // 如果处理后的输入与原输入不同，更新文本框
            if (processedInput != input)
            {
                // The stripped host is written back because PerformSinglePing reads the target
                // from the text box, not from this method.
                _ipTextBox.Text = processedInput;
            }
            
            // 验证端口
            if (_pingTypeComboBox.SelectedIndex == 1) // TCP连接类型需要端口
            {
                // Checked only in TCP mode. TryParse fails for non-numbers and for values outside
                // int, and the range test rejects 0, negatives and values above 65535.
                if (!int.TryParse(_portTextBox.Text, out int port) || port < 1 || port > 65535)
                {
                    MessageBox.Show("请输入有效的端口号 (1-65535)", "输入错误",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _portTextBox.Focus();
                    return false;
                }
            }
            
            return true;
        }
        
        /// <summary>
        /// 处理URL输入，支持多种格式
        /// </summary>
        private string ProcessUrlInput(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;
            
            // 去除首尾空格
            input = input.Trim();
            
            // 处理URL格式
            if (input.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                input = input.Substring(7); // 移除 "http://"
            }
            else if (input.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                input = input.Substring(8); // 移除 "https://"
            }
            else if (input.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
            {
                input = input.Substring(6); // 移除 "ftp://"
            }
            
            // 移除路径部分（只保留主机名）
            var pathIndex = input.IndexOf('/');
            if (pathIndex > 0)
            {
                input = input.Substring(0, pathIndex);
            }
            
            // 移除查询参数
            var queryIndex = input.IndexOf('?');
            // The query and anchor cuts matter only when no slash came first: host?x=1 and
            // host#top both become host.
            if (queryIndex > 0)
            {
                input = input.Substring(0, queryIndex);
            }
            
            // 移除锚点
            var anchorIndex = input.IndexOf('#');
            if (anchorIndex > 0)
            {
                input = input.Substring(0, anchorIndex);
            }
            
            // Only one scheme prefix is removed, and a colon is never touched, so host:8080 is
            // returned with its port suffix still attached.
            return input;
        }
        
        /// <summary>
        /// 更新按钮状态
        /// </summary>
        private void UpdateButtonStates()
        {
            // Start is allowed only for a nonblank target and, in TCP mode, a port from 1 to
            // 65535, and never while a run is active.
            bool hasInput = !string.IsNullOrWhiteSpace(_ipTextBox.Text);
            
            // 验证端口输入（仅在TCP连接模式时需要）
            if (_pingTypeComboBox.SelectedIndex == 1)
            {
                hasInput &= int.TryParse(_portTextBox.Text, out int port) &&
                           port >= 1 && port <= 65535;
            }
            
            _pingButton.Enabled = hasInput && !_isPinging;
            _stopButton.Enabled = _isPinging;
            // The button text shows that a run is active while the button itself is disabled.
            _pingButton.Text = _isPinging ? "Ping中..." : "开始Ping";
        }
        
        /// <summary>
        /// 检查系统兼容性
        /// </summary>
        private void CheckSystemCompatibility()
        {
            // Any failure in the version or network lookups is caught and shown in the status
            // label, so it does not stop the form from opening.
            try
            {
                // 检查Windows版本
                var version = Utils.SystemInfoHelper.GetWindowsVersion();
                var versionName = Utils.SystemInfoHelper.GetWindowsVersionName();
                
                // 检查网络可用性
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    _statusLabel.Text = "警告: 网络不可用";
                    _statusLabel.ForeColor = Color.Orange;
                }
                
                // 根据操作系统版本显示兼容性信息
                if (Utils.WindowsVersionHelper.IsWindows7OrLater())
                {
                    _statusLabel.Text = $"系统: {versionName} - 就绪";
                }
                else
                {
                    _statusLabel.Text = $"系统: {versionName} - 兼容模式";
                    _statusLabel.ForeColor = Color.Orange;
                }
            }
            catch (Exception ex)
            {
                _statusLabel.Text = $"系统检查失败: {ex.Message}";
                _statusLabel.ForeColor = Color.Red;
            }
        }
        
        /// <summary>
        /// 清理资源
        /// </summary>
        private void Cleanup()
        {
            // 按顺序清理资源，避免在清理过程中出现异常影响其他清理操作
            try
            {
                // The timer is stopped before it is disposed, so no further Tick starts a ping
                // during teardown.
                _continuousPingTimer?.Stop();
                _continuousPingTimer?.Dispose();
                _continuousPingTimer = null;
            }
            catch (Exception)
            {
                // 静默处理清理异常
            }
            
            try
            {
                // Cancelling before disposing lets pending pings see a cancelled token and drop
                // their results instead of invoking onto the closing form.
                if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
                {
                    _cancellationTokenSource.Cancel();
                }
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }
            catch (Exception)
            {
                // 静默处理清理异常
            }
            
            try
            {
                // The engine is released last, after the timer can no longer start a new ping.
                _pingEngine?.Dispose();
                _pingEngine = null;
            }
            catch (Exception)
            {
                // 静默处理清理异常
            }
        }
        
        /// <summary>
        /// 提取网络检测相关的系统图标
        /// </summary>
        private Icon ExtractNetworkIcon()
        {
            try
            {
                // 尝试从shell32.dll提取网络相关图标
                string shell32Path = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\shell32.dll";
                // ExtractIcon returns IntPtr.Zero when it finds no icon at that index. That case
                // and any exception both fall through to the default application icon.
                IntPtr hIcon = ExtractIcon(IntPtr.Zero, shell32Path, 9); // 网络图标
                
                if (hIcon != IntPtr.Zero)
                {
                    return IconHelper.FromExtractedHandle(hIcon);
                }
            }
            catch
            {
                // 忽略提取错误
            }

            // 备选方案：使用系统默认图标
            return SystemIcons.Application;
        }
    }
}
