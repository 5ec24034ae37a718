/*
 * A dialog that checks in the background for updates to third-party software or tool categories,
 * lists them with checkboxes and syncs the checked ones. The mode read from AppConfig when the
 * form is built decides which manager does the check and the sync, and what argument the sync
 * worker receives: a list of ids in "Cloud" mode, or a filtered ConfigUpdateInfo otherwise. OnLoad
 * starts a check at once, and its result is kept in _updateInfo, which the update button needs
 * before it will sync. Both workers hand back either a result object or an Exception through
 * e.Result, and their completion handlers branch on that type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 第三方软件更新管理窗体
    /// </summary>
    public class ThirdPartyUpdateManagerForm : Form
    {
        /// <summary>
        /// Result of the most recent finished check; null until one completes. It gates
        /// UpdateButton_Click and is the source the local-mode selection is filtered from.
        /// </summary>
        private ConfigUpdateInfo _updateInfo;
        private BackgroundWorker _checkWorker;
        private BackgroundWorker _syncWorker;

        // UI 控件
        private Label _titleLabel;
        private Label _statusLabel;
        private ListView _updateListView;
        private ColumnHeader _categoryNameColumn;
        private ColumnHeader _updateTypeColumn;
        private ColumnHeader _localVersionColumn;
        private ColumnHeader _cloudVersionColumn;
        private ProgressBar _progressBar;
        private Label _progressLabel;
        private Button _checkButton;
        private Button _updateButton;
        private Button _selectAllButton;
        private Button _deselectAllButton;
        private Button _closeButton;
        private CheckBox _dontRemindCheckBox;
        /// <summary>
        /// Read once in the constructor, so a mode change saved elsewhere while the form is open
        /// has no effect here. "Cloud" and "Local" pick a manager in CheckWorker_DoWork; any other
        /// value gets the unsupported-mode result.
        /// </summary>
        private string _currentMode;
        /// <summary>
        /// Set just before a sync starts and cleared in SyncWorker_RunWorkerCompleted;
        /// OnFormClosing uses it to ask before closing mid-sync.
        /// </summary>
        private bool _isSyncing = false; // 是否正在同步

        public ThirdPartyUpdateManagerForm()
        {
            // 获取当前模式
            AppConfig config = AppConfig.Instance;
            // Falls back to "Cloud" when the key is absent.
            _currentMode = config.GetString("ThirdPartyTools", "Mode", "Cloud");
            
            // Must follow the mode read, because the first column's header text depends on
            // _currentMode.
            InitializeComponent();
            InitializeWorkers();
        }

        #region 界面初始化

        /// <summary>
        /// Lays out every control at fixed pixel positions in a non-resizable dialog. The update
        /// button starts disabled and is enabled only when a check finds updates.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // 窗体
            this.Text = "第三方软件更新管理";
            this.Size = new Size(700, 550);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Font = new Font("微软雅黑", 9F);

            // 标题标签
            _titleLabel = new Label
            {
                Location = new Point(20, 20),
                Size = new Size(660, 30),
                Text = "第三方软件配置更新",
                Font = new Font("微软雅黑", 12F, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft
            };
            this.Controls.Add(_titleLabel);

            // 状态标签
            _statusLabel = new Label
            {
                Location = new Point(20, 60),
                Size = new Size(660, 20),
                Text = "准备检查更新...",
                Font = new Font("微软雅黑", 9F)
            };
            this.Controls.Add(_statusLabel);

            // 更新列表
            _updateListView = new ListView
            {
                Location = new Point(20, 90),
                Size = new Size(660, 300),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                CheckBoxes = true,
                MultiSelect = true
            };

            // 根据模式设置列标题
            bool isCloudMode = (_currentMode == "Cloud");
            _categoryNameColumn = new ColumnHeader { Text = isCloudMode ? "软件名称" : "分类名称", Width = 200 };
            _updateTypeColumn = new ColumnHeader { Text = "更新类型", Width = 100 };
            _localVersionColumn = new ColumnHeader { Text = "本地版本", Width = 150 };
            _cloudVersionColumn = new ColumnHeader { Text = "云端版本", Width = 150 };

            _updateListView.Columns.Add(_categoryNameColumn);
            _updateListView.Columns.Add(_updateTypeColumn);
            _updateListView.Columns.Add(_localVersionColumn);
            _updateListView.Columns.Add(_cloudVersionColumn);

            this.Controls.Add(_updateListView);

            // 全选按钮
            _selectAllButton = new Button
            {
                Location = new Point(20, 400),
                Size = new Size(80, 30),
                Text = "全选",
                UseVisualStyleBackColor = true
            };
            _selectAllButton.Click += SelectAllButton_Click;
            this.Controls.Add(_selectAllButton);

            // 取消全选按钮
            _deselectAllButton = new Button
            {
                Location = new Point(110, 400),
                Size = new Size(80, 30),
                Text = "取消全选",
                UseVisualStyleBackColor = true
            };
            _deselectAllButton.Click += DeselectAllButton_Click;
            this.Controls.Add(_deselectAllButton);

            // 不再提醒复选框
            _dontRemindCheckBox = new CheckBox
            {
                Location = new Point(20, 440),
                Size = new Size(200, 25),
                Text = "不再提醒第三方软件更新",
                UseVisualStyleBackColor = true
            };
            this.Controls.Add(_dontRemindCheckBox);

            // 进度条
            _progressBar = new ProgressBar
            {
                Location = new Point(20, 475),
                Size = new Size(660, 20),
                Visible = false,
                Style = ProgressBarStyle.Marquee
            };
            this.Controls.Add(_progressBar);

            // 进度标签
            _progressLabel = new Label
            {
                Location = new Point(20, 500),
                Size = new Size(660, 20),
                Text = "",
                Visible = false
            };
            this.Controls.Add(_progressLabel);

            // 检查按钮
            _checkButton = new Button
            {
                Location = new Point(400, 400),
                Size = new Size(100, 30),
                Text = "检查更新",
                UseVisualStyleBackColor = true
            };
            _checkButton.Click += CheckButton_Click;
            this.Controls.Add(_checkButton);

            // 更新按钮
            _updateButton = new Button
            {
                Location = new Point(510, 400),
                Size = new Size(100, 30),
                Text = "更新选中项",
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            _updateButton.Click += UpdateButton_Click;
            this.Controls.Add(_updateButton);

            // 关闭按钮
            _closeButton = new Button
            {
                Location = new Point(620, 400),
                Size = new Size(60, 30),
                Text = "关闭",
                UseVisualStyleBackColor = true,
                DialogResult = DialogResult.Cancel
            };
            _closeButton.Click += (s, e) => this.Close();
            this.Controls.Add(_closeButton);

            // 设置ESC键关闭
            this.CancelButton = _closeButton;

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Only the sync worker reports progress; the check worker just returns its result.
        /// </summary>
        private void InitializeWorkers()
        {
            // 检查工作者
            _checkWorker = new BackgroundWorker();
            _checkWorker.WorkerSupportsCancellation = true;
            _checkWorker.DoWork += CheckWorker_DoWork;
            _checkWorker.RunWorkerCompleted += CheckWorker_RunWorkerCompleted;

            // 同步工作者
            _syncWorker = new BackgroundWorker();
            _syncWorker.WorkerReportsProgress = true;
            _syncWorker.WorkerSupportsCancellation = true;
            _syncWorker.DoWork += SyncWorker_DoWork;
            _syncWorker.ProgressChanged += SyncWorker_ProgressChanged;
            _syncWorker.RunWorkerCompleted += SyncWorker_RunWorkerCompleted;
        }

        #endregion

        #region 事件处理

        /// <summary>
        /// Also called from OnLoad with null arguments. Clearing the list and disabling the update
        /// button first means rows from an earlier check cannot be synced while a new check runs.
        /// </summary>
        private void CheckButton_Click(object sender, EventArgs e)
        {
            if (_checkWorker.IsBusy)
                return;

            _statusLabel.Text = "正在检查更新...";
            _updateListView.Items.Clear();
            _checkButton.Enabled = false;
            _updateButton.Enabled = false;
            _progressBar.Visible = true;
            _progressBar.Style = ProgressBarStyle.Marquee;

            _checkWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Does nothing until a check has produced an update result and while a sync is already
        /// running.
        /// </summary>
        private void UpdateButton_Click(object sender, EventArgs e)
        {
            if (_syncWorker.IsBusy || _updateInfo == null || !_updateInfo.HasUpdate)
                return;

            // 获取选中的项
            var selectedItems = _updateListView.CheckedItems.Cast<ListViewItem>().ToList();
            // Uses the row checkboxes (CheckedItems), not the highlighted selection, so
            // FullRowSelect highlighting has no effect on what is updated.
            if (selectedItems.Count == 0)
            {
                string modeText = _currentMode == "Cloud" ? "软件" : "分类";
                MessageBox.Show($"请至少选择一个要更新的{modeText}", "提示", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // 获取选中项的ID
            var selectedIds = selectedItems
                .Select(item => item.Tag as string)
                .Where(id => !string.IsNullOrEmpty(id))
                .ToList();

            // Ids come from each row's Tag, set in CheckWorker_RunWorkerCompleted; rows whose Tag
            // is null or empty are dropped, and if none remain the sync is not started.
            if (selectedIds.Count == 0)
            {
                string modeText = _currentMode == "Cloud" ? "软件" : "分类";
                MessageBox.Show($"无法获取选中的{modeText}信息", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // 确认更新
            string confirmMessage;
            if (_currentMode == "Cloud")
            {
                confirmMessage = $"确定要更新选中的 {selectedIds.Count} 个软件吗？\n\n" +
                               $"这将重新下载并安装最新版本的软件。";
            }
            else
            {
                confirmMessage = $"确定要更新选中的 {selectedIds.Count} 个分类吗？\n\n" +
                               $"这将从云端下载最新的配置。";
            }

            // Any answer other than Yes, including closing the box, abandons the update.
            var result = MessageBox.Show(confirmMessage, "确认更新", 
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            
            if (result != DialogResult.Yes)
                return;

            // 保存"不再提醒"设置
            if (_dontRemindCheckBox.Checked)
            {
                // The "don't remind" preference is saved only after the user confirms, and it
                // stays saved even if the sync later fails.
                AppConfig config = AppConfig.Instance;
                config.SetBool("ThirdPartyTools", "DontRemindUpdate", true);
                config.SaveConfiguration();
            }

            // 开始同步
            _isSyncing = true;
            // The close button is disabled for the sync; it is re-enabled in
            // SyncWorker_RunWorkerCompleted.
            _statusLabel.Text = "正在同步更新...";
            _progressBar.Visible = true;
            _progressBar.Style = ProgressBarStyle.Continuous;
            _progressBar.Value = 0;
            _progressLabel.Visible = true;
            _checkButton.Enabled = false;
            _updateButton.Enabled = false;
            _closeButton.Enabled = false;

            // 传递选中的IDs给工作线程
            if (_currentMode == "Cloud")
            {
                // Cloud mode passes only the list of ids; SyncWorker_DoWork recognises this path
                // by the List<string> argument type.
                _syncWorker.RunWorkerAsync(selectedIds);
            }
            else
            {
                // 对于DIY模式，创建一个包含选中项的ConfigUpdateInfo
                var selectedUpdateInfo = new ConfigUpdateInfo
                {
                    HasUpdate = true,
                    UpdatedCategories = _updateInfo.UpdatedCategories.Where(id => selectedIds.Contains(id)).ToList(),
                    NewCategories = _updateInfo.NewCategories.Where(id => selectedIds.Contains(id)).ToList(),
                    RemovedCategories = _updateInfo.RemovedCategories.Where(id => selectedIds.Contains(id)).ToList(),
                    UpdateDetails = _updateInfo.UpdateDetails.Where(detail => selectedIds.Contains(detail.CategoryId)).ToList()
                };
                // Each list keeps only entries whose id was checked. For example, with
                // UpdatedCategories [a, b], NewCategories [c] and checked ids [a, c], the copy
                // holds Updated [a], New [c] and Removed [].
                _syncWorker.RunWorkerAsync(selectedUpdateInfo);
            }
        }

        /// <summary>
        /// Changes only the Checked state; the update button's enabled state is unaffected.
        /// </summary>
        private void SelectAllButton_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in _updateListView.Items)
            {
                item.Checked = true;
            }
        }

        private void DeselectAllButton_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in _updateListView.Items)
            {
                item.Checked = false;
            }
        }

        #endregion

        #region 后台工作

        /// <summary>
        /// Runs on a pool thread and blocks on each manager's task with .Result, so a failure
        /// inside the task arrives as an AggregateException, and its message is what the completion
        /// handler shows.
        /// </summary>
        private void CheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ConfigUpdateInfo updateInfo = null;

                // 根据当前模式选择不同的更新检查方法
                if (_currentMode == "Local")
                {
                    // DIY模式 - 检查分类配置更新
                    var progress = new Progress<string>(msg => { });
                    // The progress callback discards every message, because the check shows only a
                    // marquee bar.
                    updateInfo = LocalModeManager.CheckCloudUpdateAsync(progress).Result;
                }
                else if (_currentMode == "Cloud")
                {
                    // 云端模式 - 检查已安装软件更新
                    var progress = new Progress<string>(msg => { });
                    updateInfo = ThirdPartyToolManager.CheckInstalledSoftwareUpdateAsync(progress).Result;
                }
                else
                {
                    // 其他模式不支持
                    updateInfo = new ConfigUpdateInfo
                    {
                        HasUpdate = false,
                        ErrorMessage = "DIY模式不支持更新检查"
                    };
                }

                e.Result = updateInfo;
            }
            catch (Exception ex)
            {
                // Exceptions are returned as the result rather than rethrown, so the completion
                // handler finds them with a type test on e.Result instead of e.Error.
                e.Result = ex;
            }
        }

        /// <summary>
        /// Runs on the UI thread. It tests, in order, for an exception, then a non-empty
        /// ErrorMessage, then updates to list; each earlier case returns before the later ones.
        /// </summary>
        private void CheckWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _checkButton.Enabled = true;
            _progressBar.Visible = false;

            if (e.Result is Exception ex)
            {
                _statusLabel.Text = "检查更新失败：" + ex.Message;
                MessageBox.Show("检查更新失败：\n\n" + ex.Message, "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (e.Result is ConfigUpdateInfo info)
            {
                _updateInfo = info;

                // _updateInfo has already been replaced at this point, so an error result still
                // becomes the state UpdateButton_Click checks.
                if (!string.IsNullOrEmpty(_updateInfo.ErrorMessage))
                {
                    _statusLabel.Text = "检查更新失败：" + _updateInfo.ErrorMessage;
                    _updateButton.Enabled = false;
                    return;
                }

                // Both HasUpdate and at least one detail are needed; HasUpdate with an empty
                // detail list is reported as up to date.
                if (_updateInfo.HasUpdate && _updateInfo.UpdateDetails.Count > 0)
                {
                    string modeText = _currentMode == "Cloud" ? "软件" : "分类";
                    _statusLabel.Text = $"发现 {_updateInfo.UpdateDetails.Count} 个{modeText}有更新";
                    _updateButton.Enabled = true;

                    // 显示更新列表
                    _updateListView.Items.Clear();
                    foreach (var detail in _updateInfo.UpdateDetails)
                    {
                        // Row text is the detail's CategoryName in either mode; a missing local or
                        // cloud version shows "未知".
                        var item = new ListViewItem(detail.CategoryName);
                        item.SubItems.Add(GetUpdateTypeText(detail.UpdateType));
                        item.SubItems.Add(detail.LocalVersion ?? "未知");
                        item.SubItems.Add(detail.CloudVersion ?? "未知");
                        // This id is what UpdateButton_Click reads back to build the selection.
                        item.Tag = detail.CategoryId; // 存储ID用于同步更新

                        // 默认所有项都选中
                        item.Checked = true;

                        // 根据更新类型设置颜色
                        if (detail.UpdateType == "New")
                        {
                            // Types other than New, Updated or Removed keep the default text
                            // colour.
                            item.ForeColor = Color.Green;
                        }
                        else if (detail.UpdateType == "Updated")
                        {
                            item.ForeColor = Color.Blue;
                        }
                        else if (detail.UpdateType == "Removed")
                        {
                            item.ForeColor = Color.Red;
                        }

                        _updateListView.Items.Add(item);
                    }
                }
                else
                {
                    _statusLabel.Text = "当前已是最新版本，无需更新";
                    _updateButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// 获取更新类型的显示文本
        /// </summary>
        private string GetUpdateTypeText(string updateType)
        {
            // Known types map to fixed labels; any other value, such as "Moved", is shown
            // unchanged.
            switch (updateType)
            {
                case "New":
                    return "新增";
                case "Updated":
                    return "更新";
                case "Removed":
                    return "已删除";
                default:
                    return updateType;
            }
        }

        private void SyncWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Progress<string> was constructed on the worker thread, which has no WinForms
                // synchronization context, so the callback runs on a pool thread; ReportProgress
                // marshals the message back to the UI thread through the BackgroundWorker. A
                // callback that runs after the worker has completed can no longer report, and its
                // message is dropped.
                var progress = new Progress<string>(msg =>
                {
                    try
                    {
                        _syncWorker.ReportProgress(0, msg);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                });

                // Remains false only if the chosen manager reports failure; thrown errors go
                // through the catch instead.
                bool success = false;
                
                // 尝试转换为List<string>
                List<string> selectedIds = e.Argument as List<string>;
                
                // The argument's runtime type, set by UpdateButton_Click, selects the manager: a
                // list of ids means cloud software, a ConfigUpdateInfo means local categories.
                if (selectedIds != null)
                {
                    // 更新选中的已安装软件（云端模式）
                    success = ThirdPartyToolManager.UpdateInstalledSoftwareAsync(selectedIds, progress).Result;
                }
                else
                {
                    // 尝试转换为ConfigUpdateInfo
                    var updateInfo = e.Argument as ConfigUpdateInfo;
                    if (updateInfo != null)
                    {
                        success = LocalModeManager.SyncUpdatesAsync(updateInfo, progress).Result;
                    }
                    else
                    {
                        // An argument of neither type ends the sync with an Exception result,
                        // which the completion handler shows as a failure.
                        e.Result = new Exception("无效的更新参数");
                        return;
                    }
                }

                e.Result = success;
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// Runs on the UI thread. Reports always carry 0 percent, so only the label text changes
        /// here.
        /// </summary>
        private void SyncWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is string)
            {
                _progressLabel.Text = (string)e.UserState;
            }
        }

        /// <summary>
        /// Restores the controls whatever the outcome. The update button stays disabled until a new
        /// check, because the listed rows describe the state before the sync.
        /// </summary>
        private void SyncWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _isSyncing = false;
            _progressBar.Visible = false;
            _progressLabel.Visible = false;
            _checkButton.Enabled = true;
            _updateButton.Enabled = false;
            _closeButton.Enabled = true;

            if (e.Result is Exception ex)
            {
                _statusLabel.Text = "同步失败：" + ex.Message;
                MessageBox.Show("同步失败：\n\n" + ex.Message, "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A false result updates only the status label, with no dialog, and leaves the list in
            // place.
            if (e.Result is bool success)
            {
                if (success)
                {
                    _statusLabel.Text = "同步完成！请重新加载工具列表以查看更新";
                    MessageBox.Show("配置同步完成！\n\n请刷新工具列表以查看更新后的内容。", "同步成功", 
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    
                    // 清空更新列表
                    _updateListView.Items.Clear();
                }
                else
                {
                    _statusLabel.Text = "同步失败";
                }
            }
        }

        #endregion

        #region 窗体事件

        /// <summary>
        /// Asks for confirmation only while a sync is running; answering No cancels the close.
        /// Otherwise CancelAsync is requested on any busy worker before the base handler runs.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // 如果正在同步，提示用户确认
            if (_isSyncing)
            {
                var result = MessageBox.Show("正在同步更新，确定要取消并关闭窗口吗？", "确认关闭", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                
                if (result == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // 取消后台任务
            if (_checkWorker.IsBusy)
            {
                _checkWorker.CancelAsync();
            }

            if (_syncWorker.IsBusy)
            {
                _syncWorker.CancelAsync();
            }

            base.OnFormClosing(e);
        }

        /// <summary>
        /// Opening the form starts one check at once, through the same path as the check button.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            
            // 窗口加载后自动检查更新
            CheckButton_Click(null, null);
        }

        /// <summary>
        /// Disposes both workers along with the form when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_checkWorker != null)
                {
                    _checkWorker.Dispose();
                }
                if (_syncWorker != null)
                {
                    _syncWorker.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
