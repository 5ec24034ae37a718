/*
 * Lets the user view, add, edit and delete the quick-copy items and groups held by the shared
 * QuickCopyManager, and decides whether that manager stays enabled after the window closes. The
 * constructor builds the controls, wires the handlers, fills both lists from the manager and then
 * switches the manager on. Each list row keeps its model's Id in Tag. The edit and delete handlers
 * read that Id back and fetch the current model from the manager instead of using the row text.
 * Every accepted change rebuilds both lists, and the background-mode checkbox, stored through
 * AppConfig, is read in FormClosing to decide whether the manager is turned off.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _ixlato.Core.Abstract;
using _ixlato.Core.Models;
using _ixlato.Core.Managers;
using _ixlato.Core.Configuration;
using System.Linq;

namespace _ixlato.UI.Forms {
    /// <summary>
    /// 快捷复制管理窗体
    /// </summary>
    public class QuickCopyManagerForm : BaseToolForm {
        /// <summary>
        /// The shared manager instance. All reads and all changes go through it, so the two list
        /// views are only a view that LoadData rebuilds.
        /// </summary>
        private readonly QuickCopyManager _manager;
        private TabControl _tabControl;
        private TabPage _itemsTabPage;
        private TabPage _groupsTabPage;
        private ListView _itemsListView;
        private Button _addItemButton;
        private Button _editItemButton;
        private Button _deleteItemButton;
        private ListView _groupsListView;
        private Button _addGroupButton;
        private Button _editGroupButton;
        private Button _deleteGroupButton;
        private Label _statusLabel;
        private CheckBox _backgroundModeCheckBox;
        private Button _closeButton;
        private Label _infoLabel;

        /// <summary>
        /// 构造函数
        /// </summary>
        public QuickCopyManagerForm() {
            // Assigned first because LoadData, two lines below, reads the manager's Items and
            // Groups.
            _manager = QuickCopyManager.Instance;
            // Creates the list views that LoadData fills, so it has to run before LoadData, or the
            // list fields would still be null.
            InitializeComponent();
            LoadData();
            
            // 确保管理器已启用
            _manager.IsEnabled = true;
            // Sets the status label to its running text once the manager has been enabled.
            UpdateUI();
        }

        /// <summary>
        /// 获取工具名称
        /// </summary>
        protected override string GetToolName() {
            // Supplies the tool name through the override that BaseToolForm requires.
            return "快捷复制粘贴";
        }

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            
            this.Text = "快捷复制粘贴管理";
            this.Size = new Size(900, 650);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MinimumSize = new Size(700, 500);
            this.KeyPreview = true;
            
            CreateControls();
            SetupLayout();
            SetupEvents();
            
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 创建控件
        /// </summary>
        private void CreateControls() {
            // 后台运行选项
            _backgroundModeCheckBox = new CheckBox() {
                Text = "后台运行（关闭界面后仍可使用）",
                Location = new Point(20, 20),
                Size = new Size(250, 23),
                Checked = GetBackgroundModeSetting()
            };

            // 状态标签
            _statusLabel = new Label() {
                Text = "状态：运行中",
                Location = new Point(280, 23),
                Size = new Size(200, 23),
                ForeColor = Color.Green
            };
            
            // 说明标签
            _infoLabel = new Label() {
                Text = "提示：选中文本后按复制快捷键即可自动保存。按粘贴快捷键可粘贴保存的内容。分组功能可以将多个快捷复制项组合在一起，按快捷键一次性粘贴所有内容。",
                Location = new Point(490, 23),
                Size = new Size(370, 40),
                ForeColor = Color.Gray,
                Font = new Font("微软雅黑", 8.5f),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };

            // 标签页控件
            _tabControl = new TabControl() {
                Location = new Point(20, 60),
                Size = new Size(860, 470),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };

            // 快捷复制项标签页
            InitializeItemsTab();

            // 分组标签页
            InitializeGroupsTab();

            // The checkbox got its Checked value from config before SetupEvents attaches
            // CheckedChanged, so loading the saved value does not write it back.
            this.Controls.Add(_backgroundModeCheckBox);
            this.Controls.Add(_statusLabel);
            this.Controls.Add(_infoLabel);
            this.Controls.Add(_tabControl);

            // 关闭按钮
            _closeButton = new Button() {
                Text = "关闭",
                Location = new Point(785, 550),
                Size = new Size(75, 30),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                DialogResult = DialogResult.Cancel
            };

            // Setting CancelButton below makes the Escape key click this button. Its Cancel
            // DialogResult closes the form when the form is shown modally.
            this.Controls.Add(_closeButton);

            // 设置按钮属性
            CancelButton = _closeButton;
        }

        /// <summary>
        /// 初始化快捷复制项标签页
        /// </summary>
        private void InitializeItemsTab() {
            // Layout of the page is suspended while its children are added and resumed without a
            // forced pass just before the page joins the tab control.
            _itemsTabPage = new TabPage("快捷复制项");
            _itemsTabPage.SuspendLayout();
            
            // 列表视图
            _itemsListView = new ListView() {
                Location = new Point(10, 10),
                Size = new Size(810, 350),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            
            // Column order has to match the SubItems order in LoadItems: the name is the row text,
            // followed by content, copy key, paste key, group, status and created time, seven
            // columns in all.
            _itemsListView.Columns.Add("名称", 150);
            _itemsListView.Columns.Add("内容", 200);
            _itemsListView.Columns.Add("复制快捷键", 120);
            _itemsListView.Columns.Add("粘贴快捷键", 120);
            _itemsListView.Columns.Add("分组", 100);
            _itemsListView.Columns.Add("状态", 80);
            _itemsListView.Columns.Add("创建时间", 120);
            
            // 按钮面板
            Panel buttonPanel = new Panel() {
                Height = 50,
                Dock = DockStyle.Bottom,
                Padding = new Padding(10, 10, 10, 10)
            };

            // Add is always available. Edit and Delete start disabled until the selection handler
            // finds a selected row.
            _addItemButton = new Button() {
                Text = "添加",
                Location = new Point(0, 10),
                Size = new Size(80, 30),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };

            // Stays disabled until OnItemsListViewSelectedIndexChanged sees a selection.
            _editItemButton = new Button() {
                Text = "编辑",
                Location = new Point(90, 10),
                Size = new Size(80, 30),
                Enabled = false,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };

            _deleteItemButton = new Button() {
                Text = "删除",
                Location = new Point(180, 10),
                Size = new Size(80, 30),
                Enabled = false,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };

            // Dock order depends on z-order: the fill-docked list is brought to the front below, so
            // it fills only the space the panel leaves.
            buttonPanel.Controls.AddRange(new Control[] { _addItemButton, _editItemButton, _deleteItemButton });

            // 先添加按钮面板，再添加列表视图
            // 确保按钮面板在底部
            _itemsTabPage.Controls.Add(buttonPanel);
            
            // 设置列表视图填充剩余空间
            _itemsListView.Dock = DockStyle.Fill;
            // WinForms docks the back control first, so the Fill list is brought to the front to be
            // docked last and take only the area the bottom panel leaves.
            _itemsTabPage.Controls.Add(_itemsListView);
            _itemsListView.BringToFront();
            
            _itemsTabPage.ResumeLayout(false);
            // Added before the groups page, so the items list is the tab shown first.
            _tabControl.TabPages.Add(_itemsTabPage);
        }

        /// <summary>
        /// 初始化分组标签页
        /// </summary>
        private void InitializeGroupsTab() {
            // Built the same way as the items page, with its own panel and list.
            _groupsTabPage = new TabPage("分组");
            _groupsTabPage.SuspendLayout();
            
            // 列表视图
            _groupsListView = new ListView() {
                Location = new Point(10, 10),
                Size = new Size(810, 350),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            
            // Column order matches the SubItems order in LoadGroups: name, description, paste key,
            // item count, status and created time.
            _groupsListView.Columns.Add("名称", 150);
            _groupsListView.Columns.Add("描述", 200);
            _groupsListView.Columns.Add("粘贴快捷键", 120);
            _groupsListView.Columns.Add("项数量", 80);
            _groupsListView.Columns.Add("状态", 80);
            _groupsListView.Columns.Add("创建时间", 120);
            
            // 按钮面板
            Panel buttonPanel = new Panel() {
                Height = 50,
                Dock = DockStyle.Bottom,
                Padding = new Padding(10, 10, 10, 10)
            };

            _addGroupButton = new Button() {
                Text = "添加",
                Location = new Point(0, 10),
                Size = new Size(80, 30),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };

            // Disabled until OnGroupsListViewSelectedIndexChanged sees a selection.
            _editGroupButton = new Button() {
                Text = "编辑",
                Location = new Point(90, 10),
                Size = new Size(80, 30),
                Enabled = false,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };

            _deleteGroupButton = new Button() {
                Text = "删除",
                Location = new Point(180, 10),
                Size = new Size(80, 30),
                Enabled = false,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };

            buttonPanel.Controls.AddRange(new Control[] { _addGroupButton, _editGroupButton, _deleteGroupButton });

            // 先添加按钮面板，再添加列表视图
            // 确保按钮面板在底部
            _groupsTabPage.Controls.Add(buttonPanel);
            
            // 设置列表视图填充剩余空间
            _groupsListView.Dock = DockStyle.Fill;
            // Brought to the front so Fill takes whatever space the bottom panel leaves.
            _groupsTabPage.Controls.Add(_groupsListView);
            _groupsListView.BringToFront();
            
            _groupsTabPage.ResumeLayout(false);
            // Added second, after the items page.
            _tabControl.TabPages.Add(_groupsTabPage);
        }

        /// <summary>
        /// 设置布局
        /// </summary>
        private void SetupLayout() {
            // 布局已在 CreateControls 和各个初始化方法中设置
        }

        /// <summary>
        /// 设置事件
        /// </summary>
        private void SetupEvents() {
            // 后台运行模式变化
                _backgroundModeCheckBox.CheckedChanged += OnBackgroundModeCheckBoxCheckedChanged;

            // 快捷复制项列表
            _itemsListView.SelectedIndexChanged += OnItemsListViewSelectedIndexChanged;
            // A double-click reuses the edit path, so both routes open the same dialog and run the
            // same checks.
            _itemsListView.DoubleClick += OnItemsListViewDoubleClick;
            _addItemButton.Click += OnAddItemButtonClick;
            _editItemButton.Click += OnEditItemButtonClick;
            _deleteItemButton.Click += OnDeleteItemButtonClick;

            // 分组列表
            _groupsListView.SelectedIndexChanged += OnGroupsListViewSelectedIndexChanged;
            _groupsListView.DoubleClick += OnGroupsListViewDoubleClick;
            _addGroupButton.Click += OnAddGroupButtonClick;
            _editGroupButton.Click += OnEditGroupButtonClick;
            // FormClosing, attached next, is where the background-mode choice actually takes
            // effect.
            _deleteGroupButton.Click += OnDeleteGroupButtonClick;

            // 窗体关闭时禁用（如果不是后台模式）
            FormClosing += OnFormClosing;
        }

        /// <summary>
        /// 后台运行模式复选框选中状态改变事件
        /// </summary>
        private void OnBackgroundModeCheckBoxCheckedChanged(object sender, EventArgs e) {
            // Every toggle is saved right away, and a failed save is only logged.
            SaveBackgroundModeSetting(_backgroundModeCheckBox.Checked);
            
            // 确保管理器已启用
            _manager.IsEnabled = true;
            // The manager was switched on again just above, so either checkbox state keeps the
            // manager running while the form is open. The choice only matters at close.
            UpdateUI();
        }

        /// <summary>
        /// 快捷复制项列表选中项改变事件
        /// </summary>
        private void OnItemsListViewSelectedIndexChanged(object sender, EventArgs e) {
            // MultiSelect is off, so at most one row is selected. The handlers below therefore
            // only ever read SelectedItems[0].
            bool hasSelection = _itemsListView.SelectedItems.Count > 0;
            _editItemButton.Enabled = hasSelection;
            _deleteItemButton.Enabled = hasSelection;
        }

        /// <summary>
        /// 快捷复制项列表双击事件
        /// </summary>
        private void OnItemsListViewDoubleClick(object sender, EventArgs e) {
            if (_itemsListView.SelectedItems.Count > 0) {
                // Forwards to the edit handler, which checks the selection again.
                OnEditItemButtonClick(sender, e);
            }
        }

        /// <summary>
        /// 添加快捷复制项按钮点击事件
        /// </summary>
        private void OnAddItemButtonClick(object sender, EventArgs e) {
            // Passing null asks the dialog to create a new item. The using block disposes the
            // dialog whether or not it was accepted.
            using (QuickCopyItemEditDialog dialog = new QuickCopyItemEditDialog(null, _manager)) {
                // Both OK and a non-null result are required. Cancelling leaves the manager
                // untouched and the lists are not reloaded.
                if (dialog.ShowDialog(this) == DialogResult.OK && dialog.QuickCopyItem != null) {
                    QuickCopyItem item = dialog.QuickCopyItem;
                    // AddItem returns false when it rejects the item. In that case the user gets a
                    // warning naming a shortcut conflict or invalid data as likely causes, and
                    // nothing is reloaded.
                    if (_manager.AddItem(item)) {
                        // Both lists are rebuilt from the manager rather than one row being
                        // patched, so the view shows exactly what the manager now holds.
                        LoadData();
                        UpdateUI();
                    } else {
                        MessageBox.Show(this, "添加快捷复制项失败！\n\n可能原因：\n1. 快捷键冲突\n2. 数据无效", 
                            "添加失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// 编辑快捷复制项按钮点击事件
        /// </summary>
        private void OnEditItemButtonClick(object sender, EventArgs e) {
            // Needed because this handler is also reached from the double-click path.
            if (_itemsListView.SelectedItems.Count == 0) return;

            ListViewItem selectedItem = _itemsListView.SelectedItems[0];
            // Tag holds the Id set in LoadItems. If the manager no longer has that item, GetItem
            // gives null and the handler does nothing.
            QuickCopyItem item = _manager.GetItem(selectedItem.Tag.ToString());
            
            if (item != null) {
                // The current item is passed in for editing, and whatever the dialog returns as
                // QuickCopyItem is what gets sent to UpdateItem.
                using (QuickCopyItemEditDialog dialog = new QuickCopyItemEditDialog(item, _manager)) {
                    if (dialog.ShowDialog(this) == DialogResult.OK && dialog.QuickCopyItem != null) {
                        QuickCopyItem updatedItem = dialog.QuickCopyItem;
                        // A false result keeps the old data in the manager and shows the update
                        // warning instead of reloading.
                        if (_manager.UpdateItem(updatedItem)) {
                            LoadData();
                            UpdateUI();
                        } else {
                            MessageBox.Show(this, "更新快捷复制项失败！\n\n可能原因：\n1. 快捷键冲突\n2. 数据无效", 
                                "更新失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除快捷复制项按钮点击事件
        /// </summary>
        private void OnDeleteItemButtonClick(object sender, EventArgs e) {
            if (_itemsListView.SelectedItems.Count == 0) return;

            ListViewItem selectedItem = _itemsListView.SelectedItems[0];
            // The Id is kept so that the same key is used for the lookup and for DeleteItem after
            // confirmation.
            string itemId = selectedItem.Tag.ToString();
            QuickCopyItem item = _manager.GetItem(itemId);
            
            if (item != null) {
                // The item's current name from the manager is shown, not the row text.
                DialogResult result = MessageBox.Show(this, 
                    $"确定要删除快捷复制项 '{item.Name}' 吗？",
                    "确认删除", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                
                if (result == DialogResult.Yes) {
                    // DeleteItem's result is not checked. The reload that follows shows whatever
                    // the manager holds afterwards.
                    _manager.DeleteItem(itemId);
                    LoadData();
                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// 分组列表选中项改变事件
        /// </summary>
        private void OnGroupsListViewSelectedIndexChanged(object sender, EventArgs e) {
            // Same single-selection rule as the items list.
            bool hasSelection = _groupsListView.SelectedItems.Count > 0;
            _editGroupButton.Enabled = hasSelection;
            _deleteGroupButton.Enabled = hasSelection;
        }

        /// <summary>
        /// 分组列表双击事件
        /// </summary>
        private void OnGroupsListViewDoubleClick(object sender, EventArgs e) {
            if (_groupsListView.SelectedItems.Count > 0) {
                OnEditGroupButtonClick(sender, e);
            }
        }

        /// <summary>
        /// 添加分组按钮点击事件
        /// </summary>
        private void OnAddGroupButtonClick(object sender, EventArgs e) {
            // Null asks the group dialog for a new group, and the dialog is disposed on every
            // path.
            using (QuickCopyGroupEditDialog dialog = new QuickCopyGroupEditDialog(null, _manager)) {
                if (dialog.ShowDialog(this) == DialogResult.OK && dialog.QuickCopyGroup != null) {
                    QuickCopyGroup group = dialog.QuickCopyGroup;
                    // A rejected group shows a warning and leaves both lists as they were.
                    if (_manager.AddGroup(group)) {
                        LoadData();
                        UpdateUI();
                    } else {
                        MessageBox.Show(this, "添加分组失败！\n\n可能原因：\n1. 快捷键冲突\n2. 数据无效", 
                            "添加失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// 编辑分组按钮点击事件
        /// </summary>
        private void OnEditGroupButtonClick(object sender, EventArgs e) {
            if (_groupsListView.SelectedItems.Count == 0) return;

            ListViewItem selectedItem = _groupsListView.SelectedItems[0];
            // Tag holds the group Id set in LoadGroups. A group that is no longer found leaves the
            // handler without opening a dialog.
            QuickCopyGroup group = _manager.GetGroup(selectedItem.Tag.ToString());
            
            if (group != null) {
                using (QuickCopyGroupEditDialog dialog = new QuickCopyGroupEditDialog(group, _manager)) {
                    if (dialog.ShowDialog(this) == DialogResult.OK && dialog.QuickCopyGroup != null) {
                        QuickCopyGroup updatedGroup = dialog.QuickCopyGroup;
                        // Only a successful update triggers the reload of both lists.
                        if (_manager.UpdateGroup(updatedGroup)) {
                            LoadData();
                            UpdateUI();
                        } else {
                            MessageBox.Show(this, "更新分组失败！\n\n可能原因：\n1. 快捷键冲突\n2. 数据无效", 
                                "更新失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除分组按钮点击事件
        /// </summary>
        private void OnDeleteGroupButtonClick(object sender, EventArgs e) {
            if (_groupsListView.SelectedItems.Count == 0) return;

            ListViewItem selectedItem = _groupsListView.SelectedItems[0];
            string groupId = selectedItem.Tag.ToString();
            QuickCopyGroup group = _manager.GetGroup(groupId);
            
            if (group != null) {
                // Uses a Warning icon where the item delete uses a Question icon, because the text
                // says the group's items are deleted too.
                DialogResult result = MessageBox.Show(this, 
                    $"确定要删除分组 '{group.Name}' 吗？\n\n注意：分组中的所有快捷复制项也将被删除！",
                    "确认删除", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                
                if (result == DialogResult.Yes) {
                    // As with items, the delete result is not checked and the reload shows the
                    // manager's state.
                    _manager.DeleteGroup(groupId);
                    LoadData();
                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// 窗体关闭事件
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e) {
            // Reads the checkbox at close time. If it is checked, the manager stays enabled after
            // the window is gone. If it is cleared, the manager is switched off.
            if (!_backgroundModeCheckBox.Checked) {
                _manager.IsEnabled = false;
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData() {
            // LoadItems looks up group names through the manager, not from the group list, so the
            // two calls do not depend on each other's order.
            LoadItems();
            LoadGroups();
        }

        /// <summary>
        /// 加载快捷复制项列表
        /// </summary>
        private void LoadItems() {
            // Clearing first makes every reload a full replacement, and any previous selection is
            // lost.
            _itemsListView.Items.Clear();

            // Sorting by Name keeps the row order stable across reloads, whatever order the
            // manager stores items in.
            foreach (QuickCopyItem item in _manager.Items.OrderBy(i => i.Name)) {
                // Three cases: an empty or null GroupId shows "无", an Id whose group GetGroup
                // cannot find shows "未知", and otherwise the group's name is shown.
                string groupName = !string.IsNullOrEmpty(item.GroupId) 
                    ? (_manager.GetGroup(item.GroupId)?.Name ?? "未知")
                    : "无";

                ListViewItem listItem = new ListViewItem(item.Name) {
                    Tag = item.Id
                };

                // 内容摘要（最多显示30个字符）
                string contentPreview = "";
                if (!string.IsNullOrEmpty(item.Content)) {
                    // For example, 45 characters of content show the first 30 plus "...", while
                    // exactly 30 are shown whole. The length is counted in UTF-16 code units.
                    contentPreview = item.Content.Length > 30 
                        ? item.Content.Substring(0, 30) + "..." 
                        : item.Content;
                }
                // Null or empty content leaves this column blank.
                listItem.SubItems.Add(contentPreview);
                listItem.SubItems.Add(item.CopyKeyDisplayText);
                listItem.SubItems.Add(item.PasteKeyDisplayText);
                listItem.SubItems.Add(groupName);
                listItem.SubItems.Add(item.IsEnabled ? "启用" : "禁用");
                // Minutes precision is enough for the list. Seconds are dropped.
                listItem.SubItems.Add(item.CreatedTime.ToString("yyyy-MM-dd HH:mm"));

                // Disabled items are greyed out and enabled ones are set to black explicitly.
                if (!item.IsEnabled) {
                    listItem.ForeColor = Color.Gray;
                } else {
                    listItem.ForeColor = Color.Black;
                }

                _itemsListView.Items.Add(listItem);
            }
        }

        /// <summary>
        /// 加载分组列表
        /// </summary>
        private void LoadGroups() {
            // Cleared first so that a reload fully replaces the rows.
            _groupsListView.Items.Clear();

            // Sorted by Name for a stable order, like the items list.
            foreach (QuickCopyGroup group in _manager.Groups.OrderBy(g => g.Name)) {
                ListViewItem listItem = new ListViewItem(group.Name) {
                    Tag = group.Id
                };

                // A null description becomes an empty cell.
                listItem.SubItems.Add(group.Description ?? "");
                listItem.SubItems.Add(group.PasteKeyDisplayText);
                // Shows how many item Ids the group holds, not the contents of those items.
                listItem.SubItems.Add(group.ItemIds.Count.ToString());
                listItem.SubItems.Add(group.IsEnabled ? "启用" : "禁用");
                listItem.SubItems.Add(group.CreatedTime.ToString("yyyy-MM-dd HH:mm"));

                // Only disabled groups get a colour. Enabled rows keep the ListViewItem default.
                if (!group.IsEnabled) {
                    listItem.ForeColor = Color.Gray;
                }

                _groupsListView.Items.Add(listItem);
            }
        }

        /// <summary>
        /// 更新UI状态
        /// </summary>
        private void UpdateUI() {
            // Sets the same fixed running text and green colour every time, without reading the
            // manager's state.
            _statusLabel.Text = "状态：运行中";
            _statusLabel.ForeColor = Color.Green;
        }

        /// <summary>
        /// 获取后台运行模式设置
        /// </summary>
        private bool GetBackgroundModeSetting() {
            try {
                // Falls back to false when the key is absent.
                return AppConfig.Instance.GetBool("AppSettings", "QuickCopyBackgroundMode", false);
            } catch {
                // Any exception while reading also gives false, so the form opens with background
                // mode off.
                return false;
            }
        }

        /// <summary>
        /// 保存后台运行模式设置
        /// </summary>
        private void SaveBackgroundModeSetting(bool enabled) {
            try {
                // SetBool changes the in-memory value, and SaveConfiguration then persists it.
                // Both have to run for the choice to be remembered next time.
                AppConfig.Instance.SetBool("AppSettings", "QuickCopyBackgroundMode", enabled);
                AppConfig.Instance.SaveConfiguration();
            } catch (Exception ex) {
                // After a failed save the checkbox keeps its new state, so closing the form still
                // honours it for this session.
                LogManager.LogError("保存快捷复制后台模式设置失败", ex);
            }
        }
    }
}
