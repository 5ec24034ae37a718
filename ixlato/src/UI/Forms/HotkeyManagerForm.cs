/*
 * Hosts a Windows Forms window that lists the bindings held by the shared GlobalHotkeyManager
 * instance and lets the user add, edit, delete, enable and disable them. Every change goes through
 * the manager, and on success the whole list is rebuilt from the manager's HotkeyBindings. Each
 * row carries its HotkeyBinding in Tag, so the selection handlers can read it back. A
 * background-mode flag is read from and written to an XML settings file. The manager is switched
 * on when the window opens and, if that flag is off, switched off as the window closes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using _ixlato.Core.Configuration;
using _ixlato.Core.Models;
using _ixlato.Core.Managers;
using _ixlato.Utils;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 快捷键绑定管理窗口
    /// </summary>
    public class HotkeyManagerForm : Core.Abstract.BaseToolForm
    {
        /// <summary>
        /// Shared singleton taken in the constructor; the form reads and edits its bindings and
        /// toggles its IsEnabled flag but never replaces it.
        /// </summary>
        private readonly GlobalHotkeyManager _hotkeyManager;
        
        #region 控件
        
        private ListView _hotkeyListView;
        private Button _addButton;
        private Button _editButton;
        private Button _deleteButton;
        private Button _enableButton;
        private Button _disableButton;
        private CheckBox _enableBackgroundCheckBox;
        private Label _statusLabel;
        private Panel _detailsPanel;
        private Label _detailsLabel;
        
        /// <summary>
        /// Win32 shell32 ExtractIcon returns an icon handle for the given file and index; a zero
        /// handle means no icon was obtained.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr ExtractIcon(IntPtr hInst, string lpszExeFileName, int nIconIndex);
        

        #endregion

        #region 构造函数

        /// <summary>
        /// InitializeComponent must run first because LoadHotkeyBindings fills the list view it
        /// creates. UpdateUI runs last because it reads the checkbox, the selection and the details
        /// label that the earlier steps set up.
        /// </summary>
        public HotkeyManagerForm()
        {
            _hotkeyManager = GlobalHotkeyManager.Instance;
            InitializeComponent();
            LoadHotkeyBindings();
            
            // 确保快捷键管理器启用
            _hotkeyManager.IsEnabled = true;
            
            UpdateUI();
        }

        protected override string GetToolName()
        {
            return "快捷键绑定";
        }

        #endregion

        #region 界面初始化

        /// <summary>
        /// Runs inside SuspendLayout/ResumeLayout so the many control additions and size changes
        /// are not laid out one by one. If icon extraction throws, the window falls back to the
        /// default application icon.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            
            // 窗体设置
            this.Text = "快捷键绑定管理";
            this.Size = new Size(800, 600);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MinimumSize = new Size(600, 400);
            
            // 设置窗体图标 - 使用键盘图标
            try
            {
                this.Icon = ExtractKeyboardIcon();
            }
            catch
            {
                this.Icon = SystemIcons.Application;
            }
            
            // 创建控件
            CreateControls();
            SetupLayout();
            SetupEvents();
            
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Positions are fixed pixel values for the default size. SetupLayout later overrides the
        /// list width and the details panel position and size from the real client area. The
        /// checkbox's initial state comes from the settings file, read once here.
        /// </summary>
        private void CreateControls()
        {
            // 后台运行复选框
            _enableBackgroundCheckBox = new CheckBox
            {
                Text = "后台运行（关闭界面后仍可使用）",
                Location = new Point(20, 20),
                Size = new Size(250, 23),
                Checked = GetBackgroundModeSetting()
            };
            
            _statusLabel = new Label
            {
                Text = "状态：已禁用",
                Location = new Point(280, 23),
                Size = new Size(200, 23),
                ForeColor = Color.Gray
            };
            
            // 快捷键列表
            _hotkeyListView = new ListView
            {
                Location = new Point(20, 60),
                Size = new Size(560, 300),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false
            };
            
            // The column order must match the subitem order added in LoadHotkeyBindings: name,
            // trigger, target, status, created time.
            _hotkeyListView.Columns.Add("名称", 150);
            _hotkeyListView.Columns.Add("触发键", 120);
            _hotkeyListView.Columns.Add("目标键", 120);
            _hotkeyListView.Columns.Add("状态", 80);
            _hotkeyListView.Columns.Add("创建时间", 120);
            
            // 按钮
            _addButton = new Button
            {
                Text = "添加",
                Location = new Point(20, 380),
                Size = new Size(80, 30)
            };
            
            // Edit, delete, enable and disable start off because nothing is selected yet;
            // UpdateButtonStates turns them on as rows are chosen.
            _editButton = new Button
            {
                Text = "编辑",
                Location = new Point(110, 380),
                Size = new Size(80, 30),
                Enabled = false
            };
            
            _deleteButton = new Button
            {
                Text = "删除",
                Location = new Point(200, 380),
                Size = new Size(80, 30),
                Enabled = false
            };
            
            _enableButton = new Button
            {
                Text = "启用",
                Location = new Point(290, 380),
                Size = new Size(80, 30),
                Enabled = false
            };
            
            _disableButton = new Button
            {
                Text = "禁用",
                Location = new Point(380, 380),
                Size = new Size(80, 30),
                Enabled = false
            };
            
            // 详情面板
            _detailsPanel = new Panel
            {
                Location = new Point(20, 420),
                Size = new Size(660, 120),
                BorderStyle = BorderStyle.FixedSingle
            };
            
            _detailsLabel = new Label
            {
                Text = "详细信息",
                Location = new Point(10, 10),
                Size = new Size(640, 100),
                Font = new Font("Microsoft YaHei", 9F),
                ForeColor = Color.Blue
            };
            // The label sits inside the bordered panel, so its size is recomputed from the panel's
            // size in SetupLayout.
            _detailsPanel.Controls.Add(_detailsLabel);
            
            // 添加控件到窗体
            this.Controls.Add(_enableBackgroundCheckBox);
            this.Controls.Add(_statusLabel);
            this.Controls.Add(_hotkeyListView);
            this.Controls.Add(_addButton);
            this.Controls.Add(_editButton);
            this.Controls.Add(_deleteButton);
            this.Controls.Add(_enableButton);
            this.Controls.Add(_disableButton);
            this.Controls.Add(_detailsPanel);
        }

        /// <summary>
        /// Besides anchors, widths and the details panel position are recomputed from ClientSize on
        /// each call, which includes every Resize. For a 760 by 560 client area, the list becomes
        /// 720 wide and the panel moves to y 420 at 720 by 120. The label becomes 700 by 100,
        /// keeping 20-pixel margins.
        /// </summary>
        private void SetupLayout()
        {
            // 设置锚点以支持窗体大小调整
            _hotkeyListView.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _detailsPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _addButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            _editButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            _deleteButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            _enableButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            _disableButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            
            // 调整控件大小
            _hotkeyListView.Size = new Size(ClientSize.Width - 40, 300);
            _detailsPanel.Location = new Point(20, ClientSize.Height - 140);
            _detailsPanel.Size = new Size(ClientSize.Width - 40, 120);
            _detailsLabel.Size = new Size(_detailsPanel.Width - 20, _detailsPanel.Height - 20);
        }

        private void SetupEvents()
        {
            // Handlers are wired only after CreateControls has set the checkbox from the saved
            // setting, so that initial assignment does not trigger a save.
            _enableBackgroundCheckBox.CheckedChanged += OnEnableBackgroundCheckBoxCheckedChanged;
            _hotkeyListView.SelectedIndexChanged += OnHotkeyListViewSelectedIndexChanged;
            _hotkeyListView.DoubleClick += OnHotkeyListViewDoubleClick;
            
            _addButton.Click += OnAddButtonClick;
            _editButton.Click += OnEditButtonClick;
            _deleteButton.Click += OnDeleteButtonClick;
            _enableButton.Click += OnEnableButtonClick;
            _disableButton.Click += OnDisableButtonClick;
            
            this.Resize += OnFormResize;
            this.FormClosing += OnFormClosing;
        }

        #endregion

        #region 事件处理

        /// <summary>
        /// The checkbox only decides what OnFormClosing does. The manager is kept enabled here
        /// whatever the choice, and the setting is written to disk at once.
        /// </summary>
        private void OnEnableBackgroundCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // 保存设置
            SaveBackgroundModeSetting(_enableBackgroundCheckBox.Checked);
            
            // 始终保持快捷键管理器启用，以便窗体内快捷键正常工作
            _hotkeyManager.IsEnabled = true;
            
            UpdateStatusLabel();
        }
        
        /// <summary>
        /// With the box unchecked, the manager is turned off as the window closes, so bindings stop
        /// firing once the form is gone.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // 如果未启用后台运行，关闭窗体时禁用快捷键管理器
            if (!_enableBackgroundCheckBox.Checked)
            {
                _hotkeyManager.IsEnabled = false;
            }
        }

        /// <summary>
        /// Both the buttons and the details text depend on the selected row's binding, so both are
        /// refreshed on every selection change.
        /// </summary>
        private void OnHotkeyListViewSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();
            UpdateDetailsPanel();
        }

        private void OnHotkeyListViewDoubleClick(object sender, EventArgs e)
        {
            if (_hotkeyListView.SelectedItems.Count > 0)
            {
                EditSelectedHotkey();
            }
        }

        /// <summary>
        /// Unlike EditSelectedHotkey, this passes null instead of an existing binding, along with
        /// the manager's current bindings. A false return from AddHotkeyBinding is reported as a
        /// likely duplicate, and the list is then left unchanged.
        /// </summary>
        private void OnAddButtonClick(object sender, EventArgs e)
        {
            using (var dialog = new HotkeyEditDialog(null, _hotkeyManager.HotkeyBindings))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    var newBinding = dialog.HotkeyBinding;
                    if (_hotkeyManager.AddHotkeyBinding(newBinding))
                    {
                        LoadHotkeyBindings();
                        MessageBox.Show("快捷键绑定添加成功！", "成功", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("添加失败，可能存在重复的快捷键！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        private void OnEditButtonClick(object sender, EventArgs e)
        {
            EditSelectedHotkey();
        }

        /// <summary>
        /// Asks for confirmation with the binding's name. If RemoveHotkeyBinding returns false
        /// nothing is shown; the list is rebuilt only on success.
        /// </summary>
        private void OnDeleteButtonClick(object sender, EventArgs e)
        {
            if (_hotkeyListView.SelectedItems.Count > 0)
            {
                var item = _hotkeyListView.SelectedItems[0];
                var binding = (HotkeyBinding)item.Tag;
                
                var result = MessageBox.Show(
                    $"确定要删除快捷键绑定 \"{binding.Name}\" 吗？",
                    "确认删除",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);
                
                if (result == DialogResult.Yes)
                {
                    if (_hotkeyManager.RemoveHotkeyBinding(binding.Id))
                    {
                        LoadHotkeyBindings();
                        MessageBox.Show("快捷键绑定删除成功！", "成功", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
        }

        /// <summary>
        /// Works on the binding stored in the selected row's Tag. After a successful change the
        /// list is rebuilt, and the new rows start with no selection.
        /// </summary>
        private void OnEnableButtonClick(object sender, EventArgs e)
        {
            if (_hotkeyListView.SelectedItems.Count > 0)
            {
                var item = _hotkeyListView.SelectedItems[0];
                var binding = (HotkeyBinding)item.Tag;
                
                if (_hotkeyManager.SetHotkeyBindingEnabled(binding.Id, true))
                {
                    LoadHotkeyBindings();
                }
            }
        }

        private void OnDisableButtonClick(object sender, EventArgs e)
        {
            if (_hotkeyListView.SelectedItems.Count > 0)
            {
                var item = _hotkeyListView.SelectedItems[0];
                var binding = (HotkeyBinding)item.Tag;
                
                if (_hotkeyManager.SetHotkeyBindingEnabled(binding.Id, false))
                {
                    LoadHotkeyBindings();
                }
            }
        }

        /// <summary>
        /// Needed because SetupLayout sizes the list and details panel explicitly rather than
        /// relying only on anchors.
        /// </summary>
        private void OnFormResize(object sender, EventArgs e)
        {
            SetupLayout();
        }

        #endregion

        #region 数据操作

        /// <summary>
        /// Rebuilds every row from the manager instead of patching the changed one, so the view
        /// always mirrors the manager's current order and state. Each item's Tag holds the binding
        /// object that the handlers cast back.
        /// </summary>
        private void LoadHotkeyBindings()
        {
            _hotkeyListView.Items.Clear();
            
            foreach (var binding in _hotkeyManager.HotkeyBindings)
            {
                var item = new ListViewItem(binding.Name);
                item.SubItems.Add(binding.TriggerKeyDisplayText);
                item.SubItems.Add(binding.TargetKeyDisplayText);
                
                // 构建状态文本，包括是否强制使用
                string statusText = binding.IsEnabled ? "启用" : "禁用";
                if (binding.ForceUse)
                {
                    statusText += " (强制)";
                }
                item.SubItems.Add(statusText);
                
                item.SubItems.Add(binding.CreatedTime.ToString("yyyy-MM-dd HH:mm"));
                item.Tag = binding;
                
                // Disabled takes precedence over forced: a disabled forced binding is gray, only
                // enabled forced ones are orange, and others keep the default colour.
                if (!binding.IsEnabled)
                {
                    item.ForeColor = Color.Gray;
                }
                else if (binding.ForceUse)
                {
                    item.ForeColor = Color.Orange; // 强制使用的绑定用橙色显示
                }
                
                _hotkeyListView.Items.Add(item);
            }
        }

        /// <summary>
        /// All four buttons first follow whether a row is selected. Enable and disable are then
        /// made mutually exclusive from the binding's IsEnabled, so a disabled binding leaves
        /// Enable on and Disable off.
        /// </summary>
        private void UpdateButtonStates()
        {
            bool hasSelection = _hotkeyListView.SelectedItems.Count > 0;
            
            _editButton.Enabled = hasSelection;
            _deleteButton.Enabled = hasSelection;
            _enableButton.Enabled = hasSelection;
            _disableButton.Enabled = hasSelection;
            
            if (hasSelection)
            {
                var binding = (HotkeyBinding)_hotkeyListView.SelectedItems[0].Tag;
                _enableButton.Enabled = !binding.IsEnabled;
                _disableButton.Enabled = binding.IsEnabled;
            }
        }

        /// <summary>
        /// Reflects only the checkbox, not the manager's IsEnabled, which stays true while the
        /// window is open.
        /// </summary>
        private void UpdateStatusLabel()
        {
            if (_enableBackgroundCheckBox.Checked)
            {
                _statusLabel.Text = "状态：已启用（后台运行）";
                _statusLabel.ForeColor = Color.Green;
            }
            else
            {
                _statusLabel.Text = "状态：已禁用（仅界面内有效）";
                _statusLabel.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// Text bindings show their text content and other bindings show the target key. Timestamps
        /// here include seconds, unlike the list column.
        /// </summary>
        private void UpdateDetailsPanel()
        {
            if (_hotkeyListView.SelectedItems.Count > 0)
            {
                var binding = (HotkeyBinding)_hotkeyListView.SelectedItems[0].Tag;
                
                string details = $"名称：{binding.Name}\n";
                details += $"触发键：{binding.TriggerKeyDisplayText}\n";
                details += $"绑定类型：{(binding.IsTextBinding ? "文本填充" : "按键映射")}\n";
                
                if (binding.IsTextBinding)
                {
                    details += $"文本内容：{binding.TextContent}\n";
                }
                else
                {
                    details += $"目标键：{binding.TargetKeyDisplayText}\n";
                }
                
                details += $"状态：{(binding.IsEnabled ? "启用" : "禁用")}\n";
                details += $"创建时间：{binding.CreatedTime:yyyy-MM-dd HH:mm:ss}\n";
                details += $"修改时间：{binding.LastModifiedTime:yyyy-MM-dd HH:mm:ss}";
                
                _detailsLabel.Text = details;
            }
            else
            {
                _detailsLabel.Text = "请选择一个快捷键绑定查看详细信息";
            }
        }

        /// <summary>
        /// Shared by the Edit button and a double-click on a row. It opens the dialog on the
        /// selected binding together with all current bindings and hands the dialog's result to
        /// UpdateHotkeyBinding. A false return is reported as a possible duplicate and leaves the
        /// list as it was.
        /// </summary>
        private void EditSelectedHotkey()
        {
            if (_hotkeyListView.SelectedItems.Count > 0)
            {
                var item = _hotkeyListView.SelectedItems[0];
                var originalBinding = (HotkeyBinding)item.Tag;
                
                using (var dialog = new HotkeyEditDialog(originalBinding, _hotkeyManager.HotkeyBindings))
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        var updatedBinding = dialog.HotkeyBinding;
                        if (_hotkeyManager.UpdateHotkeyBinding(updatedBinding))
                        {
                            LoadHotkeyBindings();
                            MessageBox.Show("快捷键绑定更新成功！", "成功", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        else
                        {
                            MessageBox.Show("更新失败，可能存在重复的快捷键！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called once at construction to bring the status label, buttons and details text in line
        /// with the loaded state.
        /// </summary>
        private void UpdateUI()
        {
            UpdateStatusLabel();
            UpdateButtonStates();
            UpdateDetailsPanel();
        }
        
        /// <summary>
        /// 获取后台运行设置
        /// </summary>
        private bool GetBackgroundModeSetting()
        {
            // A missing file or element, unreadable XML, or text that bool.Parse rejects all end
            // in false. The XPath //BackgroundMode matches the first such element anywhere in the
            // document.
            try
            {
                string settingsFile = AppPaths.HotkeySettingsFile;
                if (File.Exists(settingsFile))
                {
                    var doc = new XmlDocument();
                    doc.Load(settingsFile);
                    var backgroundModeNode = doc.SelectSingleNode("//BackgroundMode");
                    if (backgroundModeNode != null)
                    {
                        return bool.Parse(backgroundModeNode.InnerText);
                    }
                }
            }
            catch { }
            
            return false; // 默认值
        }
        
        /// <summary>
        /// 保存后台运行设置
        /// </summary>
        private void SaveBackgroundModeSetting(bool enabled)
        {
            // Loads the existing file so other settings in it are kept, and creates a Settings
            // root only when the file is absent. Errors are swallowed, so a failed write leaves
            // the previous value on disk while the checkbox keeps the new one.
            try
            {
                // 确保数据目录存在
                AppPaths.EnsureDataDirectoryExists();
                
                string settingsFile = AppPaths.HotkeySettingsFile;
                var doc = new XmlDocument();
                
                // 加载现有文档或创建新文档
                if (File.Exists(settingsFile))
                {
                    doc.Load(settingsFile);
                }
                else
                {
                    doc.AppendChild(doc.CreateElement("Settings"));
                }
                
                var root = doc.DocumentElement;
                // Only a BackgroundMode element directly under the root is looked up here, and one
                // is appended if none exists.
                var backgroundModeNode = root.SelectSingleNode("BackgroundMode");
                
                if (backgroundModeNode == null)
                {
                    backgroundModeNode = doc.CreateElement("BackgroundMode");
                    root.AppendChild(backgroundModeNode);
                }
                
                // bool.ToString writes True or False, which bool.Parse in GetBackgroundModeSetting
                // reads back.
                backgroundModeNode.InnerText = enabled.ToString();
                
                doc.Save(settingsFile);
            }
            catch { }
        }

        #endregion

        #region 清理

        // The shared hotkey manager is not disposed with this form: it lives for the whole
        // program, and in background mode it keeps the hotkeys working after the window closes.

        /// <summary>
        /// 提取系统键盘图标
        /// </summary>
        private Icon ExtractKeyboardIcon()
        {
            // Takes the icon at index 17 of the system shell32.dll. A zero handle or any exception
            // falls back to the default application icon.
            try
            {
                // 尝试从shell32.dll获取键盘图标
                string shell32Path = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\shell32.dll";
                IntPtr hIcon = ExtractIcon(IntPtr.Zero, shell32Path, 17);
                
                if (hIcon != IntPtr.Zero)
                {
                    // IconHelper builds the Icon object from the raw handle that ExtractIcon
                    // returned.
                    return IconHelper.FromExtractedHandle(hIcon);
                }
            }
            catch { }
            
            return SystemIcons.Application;
        }

        #endregion
    }
}
