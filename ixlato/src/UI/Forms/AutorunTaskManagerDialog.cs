/*
 * Two Windows Forms dialogs for viewing and editing scheduled tasks held by the shared manager
 * returned from AutorunTaskManager.Instance. The list dialog builds one row per task and rebuilds
 * the whole list whenever the manager raises TaskChanged. Its buttons either call the manager
 * directly or open the edit dialog. The edit dialog fills in or builds a ShutdownAutorunTask,
 * checks the name, and exposes the result through its Task property only when it closes with OK.
 * The list dialog subscribes to TaskChanged at setup and must unsubscribe on close, because the
 * manager outlives the form.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.Core.Interfaces;

namespace _ixlato.UI.Forms
{
    // 自动任务管理对话框
    public class AutorunTaskManagerDialog : Form
    {
        /// <summary>
        /// Each row's Tag holds the IAutorunTask it shows, and every handler below casts the
        /// selected row's Tag back to IAutorunTask.
        /// </summary>
        private ListView _taskListView;
        private Button _addButton, _editButton, _deleteButton;
        private Button _enableButton, _disableButton;
        private Button _closeButton;
        private Label _statusLabel;
        /// <summary>
        /// Assigned in SetupEventHandlers rather than in a field initializer, so LoadTasks and
        /// UpdateStatus work only after that method has run.
        /// </summary>
        private AutorunTaskManager _taskManager;

        public AutorunTaskManagerDialog()
        {
            // The order matters: InitializeUI creates the controls that SetupEventHandlers
            // attaches to, and SetupEventHandlers sets _taskManager, which LoadTasks reads.
            InitializeComponent();
            InitializeUI();
            SetupEventHandlers();
            LoadTasks();
        }

        /// <summary>
        /// Sets only window-level properties and the icon from the form's resources; all child
        /// controls are created in InitializeUI.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutorunTaskManagerDialog));

            this.SuspendLayout();
            // 
            // AutorunTaskManagerDialog
            // 
            this.ClientSize = new System.Drawing.Size(684, 461);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "AutorunTaskManagerDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "自动任务管理";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Positions are fixed pixel coordinates. The anchors let the list stretch with the form
        /// while the button panel, status label and close button stay pinned to the right or bottom
        /// edge.
        /// </summary>
        private void InitializeUI()
        {
            // 任务列表
            _taskListView = new ListView
            {
                Location = new Point(12, 12),
                Size = new Size(560, 380),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            // The column order must match the order of SubItems added in LoadTasks: name, tool,
            // time, status, description.
            _taskListView.Columns.Add("任务名称", 150);
            _taskListView.Columns.Add("工具", 100);
            _taskListView.Columns.Add("执行时间", 80);
            _taskListView.Columns.Add("状态", 60);
            _taskListView.Columns.Add("描述", 170);

            // 操作按钮
            var buttonPanel = new Panel
            {
                Location = new Point(590, 12),
                Size = new Size(90, 380),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right
            };

            // Add is the only action that needs no selection, so it is the only one enabled from
            // the start.
            _addButton = new Button
            {
                Location = new Point(5, 10),
                Size = new Size(80, 30),
                Text = "添加任务",
                BackColor = Color.LightGreen
            };

            // Edit, delete, enable and disable start disabled; TaskListView_SelectedIndexChanged
            // turns them on when a row is selected.
            _editButton = new Button
            {
                Location = new Point(5, 50),
                Size = new Size(80, 30),
                Text = "编辑任务",
                Enabled = false
            };

            _deleteButton = new Button
            {
                Location = new Point(5, 90),
                Size = new Size(80, 30),
                Text = "删除任务",
                Enabled = false,
                BackColor = Color.LightCoral
            };

            _enableButton = new Button
            {
                Location = new Point(5, 140),
                Size = new Size(80, 30),
                Text = "启用任务",
                Enabled = false
            };

            _disableButton = new Button
            {
                Location = new Point(5, 180),
                Size = new Size(80, 30),
                Text = "禁用任务",
                Enabled = false
            };

            // These buttons are children of the panel, so their Location values are relative to
            // the panel, not the form.
            buttonPanel.Controls.AddRange(new Control[]
            {
                _addButton, _editButton, _deleteButton,
                _enableButton, _disableButton
            });

            // 状态标签
            _statusLabel = new Label
            {
                Location = new Point(12, 405),
                Size = new Size(500, 20),
                Text = "就绪",
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            // 关闭按钮
            _closeButton = new Button
            {
                Location = new Point(605, 430),
                Size = new Size(75, 25),
                Text = "关闭",
                DialogResult = DialogResult.Cancel,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };

            Controls.AddRange(new Control[] { _taskListView, buttonPanel, _statusLabel, _closeButton });
        }

        private void SetupEventHandlers()
        {
            // Selection changes drive which action buttons are enabled.
            _taskListView.SelectedIndexChanged += TaskListView_SelectedIndexChanged;
            _taskListView.DoubleClick += TaskListView_DoubleClick;
            
            _addButton.Click += AddButton_Click;
            _editButton.Click += EditButton_Click;
            _deleteButton.Click += DeleteButton_Click;
            _enableButton.Click += EnableButton_Click;
            _disableButton.Click += DisableButton_Click;
            
            _closeButton.Click += CloseButton_Click;

            // 监听任务管理器的变化
            _taskManager = AutorunTaskManager.Instance;
            // None of the button handlers refreshes the list itself. They rely on the manager
            // raising TaskChanged after a change, which leads to a full LoadTasks.
            _taskManager.TaskChanged += TaskManager_TaskChanged;
        }

        /// <summary>
        /// Clears and rebuilds every row from the manager's current tasks; the previous selection
        /// is not restored.
        /// </summary>
        private void LoadTasks()
        {
            _taskListView.Items.Clear();

            foreach (var task in _taskManager.Tasks)
            {
                var item = new ListViewItem(task.Name);
                item.SubItems.Add(task.ToolName);
                // Shows only hours and minutes with two digits each, so an ExecutionTime of
                // 7:05:30 appears as "07:05".
                item.SubItems.Add($"{task.ExecutionTime.Hours:D2}:{task.ExecutionTime.Minutes:D2}");
                item.SubItems.Add(task.IsEnabled ? "启用" : "禁用");
                item.SubItems.Add(task.Description);
                // The row keeps a reference to the task object itself, not a copy of its fields.
                item.Tag = task;

                // 根据任务状态设置颜色
                if (!task.IsEnabled)
                {
                    // The disabled check comes first, so a disabled shutdown task is shown gray,
                    // not red.
                    item.ForeColor = Color.Gray;
                }
                else if (task.ToolName == "自动关机")
                {
                    // The tool name is compared with the same literal the edit dialog puts in its
                    // tool combo box.
                    item.ForeColor = Color.Red;
                }

                _taskListView.Items.Add(item);
            }

            // Replaces whatever status text a button handler set earlier with the task counts in
            // black.
            UpdateStatus();
        }

        private void TaskListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is false, so at most one row is selected and index 0 is that row.
            bool hasSelection = _taskListView.SelectedItems.Count > 0;
            
            _editButton.Enabled = hasSelection;
            _deleteButton.Enabled = hasSelection;
            
            if (hasSelection)
            {
                var task = (IAutorunTask)_taskListView.SelectedItems[0].Tag;
                // Only the button that would change the task's state is enabled: an enabled task
                // offers Disable, a disabled one offers Enable.
                _enableButton.Enabled = !task.IsEnabled;
                _disableButton.Enabled = task.IsEnabled;
            }
            else
            {
                _enableButton.Enabled = false;
                _disableButton.Enabled = false;
            }
        }

        private void TaskListView_DoubleClick(object sender, EventArgs e)
        {
            if (_taskListView.SelectedItems.Count > 0)
            {
                // Double-click reuses the edit path, which checks the selection again itself.
                EditButton_Click(sender, e);
            }
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Create mode: dialog.Task is null until the user confirms with OK.
                var dialog = new AutorunTaskEditDialog();
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The task already carries a new GUID Id assigned by the edit dialog.
                    _taskManager.AddTask(dialog.Task);
                    _statusLabel.Text = "任务添加成功";
                    _statusLabel.ForeColor = Color.Green;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"添加任务失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _statusLabel.Text = "添加任务失败";
                _statusLabel.ForeColor = Color.Red;
            }
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            if (_taskListView.SelectedItems.Count == 0) return;

            try
            {
                var task = (IAutorunTask)_taskListView.SelectedItems[0].Tag;
                // For a ShutdownAutorunTask, the edit dialog writes changes into this same object,
                // so the row's Tag changes before UpdateTask is called.
                var dialog = new AutorunTaskEditDialog(task);
                
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _taskManager.UpdateTask(dialog.Task);
                    _statusLabel.Text = "任务更新成功";
                    _statusLabel.ForeColor = Color.Green;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"编辑任务失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _statusLabel.Text = "编辑任务失败";
                _statusLabel.ForeColor = Color.Red;
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (_taskListView.SelectedItems.Count == 0) return;

            try
            {
                var task = (IAutorunTask)_taskListView.SelectedItems[0].Tag;
                // The task is removed only if the user answers Yes; No leaves everything
                // unchanged.
                var result = MessageBox.Show($"确定要删除任务\"{task.Name}\"吗？",
                    "确认删除", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    // Removal is by Id, so the manager looks the task up itself rather than using
                    // this object reference.
                    _taskManager.RemoveTask(task.Id);
                    _statusLabel.Text = "任务删除成功";
                    _statusLabel.ForeColor = Color.Green;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"删除任务失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _statusLabel.Text = "删除任务失败";
                _statusLabel.ForeColor = Color.Red;
            }
        }

        private void EnableButton_Click(object sender, EventArgs e)
        {
            if (_taskListView.SelectedItems.Count == 0) return;

            try
            {
                var task = (IAutorunTask)_taskListView.SelectedItems[0].Tag;
                // Enable and disable go through the manager by Id instead of setting IsEnabled on
                // the row's task object.
                _taskManager.SetTaskEnabled(task.Id, true);
                _statusLabel.Text = "任务已启用";
                _statusLabel.ForeColor = Color.Green;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"启用任务失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _statusLabel.Text = "启用任务失败";
                _statusLabel.ForeColor = Color.Red;
            }
        }

        private void DisableButton_Click(object sender, EventArgs e)
        {
            if (_taskListView.SelectedItems.Count == 0) return;

            try
            {
                var task = (IAutorunTask)_taskListView.SelectedItems[0].Tag;
                _taskManager.SetTaskEnabled(task.Id, false);
                _statusLabel.Text = "任务已禁用";
                _statusLabel.ForeColor = Color.Green;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"禁用任务失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _statusLabel.Text = "禁用任务失败";
                _statusLabel.ForeColor = Color.Red;
            }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            // Setting Cancel here means the caller of ShowDialog sees Cancel whether the user
            // clicks Close or the button's own DialogResult closes the form.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// TaskChanged may be raised from a thread other than the UI thread. Invoke runs LoadTasks
        /// on the UI thread and waits for it to finish, because touching controls from another
        /// thread is not allowed.
        /// </summary>
        private void TaskManager_TaskChanged(object sender, AutorunTaskChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => LoadTasks()));
            }
            else
            {
                LoadTasks();
            }
        }

        /// <summary>
        /// Counts over the manager's list, not over the rows shown. For example, 3 tasks with 2
        /// enabled give "共 3 个任务，2 个已启用".
        /// </summary>
        private void UpdateStatus()
        {
            var enabledCount = _taskManager.Tasks.Count(t => t.IsEnabled);
            var totalCount = _taskManager.Tasks.Count;
            
            _statusLabel.Text = $"共 {totalCount} 个任务，{enabledCount} 个已启用";
            _statusLabel.ForeColor = Color.Black;
        }

        /// <summary>
        /// Unsubscribing matters because the shared manager would otherwise keep a reference to
        /// this closed form and keep calling LoadTasks on disposed controls.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_taskManager != null)
            {
                _taskManager.TaskChanged -= TaskManager_TaskChanged;
            }
            
            base.OnFormClosed(e);
        }
    }

    // 自动任务编辑对话框
    public class AutorunTaskEditDialog : Form
    {
        /// <summary>
        /// Holds a single entry, "自动关机", which OkButton_Click and UpdateTaskName compare against by
        /// string.
        /// </summary>
        private ComboBox _toolComboBox;
        private TextBox _nameTextBox;
        private TextBox _descriptionTextBox;
        private DateTimePicker _timePicker;
        private CheckBox _enabledCheckBox;
        private Panel _taskOptionsPanel;
        private RadioButton _shutdownRadio, _restartRadio;
        private Button _okButton, _cancelButton;
        /// <summary>
        /// Set before InitializeComponent in both constructors, because the window title is chosen
        /// from it.
        /// </summary>
        private bool _isEditMode;

        /// <summary>
        /// In edit mode this starts as the passed-in task; in create mode it stays null until
        /// OkButton_Click builds a task.
        /// </summary>
        public IAutorunTask Task { get; private set; }

        public AutorunTaskEditDialog() // 新建模式
        {
            _isEditMode = false;
            InitializeComponent();
            InitializeUI();
            SetupEventHandlers();
        }

        /// <summary>
        /// LoadTask runs after the change handlers are attached, so filling the time and the
        /// operation radios fires UpdateTaskName. That method leaves the fields alone once the name
        /// box is non-empty, but for a task with an empty Name it overwrites both the name and the
        /// description.
        /// </summary>
        public AutorunTaskEditDialog(IAutorunTask task) // 编辑模式
        {
            _isEditMode = true;
            Task = task;
            InitializeComponent();
            InitializeUI();
            SetupEventHandlers();
            LoadTask(task);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            Text = _isEditMode ? "编辑自动任务" : "新建自动任务";
            Size = new Size(450, 400);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;

            this.ResumeLayout(false);
        }

        private void InitializeUI()
        {
            // 工具选择
            var toolLabel = new Label
            {
                Location = new Point(20, 20),
                Size = new Size(80, 20),
                Text = "选择工具："
            };

            _toolComboBox = new ComboBox
            {
                Location = new Point(100, 18),
                Size = new Size(150, 22),
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            _toolComboBox.Items.Add("自动关机");
            // Selecting index 0 here happens before SetupEventHandlers, so it does not trigger
            // UpdateTaskName. In create mode the name box therefore starts empty until the tool,
            // time or operation changes.
            _toolComboBox.SelectedIndex = 0;

            // 任务名称
            var nameLabel = new Label
            {
                Location = new Point(20, 60),
                Size = new Size(80, 20),
                Text = "任务名称："
            };

            _nameTextBox = new TextBox
            {
                Location = new Point(100, 58),
                Size = new Size(300, 22)
            };

            // 任务描述
            var descLabel = new Label
            {
                Location = new Point(20, 100),
                Size = new Size(80, 20),
                Text = "任务描述："
            };

            _descriptionTextBox = new TextBox
            {
                Location = new Point(100, 98),
                Size = new Size(300, 22)
            };

            // 执行时间
            var timeLabel = new Label
            {
                Location = new Point(20, 140),
                Size = new Size(80, 20),
                Text = "执行时间："
            };

            // Today plus 23 hours gives 23:00. This is also set before the handlers are attached,
            // so it does not generate a name.
            _timePicker = new DateTimePicker
            {
                Location = new Point(100, 138),
                Size = new Size(100, 22),
                Format = DateTimePickerFormat.Time,
                ShowUpDown = true,
                Value = DateTime.Today.AddHours(23) // 默认23:00
            };

            _enabledCheckBox = new CheckBox
            {
                Location = new Point(100, 180),
                Size = new Size(100, 20),
                Text = "启用任务",
                Checked = true
            };

            // 任务特定选项面板
            _taskOptionsPanel = new Panel
            {
                Location = new Point(20, 220),
                Size = new Size(390, 100),
                BorderStyle = BorderStyle.FixedSingle
            };

            // The radio buttons are placed inside _taskOptionsPanel, so they form their own
            // mutually exclusive group.
            InitializeTaskOptions();

            _okButton = new Button
            {
                Location = new Point(245, 330),
                Size = new Size(75, 25),
                Text = "确定"
            };

            // Cancel closes the dialog through its DialogResult without running any validation. OK
            // has no DialogResult and closes only from OkButton_Click.
            _cancelButton = new Button
            {
                Location = new Point(325, 330),
                Size = new Size(75, 25),
                Text = "取消",
                DialogResult = DialogResult.Cancel
            };

            Controls.AddRange(new Control[]
            {
                toolLabel, _toolComboBox,
                nameLabel, _nameTextBox,
                descLabel, _descriptionTextBox,
                timeLabel, _timePicker,
                _enabledCheckBox,
                _taskOptionsPanel,
                _okButton, _cancelButton
            });
        }

        private void InitializeTaskOptions()
        {
            var optionsLabel = new Label
            {
                Location = new Point(10, 10),
                Size = new Size(100, 20),
                Text = "操作类型："
            };

            _shutdownRadio = new RadioButton
            {
                Location = new Point(10, 35),
                Size = new Size(60, 20),
                Text = "关机",
                Checked = true
            };

            _restartRadio = new RadioButton
            {
                Location = new Point(80, 35),
                Size = new Size(60, 20),
                Text = "重启"
            };

            _taskOptionsPanel.Controls.AddRange(new Control[]
            {
                optionsLabel, _shutdownRadio, _restartRadio
            });
        }

        private void SetupEventHandlers()
        {
            _toolComboBox.SelectedIndexChanged += ToolComboBox_SelectedIndexChanged;
            _timePicker.ValueChanged += TimePicker_ValueChanged;
            // Switching between the radios raises CheckedChanged on both, so UpdateTaskName runs
            // twice and writes the same text each time.
            _shutdownRadio.CheckedChanged += TaskOption_Changed;
            _restartRadio.CheckedChanged += TaskOption_Changed;
            _okButton.Click += OkButton_Click;
        }

        private void ToolComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateTaskName();
        }

        private void TimePicker_ValueChanged(object sender, EventArgs e)
        {
            UpdateTaskName();
        }

        private void TaskOption_Changed(object sender, EventArgs e)
        {
            UpdateTaskName();
        }

        /// <summary>
        /// In create mode this always overwrites the name and description, including text the user
        /// typed. In edit mode it only fills them when the name is empty. For example, 07:30 with
        /// restart selected gives "每日07:30重启" and "每日07:30自动重启系统".
        /// </summary>
        private void UpdateTaskName()
        {
            if (_isEditMode && !string.IsNullOrEmpty(_nameTextBox.Text))
                return; // 编辑模式下不自动更新名称

            string toolName = _toolComboBox.SelectedItem.ToString();
            TimeSpan time = _timePicker.Value.TimeOfDay;

            if (toolName == "自动关机")
            {
                string action = _restartRadio.Checked ? "重启" : "关机";
                _nameTextBox.Text = $"每日{time.Hours:D2}:{time.Minutes:D2}{action}";
                _descriptionTextBox.Text = $"每日{time.Hours:D2}:{time.Minutes:D2}自动{action}系统";
            }
        }

        private void LoadTask(IAutorunTask task)
        {
            _toolComboBox.SelectedItem = task.ToolName;
            _nameTextBox.Text = task.Name;
            _descriptionTextBox.Text = task.Description;
            // The stored time of day is added to today's date so the picker can show it; only
            // TimeOfDay is read back when saving.
            _timePicker.Value = DateTime.Today.Add(task.ExecutionTime);
            _enabledCheckBox.Checked = task.IsEnabled;

            // Only shutdown tasks set the radios; other task types keep the default "关机" choice.
            if (task is ShutdownAutorunTask shutdownTask)
            {
                _shutdownRadio.Checked = !shutdownTask.IsRestart;
                _restartRadio.Checked = shutdownTask.IsRestart;
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // 验证输入
                if (string.IsNullOrEmpty(_nameTextBox.Text.Trim()))
                {
                    // The name is trimmed before the check, so a name of spaces only is rejected
                    // like an empty one.
                    MessageBox.Show("请输入任务名称", "输入错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _nameTextBox.Focus();
                    return;
                }

                // 检查任务名称是否重复
                string taskName = _nameTextBox.Text.Trim();
                var taskManager = AutorunTaskManager.Instance;
                // In edit mode the task's own Id is excluded, so keeping the current name is not
                // treated as a duplicate. In create mode every existing task counts.
                string excludeId = _isEditMode && Task != null ? Task.Id : null;
                
                if (taskManager.IsTaskNameDuplicate(taskName, excludeId))
                {
                    MessageBox.Show($"任务名称 '{taskName}' 已存在，请使用不同的名称", 
                        "名称重复", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _nameTextBox.Focus();
                    _nameTextBox.SelectAll();
                    return;
                }

                // 创建或更新任务
                string toolName = _toolComboBox.SelectedItem.ToString();
                TimeSpan executionTime = _timePicker.Value.TimeOfDay;

                if (toolName == "自动关机")
                {
                    ShutdownAutorunTask task;
                    // Editing an existing shutdown task modifies the same object the list row
                    // holds. Any other case builds a new task with a fresh GUID string as its Id.
                    if (_isEditMode && Task is ShutdownAutorunTask existingTask)
                    {
                        task = existingTask;
                    }
                    else
                    {
                        task = new ShutdownAutorunTask();
                        task.Id = Guid.NewGuid().ToString();
                    }

                    task.Name = taskName;
                    task.Description = _descriptionTextBox.Text.Trim();
                    task.ExecutionTime = executionTime;
                    task.IsEnabled = _enabledCheckBox.Checked;
                    // IsRestart comes from the restart radio, so any state other than restart
                    // selected is stored as shutdown.
                    task.IsRestart = _restartRadio.Checked;

                    // Task is replaced only for the "自动关机" tool. For any other tool it keeps its
                    // earlier value, which is null in create mode.
                    Task = task;
                }

                // A null Task or one whose ValidateConfiguration returns false keeps the dialog
                // open, so the caller never receives it.
                if (Task == null || !Task.ValidateConfiguration())
                {
                    MessageBox.Show("任务配置无效，请检查输入", "配置错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The result is set only here, so every early return above keeps the dialog open.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // An exception while building or validating also leaves the dialog open with no
                // result set.
                MessageBox.Show($"保存任务失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
