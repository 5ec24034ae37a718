/*
 * Lists the third-party software found in the tool tree, shows whether each is installed, and lets
 * the user install, uninstall or launch the selected entry. The constructor builds the controls
 * and then calls LoadSoftwareList. That method walks the "third-party" root category through
 * CollectSoftwareFromCategory, fills _softwareList and adds one ListView row per entry, tagging
 * each row with its ThirdPartySoftware. Each action handler reads the selected row's Tag and asks
 * the ThirdPartyToolManager singleton to act. Selection changes set which buttons are enabled from
 * the manager's install state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 第三方软件管理窗体
    /// </summary>
    public class ThirdPartyManagerForm : Form
    {
        /// <summary>
        /// Shared singleton that answers install state and performs install, uninstall and launch
        /// for every handler.
        /// </summary>
        private readonly ThirdPartyToolManager _toolManager;
        /// <summary>
        /// Category filter from the constructor; null or empty keeps every third-party tool.
        /// </summary>
        private readonly string _categoryId;
        /// <summary>
        /// Cleared and refilled on each load; the ListView rows point at these same objects through
        /// their Tag.
        /// </summary>
        private List<ThirdPartySoftware> _softwareList;
        private ListView _softwareListView;
        private Button _installButton;
        private Button _uninstallButton;
        private Button _openButton;
        private Button _refreshButton;
        private Button _closeButton;
        private Label _descriptionLabel;
        private ProgressBar _progressBar;
        private Label _statusLabel;

        /// <summary>
        /// Order matters: the fields must be set and the controls built before LoadSoftwareList
        /// runs, because it writes to the list view and the status label.
        /// </summary>
        public ThirdPartyManagerForm(string categoryId = null)
        {
            _toolManager = ThirdPartyToolManager.Instance;
            _categoryId = categoryId;
            _softwareList = new List<ThirdPartySoftware>();
            InitializeComponent();
            LoadSoftwareList();
        }

        /// <summary>
        /// Controls use fixed positions and set no Anchor, so resizing the sizable form does not
        /// move or stretch them. Install, uninstall and open start disabled until a row is
        /// selected.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // Form
            this.Text = "第三方软件管理";
            this.Size = new Size(900, 600);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(700, 400);
            this.MaximizeBox = true;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.Font = new Font("微软雅黑", 9);

            // Software List View
            _softwareListView = new ListView
            {
                Location = new Point(12, 12),
                Size = new Size(860, 400),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false,
                HideSelection = false
            };

            _softwareListView.Columns.Add("软件名称", 200);
            _softwareListView.Columns.Add("说明", 350);
            _softwareListView.Columns.Add("状态", 100);
            _softwareListView.Columns.Add("版本", 100);
            _softwareListView.Columns.Add("安装时间", 150);

            _softwareListView.SelectedIndexChanged += OnSoftwareSelectionChanged;
            this.Controls.Add(_softwareListView);

            // Description Label
            _descriptionLabel = new Label
            {
                Location = new Point(12, 420),
                Size = new Size(860, 50),
                AutoSize = false,
                BorderStyle = BorderStyle.FixedSingle,
                Text = "请选择一个软件查看详细信息"
            };
            this.Controls.Add(_descriptionLabel);

            // Progress Bar
            _progressBar = new ProgressBar
            {
                Location = new Point(12, 480),
                Size = new Size(860, 23),
                Style = ProgressBarStyle.Continuous,
                Visible = false
            };
            this.Controls.Add(_progressBar);

            // Status Label
            _statusLabel = new Label
            {
                Location = new Point(12, 510),
                Size = new Size(860, 20),
                Text = ""
            };
            this.Controls.Add(_statusLabel);

            // Install Button
            _installButton = new Button
            {
                Location = new Point(12, 535),
                Size = new Size(100, 30),
                Text = "安装",
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            _installButton.Click += OnInstallButtonClick;
            this.Controls.Add(_installButton);

            // Uninstall Button
            _uninstallButton = new Button
            {
                Location = new Point(118, 535),
                Size = new Size(100, 30),
                Text = "卸载",
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            _uninstallButton.Click += OnUninstallButtonClick;
            this.Controls.Add(_uninstallButton);

            // Open Button
            _openButton = new Button
            {
                Location = new Point(224, 535),
                Size = new Size(100, 30),
                Text = "打开",
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            _openButton.Click += OnOpenButtonClick;
            this.Controls.Add(_openButton);

            // Refresh Button
            _refreshButton = new Button
            {
                Location = new Point(330, 535),
                Size = new Size(100, 30),
                Text = "刷新",
                UseVisualStyleBackColor = true
            };
            _refreshButton.Click += OnRefreshButtonClick;
            this.Controls.Add(_refreshButton);

            // Close Button
            _closeButton = new Button
            {
                Location = new Point(782, 535),
                Size = new Size(90, 30),
                Text = "关闭",
                UseVisualStyleBackColor = true
            };
            _closeButton.Click += OnCloseButtonClick;
            this.Controls.Add(_closeButton);

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Clears the rows first, so the list ends up empty if the category is missing or an
        /// exception occurs. Errors go to the status label and the log instead of propagating.
        /// </summary>
        private void LoadSoftwareList()
        {
            try
            {
                _softwareListView.Items.Clear();
                _statusLabel.Text = "正在加载软件列表...";

                // 从工具管理器获取第三方软件分类
                var toolManager = ToolManager.Instance;
                // Only the root category with Id "third-party" is searched; tools under other
                // roots never appear.
                var rootCategory = toolManager.RootCategories.FirstOrDefault(c => c.Id == "third-party");
                
                if (rootCategory == null)
                {
                    _statusLabel.Text = "未找到第三方软件分类";
                    return;
                }

                // 收集所有第三方软件
                _softwareList.Clear();
                // Nothing removes duplicates, so software reached through two categories gets two
                // rows.
                CollectSoftwareFromCategory(rootCategory);

                // 显示软件列表
                foreach (var software in _softwareList)
                {
                    // Install state is looked up once per row. A null result means not installed.
                    // The time column is blank when InstallTime is null, otherwise formatted like
                    // 2024-01-05 14:30.
                    var installed = _toolManager.GetInstalledSoftware(software.Id);
                    bool isInstalled = installed != null;

                    var item = new ListViewItem(software.Name);
                    item.SubItems.Add(software.Description ?? "");
                    item.SubItems.Add(isInstalled ? "已安装" : "未安装");
                    item.SubItems.Add(software.Version ?? "");
                    item.SubItems.Add(installed?.InstallTime?.ToString("yyyy-MM-dd HH:mm") ?? "");
                    // The handlers recover the software object from this Tag rather than from the
                    // row text.
                    item.Tag = software;

                    _softwareListView.Items.Add(item);
                }

                // The count is taken after the category filter has been applied.
                _statusLabel.Text = $"共加载 {_softwareList.Count} 个软件";
            }
            catch (Exception ex)
            {
                _statusLabel.Text = "加载失败: " + ex.Message;
                LogManager.LogError("加载软件列表失败", ex);
            }
        }

        /// <summary>
        /// 递归收集分类下的所有第三方软件
        /// </summary>
        private void CollectSoftwareFromCategory(Core.Interfaces.ICategory category)
        {
            // 收集当前分类的工具
            foreach (var tool in category.Tools)
            {
                // Tools that are not ThirdPartyTool, and those whose GetSoftware returns null, are
                // skipped.
                if (tool is Tools.UtilityTools.ThirdPartyTool thirdPartyTool)
                {
                    var software = thirdPartyTool.GetSoftware();
                    // This is the category filter: with one set, only software carrying that
                    // category id is kept, wherever the walk finds it; with no filter, every
                    // third-party tool in the subtree is kept.
                    if (software != null && (string.IsNullOrEmpty(_categoryId) || software.CategoryId == _categoryId))
                    {
                        _softwareList.Add(software);
                    }
                }
            }

            // 递归处理子分类
            foreach (var subCategory in category.SubCategories)
            {
                // Depth-first, so a category's own tools are listed before those of its
                // subcategories.
                CollectSoftwareFromCategory(subCategory);
            }
        }

        /// <summary>
        /// Also called at the end of install to recompute button state. If the Tag is not a
        /// ThirdPartySoftware, the method returns and the buttons keep their previous state.
        /// </summary>
        private void OnSoftwareSelectionChanged(object sender, EventArgs e)
        {
            if (_softwareListView.SelectedItems.Count == 0)
            {
                _descriptionLabel.Text = "请选择一个软件查看详细信息";
                _installButton.Enabled = false;
                _uninstallButton.Enabled = false;
                _openButton.Enabled = false;
                return;
            }

            var selectedItem = _softwareListView.SelectedItems[0];
            var software = selectedItem.Tag as ThirdPartySoftware;
            
            if (software == null)
                return;

            _descriptionLabel.Text = $"名称: {software.Name}\n说明: {software.Description ?? "无"}\n下载地址: {software.DownloadUrl}";

            // Exactly one side is enabled: install when the software is absent, uninstall and open
            // when it is present.
            bool installed = _toolManager.IsInstalled(software.Id);
            _installButton.Enabled = !installed;
            _uninstallButton.Enabled = installed;
            _openButton.Enabled = installed;
        }

        /// <summary>
        /// The install button is disabled during the await. The finally block then recomputes
        /// button state from the current selection. After a successful install the reload clears
        /// all rows, so no row is selected and all three buttons end up disabled.
        /// </summary>
        private async void OnInstallButtonClick(object sender, EventArgs e)
        {
            if (_softwareListView.SelectedItems.Count == 0)
                return;

            var selectedItem = _softwareListView.SelectedItems[0];
            var software = selectedItem.Tag as ThirdPartySoftware;
            
            if (software == null)
                return;

            try
            {
                _installButton.Enabled = false;
                _progressBar.Visible = true;
                _progressBar.Value = 0;
                _statusLabel.Text = $"正在安装: {software.Name}...";

                // Progress<int> is created on the UI thread, so each report runs there and can
                // touch controls. ProgressBar.Value throws if the percent falls outside the bar's
                // range.
                var progress = new Progress<int>(percent =>
                {
                    _progressBar.Value = percent;
                    _statusLabel.Text = $"正在下载: {software.Name}... ({percent}%)";
                    Application.DoEvents();
                });

                // On a false result the list is not reloaded, so the rows keep their old status.
                bool success = await _toolManager.InstallSoftwareAsync(software, progress);

                _progressBar.Visible = false;

                if (success)
                {
                    MessageBox.Show(this, $"软件 '{software.Name}' 安装成功！", "安装成功", 
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    LoadSoftwareList();
                }
                else
                {
                    MessageBox.Show(this, $"软件 '{software.Name}' 安装失败！", "安装失败", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                _progressBar.Visible = false;
                MessageBox.Show(this, $"安装失败: {ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Software is non-null here because the guard before the try returned otherwise.
                LogManager.LogError($"安装软件失败: {software.Name}", ex);
            }
            finally
            {
                OnSoftwareSelectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Runs synchronously and only continues when the user answers Yes to the confirmation.
        /// </summary>
        private void OnUninstallButtonClick(object sender, EventArgs e)
        {
            if (_softwareListView.SelectedItems.Count == 0)
                return;

            var selectedItem = _softwareListView.SelectedItems[0];
            var software = selectedItem.Tag as ThirdPartySoftware;
            
            if (software == null)
                return;

            var result = MessageBox.Show(this,
                $"确定要卸载软件 '{software.Name}' 吗？\n\n这将删除所有已安装的文件。",
                "确认卸载",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result != DialogResult.Yes)
                return;

            try
            {
                // Uninstall works by Id, unlike install, which receives the whole software object.
                bool success = _toolManager.UninstallSoftware(software.Id);
                
                if (success)
                {
                    MessageBox.Show(this, $"软件 '{software.Name}' 卸载成功！", "卸载成功", 
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Reloading refreshes the status and install-time columns and clears the
                    // selection.
                    LoadSoftwareList();
                }
                else
                {
                    MessageBox.Show(this, $"软件 '{software.Name}' 卸载失败！", "卸载失败", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"卸载失败: {ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                LogManager.LogError($"卸载软件失败: {software.Name}", ex);
            }
        }

        private void OnOpenButtonClick(object sender, EventArgs e)
        {
            if (_softwareListView.SelectedItems.Count == 0)
                return;

            var selectedItem = _softwareListView.SelectedItems[0];
            var software = selectedItem.Tag as ThirdPartySoftware;
            
            if (software == null)
                return;

            try
            {
                // The launch uses the installed record, not the catalog entry. If no record
                // exists, nothing is shown to the user.
                var installed = _toolManager.GetInstalledSoftware(software.Id);
                if (installed != null)
                {
                    bool success = _toolManager.OpenSoftware(installed);
                    if (!success)
                    {
                        MessageBox.Show(this, $"启动软件失败: {software.Name}", "错误", 
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"启动软件失败: {ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                LogManager.LogError($"启动软件失败: {software.Name}", ex);
            }
        }

        private void OnRefreshButtonClick(object sender, EventArgs e)
        {
            // Re-reads the category tree and install state from scratch; the current selection is
            // lost.
            LoadSoftwareList();
        }

        private void OnCloseButtonClick(object sender, EventArgs e)
        {
            Close();
        }
    }
}
