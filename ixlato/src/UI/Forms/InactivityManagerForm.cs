/*
 * Tool window for configuring and controlling inactivity monitoring. It creates its own
 * InactivityManager and reads and writes the settings object returned by
 * InactivityConfig.Instance. It shows the manager's state through UpdateUI, which runs once at
 * construction, on each StatusChanged event, and every second from a timer that starts only after
 * a successful start. Settings flow from the config into the controls in LoadConfiguration and
 * back in SaveConfiguration, while the background-mode and notification checkboxes write through
 * at once. At closing and disposal the background-mode checkbox decides whether monitoring stops
 * and the manager is disposed, or whether it keeps running with only this form's handlers
 * detached.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using _ixlato.Core.Abstract;
using _ixlato.Core.Managers;
using _ixlato.Core.Configuration;
using _ixlato.Utils;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 无动作时管理窗体
    /// </summary>
    public class InactivityManagerForm : BaseToolForm
    {
        /// <summary>
        /// Created per form instance in InitializeManager; disposed with the form unless it is
        /// still running in background mode when Dispose runs.
        /// </summary>
        private InactivityManager _inactivityManager;
        /// <summary>
        /// Settings object obtained from InactivityConfig.Instance; the checkbox handlers, Reset
        /// and Save all change this same object in memory.
        /// </summary>
        private InactivityConfig _config;
        /// <summary>
        /// A WinForms timer, so Tick runs on the UI thread and can touch controls directly; it is
        /// started only after StartMonitoring succeeds.
        /// </summary>
        private System.Windows.Forms.Timer _statusUpdateTimer;

        // 界面控件
        private System.Windows.Forms.GroupBox _settingsGroupBox;
        /// <summary>
        /// Read again at closing and in Dispose to decide whether monitoring outlives the form.
        /// </summary>
        private System.Windows.Forms.CheckBox _backgroundModeCheckBox;
        private System.Windows.Forms.NumericUpDown _timeoutNumericUpDown;
        private System.Windows.Forms.ComboBox _actionComboBox;
        private System.Windows.Forms.CheckBox _forceActionCheckBox;
        private System.Windows.Forms.NumericUpDown _checkIntervalNumericUpDown;
        private System.Windows.Forms.CheckBox _showNotificationCheckBox;
        /// <summary>
        /// Range 1 to 3600; it is filled from config.NotificationMinutes and written back to it as
        /// an int, and is enabled only while the show-notification box is checked.
        /// </summary>
        private System.Windows.Forms.NumericUpDown _notificationMinutesNumericUpDown;

        private System.Windows.Forms.GroupBox _statusGroupBox;
        private System.Windows.Forms.Label _statusLabel;
        private System.Windows.Forms.Label _lastActivityLabel;
        private System.Windows.Forms.Label _inactivityDurationLabel;
        private System.Windows.Forms.ProgressBar _inactivityProgressBar;

        private System.Windows.Forms.GroupBox _controlGroupBox;
        private System.Windows.Forms.Button _startButton;
        private System.Windows.Forms.Button _stopButton;
        private System.Windows.Forms.Button _resetButton;
        private System.Windows.Forms.Button _saveButton;
        private System.Windows.Forms.Button _cancelButton;

        // Windows API
        [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr ExtractIcon(IntPtr hInst, string lpszExeFileName, int nIconIndex);

        /// <summary>
        /// 构造函数
        /// </summary>
        public InactivityManagerForm()
        {
            // Order matters: the manager and config must exist before LoadConfiguration reads
            // _config, the handlers are attached before loading so the checkbox CheckedChanged
            // handlers run while values are set, and UpdateUI needs the manager.
            InitializeComponent();
            InitializeManager();
            SetupEventHandlers();
            LoadConfiguration();
            UpdateUI();

            // 初始化通知管理器
            NotificationManager.Initialize();
        }

        /// <summary>
        /// 获取工具名称（实现抽象方法）
        /// </summary>
        protected override string GetToolName()
        {
            return "无动作时";
        }

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // 窗体属性
            this.Text = "无动作时管理";
            this.Size = new Size(500, 600);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;

            // 设置警告图标
            try
            {
                this.Icon = ExtractWarningIcon();
            }
            catch
            {
                this.Icon = SystemIcons.Warning;
            }

            // 创建控件
            CreateControls();

            // 设置布局
            SetupLayout();

            this.ResumeLayout(false);
        }

        /// <summary>
        /// 创建控件
        /// </summary>
        private void CreateControls()
        {
            // 设置组
            this._settingsGroupBox = new System.Windows.Forms.GroupBox
            {
                Text = "设置",
                Location = new Point(20, 20),
                Size = new Size(450, 310),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            // 后台运行
            this._backgroundModeCheckBox = new System.Windows.Forms.CheckBox
            {
                Text = "后台运行（关闭界面后仍可使用）",
                Location = new Point(20, 30),
                Size = new Size(250, 23),
                Font = new Font("Microsoft YaHei", 9F)
            };

            // 超时时间
            this._timeoutNumericUpDown = new System.Windows.Forms.NumericUpDown
            {
                Location = new Point(20, 70),
                Size = new Size(100, 23),
                Minimum = 1,
                Maximum = 1440,
                Value = 30,
                Font = new Font("Microsoft YaHei", 9F)
            };
            var timeoutLabel = new System.Windows.Forms.Label
            {
                Text = "超时时间（分钟）：",
                Location = new Point(130, 73),
                Size = new Size(120, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            // 动作类型
            this._actionComboBox = new System.Windows.Forms.ComboBox
            {
                Location = new Point(20, 110),
                Size = new Size(200, 23),
                DropDownStyle = ComboBoxStyle.DropDownList,
                Font = new Font("Microsoft YaHei", 9F)
            };
            var actionLabel = new System.Windows.Forms.Label
            {
                Text = "执行动作：",
                Location = new Point(230, 113),
                Size = new Size(80, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            // 强制执行动作
            this._forceActionCheckBox = new System.Windows.Forms.CheckBox
            {
                Text = "强制执行动作",
                Location = new Point(20, 150),
                Size = new Size(150, 23),
                Font = new Font("Microsoft YaHei", 9F)
            };

            // 检查间隔
            this._checkIntervalNumericUpDown = new System.Windows.Forms.NumericUpDown
            {
                Location = new Point(20, 190),
                Size = new Size(100, 23),
                Minimum = 1,
                Maximum = 300,
                Value = 5,
                Font = new Font("Microsoft YaHei", 9F)
            };
            var intervalLabel = new System.Windows.Forms.Label
            {
                Text = "检查间隔（秒）：",
                Location = new Point(130, 193),
                Size = new Size(120, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            // 显示通知
            this._showNotificationCheckBox = new System.Windows.Forms.CheckBox
            {
                Text = "显示通知",
                Location = new Point(20, 230),
                Size = new Size(100, 23),
                Font = new Font("Microsoft YaHei", 9F)
            };
            this._notificationMinutesNumericUpDown = new System.Windows.Forms.NumericUpDown
            {
                Location = new Point(130, 230),
                Size = new Size(80, 23),
                Minimum = 1,
                Maximum = 3600,
                Value = 60,
                Font = new Font("Microsoft YaHei", 9F)
            };
            var notificationLabel = new System.Windows.Forms.Label
            {
                Text = "剩余秒数通知",
                Location = new Point(220, 233),
                Size = new Size(100, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            this._settingsGroupBox.Controls.AddRange(new Control[]
            {
                this._backgroundModeCheckBox,
                this._timeoutNumericUpDown,
                timeoutLabel,
                this._actionComboBox,
                actionLabel,
                this._forceActionCheckBox,
                this._checkIntervalNumericUpDown,
                intervalLabel,
                this._showNotificationCheckBox,
                this._notificationMinutesNumericUpDown,
                notificationLabel
            });

            // 状态组
            this._statusGroupBox = new System.Windows.Forms.GroupBox
            {
                Text = "状态",
                Location = new Point(20, 320),
                Size = new Size(450, 120),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            this._statusLabel = new System.Windows.Forms.Label
            {
                Text = "状态：未启动",
                Location = new Point(20, 30),
                Size = new Size(200, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            this._lastActivityLabel = new System.Windows.Forms.Label
            {
                Text = "最后活动：--",
                Location = new Point(20, 55),
                Size = new Size(200, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            this._inactivityDurationLabel = new System.Windows.Forms.Label
            {
                Text = "无活动时间：--",
                Location = new Point(20, 80),
                Size = new Size(200, 20),
                Font = new Font("Microsoft YaHei", 9F)
            };

            // Keeps the default Minimum 0 and Maximum 100, which is why UpdateUI clamps its
            // percentage to 100.
            this._inactivityProgressBar = new System.Windows.Forms.ProgressBar
            {
                Location = new Point(20, 105),
                Size = new Size(410, 10),
                Style = ProgressBarStyle.Continuous
            };

            this._statusGroupBox.Controls.AddRange(new Control[]
            {
                this._statusLabel,
                this._lastActivityLabel,
                this._inactivityDurationLabel,
                this._inactivityProgressBar
            });

            // 控制组
            this._controlGroupBox = new System.Windows.Forms.GroupBox
            {
                Text = "控制",
                Location = new Point(20, 460),
                Size = new Size(450, 80),
                Font = new Font("Microsoft YaHei", 9F, FontStyle.Bold)
            };

            this._startButton = new System.Windows.Forms.Button
            {
                Text = "启动",
                Location = new Point(20, 30),
                Size = new Size(80, 30),
                Font = new Font("Microsoft YaHei", 9F),
                BackColor = Color.LightGreen
            };

            this._stopButton = new System.Windows.Forms.Button
            {
                Text = "停止",
                Location = new Point(110, 30),
                Size = new Size(80, 30),
                Font = new Font("Microsoft YaHei", 9F),
                BackColor = Color.LightCoral,
                Enabled = false
            };

            this._resetButton = new System.Windows.Forms.Button
            {
                Text = "重置",
                Location = new Point(200, 30),
                Size = new Size(80, 30),
                Font = new Font("Microsoft YaHei", 9F),
                BackColor = Color.LightYellow
            };

            this._saveButton = new System.Windows.Forms.Button
            {
                Text = "保存",
                Location = new Point(290, 30),
                Size = new Size(80, 30),
                Font = new Font("Microsoft YaHei", 9F),
                BackColor = Color.LightBlue
            };

            // When the form is shown with ShowDialog, clicking sets the form's DialogResult and
            // closes it; no click handler is attached to this button.
            this._cancelButton = new System.Windows.Forms.Button
            {
                Text = "取消",
                Location = new Point(380, 30),
                Size = new Size(80, 30),
                Font = new Font("Microsoft YaHei", 9F),
                DialogResult = DialogResult.Cancel
            };

            this._controlGroupBox.Controls.AddRange(new Control[]
            {
                this._startButton,
                this._stopButton,
                this._resetButton,
                this._saveButton,
                this._cancelButton
            });

            // 添加到窗体
            this.Controls.AddRange(new Control[]
            {
                this._settingsGroupBox,
                this._statusGroupBox,
                this._controlGroupBox
            });
        }

        /// <summary>
        /// 设置布局
        /// </summary>
        private void SetupLayout()
        {
            // 设置Tab顺序
            this._backgroundModeCheckBox.TabIndex = 0;
            // TabIndex orders controls only within their own parent, so these values set the order
            // inside each group box, and the group boxes' own order decides movement between them.
            this._timeoutNumericUpDown.TabIndex = 1;
            this._actionComboBox.TabIndex = 2;
            this._forceActionCheckBox.TabIndex = 3;
            this._checkIntervalNumericUpDown.TabIndex = 4;
            this._showNotificationCheckBox.TabIndex = 5;
            this._notificationMinutesNumericUpDown.TabIndex = 6;
            this._startButton.TabIndex = 7;
            this._stopButton.TabIndex = 8;
            this._resetButton.TabIndex = 9;
            this._saveButton.TabIndex = 10;
            this._cancelButton.TabIndex = 11;
        }

        /// <summary>
        /// 初始化管理器
        /// </summary>
        private void InitializeManager()
        {
            // If anything here throws, the error is shown and construction continues with any
            // field not yet assigned left null.
            try
            {
                this._inactivityManager = new InactivityManager();
                this._config = InactivityConfig.Instance;

                // 订阅事件
                this._inactivityManager.StatusChanged += OnStatusChanged;
                // The manager may raise these from another thread, which is why both handlers
                // marshal through Invoke.
                this._inactivityManager.ActionExecuted += OnActionExecuted;

                // 初始化状态更新定时器
                this._statusUpdateTimer = new System.Windows.Forms.Timer
                {
                    Interval = 1000 // 每秒更新一次状态
                };
                this._statusUpdateTimer.Tick += OnStatusUpdateTimerTick;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"初始化管理器失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 设置事件处理程序
        /// </summary>
        private void SetupEventHandlers()
        {
            this._startButton.Click += OnStartButtonClick;
            this._stopButton.Click += OnStopButtonClick;
            this._resetButton.Click += OnResetButtonClick;
            this._saveButton.Click += OnSaveButtonClick;
            this._backgroundModeCheckBox.CheckedChanged += OnBackgroundModeCheckBoxChanged;
            this._showNotificationCheckBox.CheckedChanged += OnShowNotificationCheckBoxChanged;
            // FormClosing runs before Dispose; both consult the background-mode checkbox at that
            // moment.
            this.FormClosing += OnFormClosing;
        }

        /// <summary>
        /// 加载配置
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                // 加载动作类型
                this._actionComboBox.Items.Clear();
                // Every enum value except None becomes an ActionTypeItem, listed in the order
                // Enum.GetValues returns; clearing first lets Reset call this again without
                // duplicate entries.
                foreach (InactivityActionExecutor.InactivityActionType actionType in Enum.GetValues(typeof(InactivityActionExecutor.InactivityActionType)))
                {
                    if (actionType != InactivityActionExecutor.InactivityActionType.None)
                    {
                        this._actionComboBox.Items.Add(new ActionTypeItem(actionType));
                    }
                }

                // 加载配置值
                this._backgroundModeCheckBox.Checked = this._config.BackgroundMode;
                // The NumericUpDown Value setter throws ArgumentOutOfRangeException outside
                // Minimum..Maximum (1..1440 here), which skips the remaining assignments and lands
                // in the catch below.
                this._timeoutNumericUpDown.Value = this._config.TimeoutMinutes;
                this._forceActionCheckBox.Checked = this._config.ForceAction;
                this._checkIntervalNumericUpDown.Value = this._config.CheckIntervalSeconds;
                this._showNotificationCheckBox.Checked = this._config.ShowNotification;
                this._notificationMinutesNumericUpDown.Value = this._config.NotificationMinutes;

                // 设置动作类型选择
                for (int i = 0; i < this._actionComboBox.Items.Count; i++)
                {
                    var item = (ActionTypeItem)this._actionComboBox.Items[i];
                    // Matching is by enum value, not by display text.
                    if (item.ActionType == this._config.ActionType)
                    {
                        this._actionComboBox.SelectedIndex = i;
                        break;
                    }
                }

                // 如果没有找到匹配的项，选择第一个
                if (this._actionComboBox.SelectedIndex == -1 && this._actionComboBox.Items.Count > 0)
                {
                    // Falls back to the first listed action when the configured one is None or not
                    // in the list; the config is not changed until a save.
                    this._actionComboBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"加载配置失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 更新UI
        /// </summary>
        private void UpdateUI()
        {
            try
            {
                // Reads a status snapshot from the manager; apart from the notification checkbox
                // at the end, the settings controls are not consulted.
                var status = this._inactivityManager.GetStatusInfo();

                // 更新状态显示
                if (status.IsRunning)
                {
                    // Start and Stop are enabled opposite each other from IsRunning, so only the
                    // applicable action can be clicked.
                    this._statusLabel.Text = "状态：运行中";
                    this._statusLabel.ForeColor = Color.Green;
                    this._startButton.Enabled = false;
                    this._stopButton.Enabled = true;
                }
                else
                {
                    this._statusLabel.Text = "状态：已停止";
                    this._statusLabel.ForeColor = Color.Red;
                    this._startButton.Enabled = true;
                    this._stopButton.Enabled = false;
                }
 
                this._lastActivityLabel.Text = $"最后活动：{status.LastActivityTime:yyyy-MM-dd HH:mm:ss}";
                // TotalMinutes is shown with one decimal, so 90 seconds reads as 1.5.
                this._inactivityDurationLabel.Text = $"无活动时间：{status.InactivityDuration.TotalMinutes:F1}分钟";

                // 更新进度条
                if (status.TimeoutMinutes > 0)
                {
                    // Example: 12 of 30 minutes gives (12/30)*100 = 40, and 45 of 30 gives 150,
                    // which is clamped to 100. The int cast truncates, so 29.9 of 30 gives 99.
                    var progress = Math.Min(100, (int)((status.InactivityDuration.TotalMinutes / status.TimeoutMinutes) * 100));
                    this._inactivityProgressBar.Value = progress;
                }
                else
                {
                    // A timeout of zero or less cannot give a ratio, so the bar is reset instead
                    // of dividing.
                    this._inactivityProgressBar.Value = 0;
                }

                // 更新控件状态
                this._notificationMinutesNumericUpDown.Enabled = this._showNotificationCheckBox.Checked;
            }
            catch (Exception ex)
            {
                // Errors are only logged because this runs every second from the timer, where a
                // message box would repeat.
                LogManager.LogError("更新UI失败", ex);
            }
        }

        /// <summary>
        /// 启动按钮点击
        /// </summary>
        private void OnStartButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The timer starts only on success; after a failed start the labels change only
                // through StatusChanged events.
                var result = this._inactivityManager.StartMonitoring();
                if (result.IsSuccess)
                {
                    this._statusUpdateTimer.Start();
                    MessageBox.Show("监控已启动", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show($"启动失败：{result.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"启动监控失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 停止按钮点击
        /// </summary>
        private void OnStopButtonClick(object sender, EventArgs e)
        {
            try
            {
                var result = this._inactivityManager.StopMonitoring();
                if (result.IsSuccess)
                {
                    // With the timer stopped, the labels keep their last values unless a
                    // StatusChanged event refreshes them.
                    this._statusUpdateTimer.Stop();
                    MessageBox.Show("监控已停止", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show($"停止失败：{result.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"停止监控失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 重置按钮点击
        /// </summary>
        private void OnResetButtonClick(object sender, EventArgs e)
        {
            try
            {
                var result = MessageBox.Show("确定要重置所有设置为默认值吗？", "确认重置", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    // ResetToDefault changes the config object; LoadConfiguration then rebuilds
                    // the action list and copies the defaults into the controls, and UpdateUI
                    // refreshes status and the seconds box's enabled state.
                    this._config.ResetToDefault();
                    LoadConfiguration();
                    UpdateUI();
                    MessageBox.Show("设置已重置为默认值", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"重置设置失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 保存按钮点击
        /// </summary>
        private void OnSaveButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The success box appears only when SaveConfiguration returns true; a failed
                // validation has already shown its own error.
                if (SaveConfiguration())
                    MessageBox.Show("配置已保存", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"保存配置失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 后台运行复选框改变
        /// </summary>
        private void OnBackgroundModeCheckBoxChanged(object sender, EventArgs e)
        {
            // Updates the config object immediately, outside the Save path.
            _config.BackgroundMode = this._backgroundModeCheckBox.Checked;
        }

        /// <summary>
        /// 显示通知复选框改变
        /// </summary>
        private void OnShowNotificationCheckBoxChanged(object sender, EventArgs e)
        {
            // Applies the same rule as UpdateUI: the seconds box is usable only while
            // notifications are on.
            this._notificationMinutesNumericUpDown.Enabled = this._showNotificationCheckBox.Checked;
            _config.ShowNotification = this._showNotificationCheckBox.Checked;
        }

        /// <summary>
        /// 窗体关闭事件
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // 如果后台模式未启用，停止监控
                if (!this._backgroundModeCheckBox.Checked && this._inactivityManager.IsRunning)
                {
                    // With background mode off, closing ends monitoring; with it on, the manager
                    // keeps running and Dispose later only detaches this form's handlers.
                    this._inactivityManager.StopMonitoring();
                    this._statusUpdateTimer.Stop();
                }

                // 关闭通知管理器（后台模式下监控继续，通知也保留）
                if (!this._backgroundModeCheckBox.Checked)
                {
                    // Pairs with NotificationManager.Initialize in the constructor.
                    NotificationManager.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("窗体关闭事件处理失败", ex);
            }
        }

        /// <summary>
        /// 状态更新定时器触发
        /// </summary>
        private void OnStatusUpdateTimerTick(object sender, EventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// 状态改变事件处理
        /// </summary>
        private void OnStatusChanged(object sender, InactivityStatusChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                // Invoke is synchronous, so the raising thread waits until UpdateUI finishes on
                // the UI thread; the re-entered call then takes the else branch.
                Invoke(new Action(() => OnStatusChanged(sender, e)));
            }
            else
            {
                UpdateUI();
            }
        }

        /// <summary>
        /// 动作执行事件处理
        /// </summary>
        private void OnActionExecuted(object sender, InactivityActionExecutedEventArgs e)
        {
            if (InvokeRequired)
            {
                // Because Invoke waits for the delegate, the thread that raised the event stays
                // blocked until the user dismisses the message box below.
                Invoke(new Action(() => OnActionExecuted(sender, e)));
            }
            else
            {
                var actionName = InactivityActionExecutor.GetActionDisplayName(e.ActionType);
                if (e.Result.IsSuccess)
                {
                    MessageBox.Show($"无活动动作执行成功：{actionName}", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show($"无活动动作执行失败：{actionName}\n错误：{e.Result.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// 保存配置到文件
        /// </summary>
        private bool SaveConfiguration()
        {
            try
            {
                // 更新配置对象
                this._config.BackgroundMode = this._backgroundModeCheckBox.Checked;
                // All values are copied into the config before validation, so a rejected set stays
                // in the in-memory config even though its SaveConfiguration is not called.
                this._config.TimeoutMinutes = (int)this._timeoutNumericUpDown.Value;
                this._config.ForceAction = this._forceActionCheckBox.Checked;
                this._config.CheckIntervalSeconds = (int)this._checkIntervalNumericUpDown.Value;
                this._config.ShowNotification = this._showNotificationCheckBox.Checked;
                this._config.NotificationMinutes = (int)this._notificationMinutesNumericUpDown.Value;

                // 获取选中的动作类型
                var selectedAction = this._actionComboBox.SelectedItem as ActionTypeItem;
                // With no selection, the config keeps its previous ActionType.
                if (selectedAction != null)
                {
                    this._config.ActionType = selectedAction.ActionType;
                }

                // 验证配置
                var validationResult = this._config.ValidateConfiguration();
                if (!validationResult.IsValid)
                {
                    MessageBox.Show($"配置验证失败：{validationResult.GetErrorMessage()}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Returning false tells OnSaveButtonClick to skip its success box.
                    return false;
                }

                // 保存配置
                this._config.SaveConfiguration();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including from validation or the file save, is rethrown with the
                // original as InnerException, and OnSaveButtonClick catches it.
                throw new Exception($"保存配置失败：{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 清理资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // The timer is stopped first so no Tick calls UpdateUI while the manager is
                    // being disposed.
                    this._statusUpdateTimer?.Stop();
                    this._statusUpdateTimer?.Dispose();
                    // In background mode a running monitor outlives the form: only the form's
                    // handlers are removed. Otherwise the manager is disposed with the form.
                    if (this._backgroundModeCheckBox?.Checked == true && this._inactivityManager?.IsRunning == true)
                    {
                        // Detaching stops the still-running manager from calling back into this
                        // disposed form through its events.
                        this._inactivityManager.StatusChanged -= OnStatusChanged;
                        this._inactivityManager.ActionExecuted -= OnActionExecuted;
                    }
                    else
                    {
                        // Covers both background mode off and a stopped manager; the
                        // null-conditional allows for InitializeManager having failed.
                        this._inactivityManager?.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogError("清理资源失败", ex);
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 提取Windows系统警告图标
        /// </summary>
        private Icon ExtractWarningIcon()
        {
            try
            {
                // 尝试从shell32.dll提取警告图标（索引47）
                string shell32Path = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\shell32.dll";
                // A zero handle, or any exception, falls through to SystemIcons.Warning.
                IntPtr hIcon = ExtractIcon(IntPtr.Zero, shell32Path, 47);
                if (hIcon != IntPtr.Zero)
                {
                    // The raw handle goes to IconHelper.FromExtractedHandle, which builds the
                    // returned Icon.
                    return IconHelper.FromExtractedHandle(hIcon);
                }
            }
            catch
            {
                // 静默失败，返回默认图标
            }

            // 返回系统默认警告图标
            return SystemIcons.Warning;
        }
    }

    /// <summary>
    /// 动作类型项
    /// </summary>
    public class ActionTypeItem
    {
        /// <summary>
        /// The enum value LoadConfiguration matches against the config and SaveConfiguration writes
        /// back from the selected item.
        /// </summary>
        public InactivityActionExecutor.InactivityActionType ActionType { get; }
        public string DisplayName { get; }
        public string Description { get; }

        public ActionTypeItem(InactivityActionExecutor.InactivityActionType actionType)
        {
            this.ActionType = actionType;
            // The display text and description are fetched once, at construction, from
            // InactivityActionExecutor.
            this.DisplayName = InactivityActionExecutor.GetActionDisplayName(actionType);
            this.Description = InactivityActionExecutor.GetActionDescription(actionType);
        }

        public override string ToString()
        {
            // ComboBox shows each item's ToString, so the action list displays DisplayName.
            return this.DisplayName;
        }
    }
}
