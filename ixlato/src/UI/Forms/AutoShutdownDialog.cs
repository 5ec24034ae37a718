/*
 * Builds a fixed-size dialog where the user can ask for a shutdown or restart, either after a
 * number of minutes or at a chosen date and time, and can cancel a pending request. The
 * constructor sets up the window, then builds the controls, then wires the click handlers, which
 * need those controls to exist. Each action handler reads the control values and passes them to
 * AutoShutdownTool. It then reports the returned Success and Message in the status label and in a
 * message box. Exceptions thrown inside a handler are caught and reported the same way, so the
 * dialog stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Tools.UtilityTools;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 自动关机窗体
    /// </summary>
    public class AutoShutdownDialog : BaseToolForm
    {
        private TabControl _tabControl;
        private TabPage _delayTabPage;
        private TabPage _scheduledTabPage;
        private NumericUpDown _delayMinutesUpDown;
        private RadioButton _delayShutdownRadio;
        private RadioButton _delayRestartRadio;
        private Button _delayExecuteButton;
        private DateTimePicker _scheduledDatePicker;
        private DateTimePicker _scheduledTimePicker;
        private RadioButton _scheduledShutdownRadio;
        private RadioButton _scheduledRestartRadio;
        private Button _scheduledExecuteButton;
        private Button _cancelTaskButton;
        private Button _closeButton;
        /// <summary>
        /// Shared by all three action handlers. Each click overwrites both its text and its colour,
        /// so it only ever shows the latest outcome.
        /// </summary>
        private Label _statusLabel;

        /// <summary>
        /// The order matters: InitializeUI assigns the control fields, and SetupEventHandlers would
        /// throw a NullReferenceException if it ran before them.
        /// </summary>
        public AutoShutdownDialog()
        {
            InitializeComponent();
            InitializeUI();
            SetupEventHandlers();
        }
        
        /// <summary>
        /// Overrides the base form's abstract hook with this tool's display name.
        /// </summary>
        protected override string GetToolName()
        {
            return "自动关机";
        }

        /// <summary>
        /// Sets only window-level properties. The icon is read from this type's resource file under
        /// the "$this.Icon" key. SuspendLayout and ResumeLayout(false) batch the property changes
        /// into one layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoShutdownDialog));
            SuspendLayout();
            ClientSize = new System.Drawing.Size(434, 341);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AutoShutdownDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "自动关机设置";
            ResumeLayout(false);
        }

        private void InitializeUI()
        {
            // Must be created before the two tab initializers run, because each of them adds its
            // page to this control.
            _tabControl = new TabControl
            {
                Location = new Point(12, 12),
                Size = new Size(410, 280),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            // Pages are added in this order, so the delay tab comes first and is the one shown
            // when the dialog opens.
            InitializeDelayTab();
            InitializeScheduledTab();

            _statusLabel = new Label
            {
                Location = new Point(12, 300),
                Size = new Size(410, 20),
                Text = "请选择关机方式并设置参数",
                ForeColor = Color.Blue,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            // Unlike the execute buttons, this sits outside the tabs, so it is reachable whichever
            // tab is active.
            _cancelTaskButton = new Button
            {
                Location = new Point(12, 325),
                Size = new Size(100, 25),
                Text = "取消关机任务",
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };

            // Setting DialogResult on the button lets it close the form when the dialog is shown
            // modally. The click handler covers the modeless case as well.
            _closeButton = new Button
            {
                Location = new Point(347, 325),
                Size = new Size(75, 25),
                Text = "关闭",
                DialogResult = DialogResult.Cancel,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };

            // The bottom-anchored controls stay aligned with the form's lower edge, while the tab
            // control stretches on all four sides.
            Controls.AddRange(new Control[] { _tabControl, _statusLabel, _cancelTaskButton, _closeButton });

            // 设置默认值
            _delayMinutesUpDown.Value = 10;
            // This default overwrites whatever the date picker held, so it must run after
            // InitializeScheduledTab has created the picker.
            // The date and the time picker both come from thirty minutes from now, so near
            // midnight the default moves to tomorrow instead of an early time today.
            _scheduledDatePicker.Value = DateTime.Now.AddMinutes(30).Date;
            // Only the TimeOfDay part of this picker is read later, so its date part has no effect
            // on the scheduled moment.
            _scheduledTimePicker.Value = DateTime.Now.AddMinutes(30);
        }

        private void InitializeDelayTab()
        {
            _delayTabPage = new TabPage("延时关机");

            var delayLabel = new Label
            {
                Location = new Point(20, 30),
                Size = new Size(80, 20),
                Text = "延时时间："
            };

            // Allows 0 to 1440 minutes, which is one day. The value 0 selects the immediate,
            // confirmed branch in DelayExecuteButton_Click.
            _delayMinutesUpDown = new NumericUpDown
            {
                Location = new Point(100, 28),
                Size = new Size(80, 22),
                Minimum = 0,
                Maximum = 1440, // 24小时
                Value = 10
            };

            var minutesLabel = new Label
            {
                Location = new Point(190, 30),
                Size = new Size(30, 20),
                Text = "分钟"
            };
            
            // Drawn at 8 points in the form's font family, so it reads as a smaller hint beside
            // the minutes field.
            var zeroHintLabel = new Label
            {
                Location = new Point(230, 30),
                Size = new Size(120, 20),
                Text = "（0分钟=立即执行）",
                ForeColor = Color.Gray,
                Font = new Font(Font.FontFamily, 8)
            };

            var delayTypeGroup = new GroupBox
            {
                Location = new Point(20, 70),
                Size = new Size(350, 60),
                Text = "操作类型"
            };

            // Each tab keeps its radio pair in its own GroupBox. Radio buttons only exclude each
            // other within one container, so choosing restart on one tab leaves the other tab's
            // choice unchanged.
            _delayShutdownRadio = new RadioButton
            {
                Location = new Point(20, 25),
                Size = new Size(60, 20),
                Text = "关机",
                Checked = true
            };

            _delayRestartRadio = new RadioButton
            {
                Location = new Point(100, 25),
                Size = new Size(60, 20),
                Text = "重启"
            };

            delayTypeGroup.Controls.AddRange(new Control[] { _delayShutdownRadio, _delayRestartRadio });

            _delayExecuteButton = new Button
            {
                Location = new Point(20, 170),
                Size = new Size(100, 30),
                Text = "开始执行",
                BackColor = Color.LightGreen
            };

            _delayTabPage.Controls.AddRange(new Control[] { delayLabel, _delayMinutesUpDown, minutesLabel, zeroHintLabel, delayTypeGroup, _delayExecuteButton });
            _tabControl.TabPages.Add(_delayTabPage);
        }

        private void InitializeScheduledTab()
        {
            _scheduledTabPage = new TabPage("定时关机");

            var scheduledInfoLabel = new Label
            {
                Location = new Point(20, 20),
                Size = new Size(350, 40),
                Text = "设置单次定时关机/重启任务\n（每日循环任务请在（设置→软件设置）中配置）",
                ForeColor = Color.Blue
            };

            var scheduledDateLabel = new Label
            {
                Location = new Point(20, 80),
                Size = new Size(60, 20),
                Text = "日期："
            };

            _scheduledDatePicker = new DateTimePicker
            {
                Location = new Point(80, 78),
                Size = new Size(120, 22),
                Format = DateTimePickerFormat.Short
            };

            var scheduledTimeLabel = new Label
            {
                Location = new Point(220, 80),
                Size = new Size(60, 20),
                Text = "时间："
            };

            // ShowUpDown replaces the drop-down calendar with a spin control, so this picker edits
            // only the time, matching its Time format.
            _scheduledTimePicker = new DateTimePicker
            {
                Location = new Point(280, 78),
                Size = new Size(90, 22),
                Format = DateTimePickerFormat.Time,
                ShowUpDown = true
            };

            var scheduledTypeGroup = new GroupBox
            {
                Location = new Point(20, 120),
                Size = new Size(350, 60),
                Text = "操作类型"
            };

            _scheduledShutdownRadio = new RadioButton
            {
                Location = new Point(20, 25),
                Size = new Size(60, 20),
                Text = "关机",
                Checked = true
            };

            _scheduledRestartRadio = new RadioButton
            {
                Location = new Point(100, 25),
                Size = new Size(60, 20),
                Text = "重启"
            };

            scheduledTypeGroup.Controls.AddRange(new Control[] { _scheduledShutdownRadio, _scheduledRestartRadio });

            _scheduledExecuteButton = new Button
            {
                Location = new Point(20, 200),
                Size = new Size(100, 30),
                Text = "开始执行",
                BackColor = Color.LightGreen
            };

            _scheduledTabPage.Controls.AddRange(new Control[] 
            { 
                scheduledInfoLabel, scheduledDateLabel, _scheduledDatePicker, 
                scheduledTimeLabel, _scheduledTimePicker, scheduledTypeGroup, _scheduledExecuteButton 
            });
            _tabControl.TabPages.Add(_scheduledTabPage);
        }

        /// <summary>
        /// Runs once from the constructor. Calling it again would subscribe each handler a second
        /// time, and every click would then run that handler twice.
        /// </summary>
        private void SetupEventHandlers()
        {
            _delayExecuteButton.Click += DelayExecuteButton_Click;
            _scheduledExecuteButton.Click += ScheduledExecuteButton_Click;
            _cancelTaskButton.Click += CancelTaskButton_Click;
            _closeButton.Click += CloseButton_Click;
        }

        private void DelayExecuteButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Value is a decimal. The range of 0 to 1440 always fits in an int.
                int minutes = (int)_delayMinutesUpDown.Value;
                bool isRestart = _delayRestartRadio.Checked;

                // 特殊处理：0 分钟表示立即关机/重启
                if (minutes == 0)
                {
                    // Only a zero delay asks for confirmation first. If the user answers No, the
                    // method returns without calling the tool or changing the status label.
                    string operationName = isRestart ? "重启" : "关机";
                    var confirmResult = MessageBox.Show($"确定要立即{operationName}系统吗？", 
                        $"确认{operationName}", 
                        MessageBoxButtons.YesNo, 
                        MessageBoxIcon.Warning);
                    
                    if (confirmResult == DialogResult.Yes)
                    {
                        var immediateResult = AutoShutdownTool.ExecuteDelayShutdown(0, isRestart, false);
                        if (immediateResult.Success)
                        {
                            // Success here is shown in red rather than green, as a warning that
                            // the machine is about to go down.
                            _statusLabel.Text = $"系统即将{operationName}";
                            _statusLabel.ForeColor = Color.Red;
                        }
                        else
                        {
                            _statusLabel.Text = immediateResult.Message;
                            _statusLabel.ForeColor = Color.Red;
                            MessageBox.Show($"执行失败：{immediateResult.Message}", "错误", 
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    // Returning here keeps the zero case from falling through into the normal
                    // delayed call below.
                    return;
                }

                // 正常延时处理
                var result = AutoShutdownTool.ExecuteDelayShutdown(minutes, isRestart, false);

                // Delays above zero are passed straight to the tool with no confirmation. On
                // success, the tool's own message goes to the label, and a separate dialog repeats
                // the minutes and operation to the user.
                if (result.Success)
                {
                    _statusLabel.Text = result.Message;
                    _statusLabel.ForeColor = Color.Green;
                    
                    string operation = isRestart ? "重启" : "关机";
                    MessageBox.Show(
                        $"已成功设置 {minutes} 分钟后{operation}！\n\n如需取消，请点击（取消关机任务)按钮。", 
                        "设置成功", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Information);
                }
                else
                {
                    _statusLabel.Text = result.Message;
                    _statusLabel.ForeColor = Color.Red;
                    MessageBox.Show($"设置失败：{result.Message}", "错误", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                _statusLabel.Text = $"操作失败：{ex.Message}";
                _statusLabel.ForeColor = Color.Red;
                MessageBox.Show($"操作失败：{ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ScheduledExecuteButton_Click(object sender, EventArgs e)
        {
            try
            {
                bool isRestart = _scheduledRestartRadio.Checked;
                
                // 获取选定的日期和时间
                var selectedDate = _scheduledDatePicker.Value.Date;
                // The moment is assembled from two pickers: the date picker supplies a midnight
                // date, and the time picker supplies only its time of day.
                var selectedTime = _scheduledTimePicker.Value.TimeOfDay;
                // For example, a date part at 00:00 plus a TimeOfDay of 23:15:00 yields 23:15 on
                // that same date. Seconds from the time picker are carried into the result.
                var scheduledDateTime = selectedDate.Add(selectedTime);

                // This handler does no check that the moment lies in the future. Any such rule is
                // up to the tool, and whatever it decides is reported through Success and Message.
                var result = AutoShutdownTool.ExecuteScheduledShutdown(scheduledDateTime, isRestart, false);

                if (result.Success)
                {
                    _statusLabel.Text = result.Message;
                    _statusLabel.ForeColor = Color.Green;
                    
                    string operation = isRestart ? "重启" : "关机";
                    // The confirmation shows the combined moment to the second, so the user sees
                    // exactly what was passed to the tool.
                    MessageBox.Show(
                        $"已成功设置在 {scheduledDateTime:yyyy-MM-dd HH:mm:ss} {operation}！\n\n如需取消，请点击（取消关机任务）按钮。",
                        "设置成功", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Information);
                }
                else
                {
                    _statusLabel.Text = result.Message;
                    _statusLabel.ForeColor = Color.Red;
                    MessageBox.Show($"设置失败：{result.Message}", "错误", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                _statusLabel.Text = $"操作失败：{ex.Message}";
                _statusLabel.ForeColor = Color.Red;
                MessageBox.Show($"操作失败：{ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void CancelTaskButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Does not depend on what this dialog scheduled earlier. It simply calls the tool
                // and reports whatever that call returns.
                var result = AutoShutdownTool.CancelShutdown();

                if (result.Success)
                {
                    _statusLabel.Text = result.Message;
                    _statusLabel.ForeColor = Color.Green;
                    // The success box shows a fixed text, while the label shows the tool's
                    // message, so the two can differ.
                    MessageBox.Show("已成功取消关机任务！", "取消成功", 
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    _statusLabel.Text = result.Message;
                    _statusLabel.ForeColor = Color.Red;
                    MessageBox.Show($"取消失败：{result.Message}", "错误", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                _statusLabel.Text = $"操作失败：{ex.Message}";
                _statusLabel.ForeColor = Color.Red;
                MessageBox.Show($"操作失败：{ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sets the result before closing, so code that opened the dialog with ShowDialog receives
        /// Cancel however the form was shown.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
