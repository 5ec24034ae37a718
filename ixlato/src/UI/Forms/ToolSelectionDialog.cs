/*
 * Shows the tools that are not yet in a target collection as a checkbox list and lets the user
 * tick the ones to add. The constructor builds the controls and then fills the list through
 * LoadTools. LoadTools runs again on every change to the search box, filtering by name or
 * description, dropping tools the collection already holds, and sorting by name. Each tick change
 * refreshes the "ticked / total" label and enables OK only while at least one row is ticked. After
 * the dialog closes, the caller reads SelectedTools to get the ticked rows back as tool objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Interfaces;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 工具选择对话框
    /// </summary>
    public class ToolSelectionDialog : Form
    {
        #region 私有字段

        /// <summary>
        /// Full source list, filtered again on every search change; it is enumerated once per
        /// LoadTools run.
        /// </summary>
        private readonly IEnumerable<ISystemTool> _allTools;
        /// <summary>
        /// Only ContainsTool is called on it, to hide tools by name that are already in the
        /// collection.
        /// </summary>
        private readonly IFavoriteCollection _targetCollection;
        private ListView _toolsListView;
        private TextBox _searchTextBox;
        private Button _selectAllButton;
        private Button _selectNoneButton;
        private Button _okButton;
        private Button _cancelButton;
        private Label _statusLabel;

        #endregion

        #region 构造函数

        /// <summary>
        /// 初始化工具选择对话框
        /// </summary>
        /// <param name="allTools">所有可用工具</param>
        /// <param name="targetCollection">目标集合</param>
        public ToolSelectionDialog(IEnumerable<ISystemTool> allTools, IFavoriteCollection targetCollection)
        {
            // Both arguments are required, so the filtering in LoadTools can use them without null
            // checks.
            _allTools = allTools ?? throw new ArgumentNullException(nameof(allTools));
            _targetCollection = targetCollection ?? throw new ArgumentNullException(nameof(targetCollection));

            // Must come before LoadTools, which reads the search box and fills the list view that
            // this call creates.
            InitializeComponent();
            LoadTools();
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 获取选中的工具
        /// </summary>
        public IEnumerable<ISystemTool> SelectedTools
        {
            get
            {
                // The query is deferred, so each enumeration reads the ticks as they are at that
                // moment; rows whose Tag is not a tool are skipped.
                return _toolsListView.CheckedItems.Cast<ListViewItem>()
                    .Select(item => item.Tag as ISystemTool)
                    .Where(tool => tool != null);
            }
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // 设置窗体属性
            this.Text = "选择要添加的工具";
            this.Size = new Size(600, 500);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimumSize = new Size(500, 400);
            this.MaximizeBox = true;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Font = new Font("微软雅黑", 9F);

            // 搜索标签
            var searchLabel = new Label()
            {
                Location = new Point(15, 15),
                Size = new Size(50, 23),
                Text = "搜索：",
                TextAlign = ContentAlignment.MiddleLeft
            };
            this.Controls.Add(searchLabel);

            // 搜索框
            _searchTextBox = new TextBox()
            {
                Location = new Point(70, 15),
                Size = new Size(300, 23)
            };
            _searchTextBox.TextChanged += OnSearchTextChanged;
            this.Controls.Add(_searchTextBox);

            // 工具列表
            _toolsListView = new ListView()
            {
                Location = new Point(15, 50),
                Size = new Size(560, 350),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                CheckBoxes = true,
                MultiSelect = true,
                HideSelection = false
            };

            _toolsListView.Columns.Add("工具名称", 200);
            _toolsListView.Columns.Add("描述", 280);
            _toolsListView.Columns.Add("状态", 70);

            _toolsListView.ItemChecked += OnItemChecked;
            this.Controls.Add(_toolsListView);

            // 全选按钮
            _selectAllButton = new Button()
            {
                Location = new Point(15, 410),
                Size = new Size(80, 30),
                Text = "全选",
                UseVisualStyleBackColor = true
            };
            _selectAllButton.Click += OnSelectAllButtonClick;
            this.Controls.Add(_selectAllButton);

            // 全不选按钮
            _selectNoneButton = new Button()
            {
                Location = new Point(105, 410),
                Size = new Size(80, 30),
                Text = "全不选",
                UseVisualStyleBackColor = true
            };
            _selectNoneButton.Click += OnSelectNoneButtonClick;
            this.Controls.Add(_selectNoneButton);

            // 状态标签
            _statusLabel = new Label()
            {
                Location = new Point(200, 410),
                Size = new Size(200, 30),
                Text = "",
                TextAlign = ContentAlignment.MiddleLeft
            };
            this.Controls.Add(_statusLabel);

            // 确定按钮
            _okButton = new Button()
            {
                Location = new Point(415, 410),
                Size = new Size(80, 30),
                Text = "确定",
                UseVisualStyleBackColor = true,
                DialogResult = DialogResult.OK,
                Enabled = false
            };
            this.Controls.Add(_okButton);

            // 取消按钮
            _cancelButton = new Button()
            {
                Location = new Point(505, 410),
                Size = new Size(80, 30),
                Text = "取消",
                UseVisualStyleBackColor = true,
                DialogResult = DialogResult.Cancel
            };
            this.Controls.Add(_cancelButton);

            // 设置默认按钮
            this.AcceptButton = _okButton;
            this.CancelButton = _cancelButton;

            this.ResumeLayout(false);
        }

        /// <summary>
        /// 加载工具列表
        /// </summary>
        private void LoadTools()
        {
            // Clearing first means every rebuild starts from an empty list with no rows ticked.
            _toolsListView.Items.Clear();

            // 过滤搜索条件
            string searchText = _searchTextBox.Text.Trim().ToLower();
            // An empty or all-space search keeps the full list; for example, "  Net " becomes
            // "net" and matches a name like "Network" or a description containing "net", ignoring
            // case.
            var filteredTools = _allTools;

            if (!string.IsNullOrEmpty(searchText))
            {
                filteredTools = _allTools.Where(tool =>
                    tool.Name.ToLower().Contains(searchText) ||
                    tool.Description.ToLower().Contains(searchText));
            }

            // 排除已经在目标集合中的工具
            var availableTools = filteredTools.Where(tool => !_targetCollection.ContainsTool(tool.Name));

            // 按名称排序并添加到列表
            foreach (var tool in availableTools.OrderBy(t => t.Name))
            {
                var item = new ListViewItem(tool.Name);
                item.SubItems.Add(tool.Description);
                item.SubItems.Add(tool.IsAvailable ? "可用" : "不可用");
                // The tool object is kept on the row so SelectedTools can map ticked rows back to
                // tools.
                item.Tag = tool;

                // 如果工具不可用，设置为灰色
                if (!tool.IsAvailable)
                {
                    // Unavailable tools stay in the list and can still be ticked; only their text
                    // colour changes.
                    item.ForeColor = Color.Gray;
                }

                _toolsListView.Items.Add(item);
            }

            UpdateStatusLabel();
            // The rebuilt rows start unticked, so OK follows the ticks that are left.
            _okButton.Enabled = _toolsListView.CheckedItems.Count > 0;
        }

        /// <summary>
        /// 处理搜索文本变化事件
        /// </summary>
        private void OnSearchTextChanged(object sender, EventArgs e)
        {
            LoadTools();
        }

        /// <summary>
        /// 处理列表项选中状态改变事件
        /// </summary>
        private void OnItemChecked(object sender, ItemCheckedEventArgs e)
        {
            UpdateStatusLabel();
            // For example, 2 ticked rows out of 5 show "已选择 2 / 5 个工具" and enable OK.
            _okButton.Enabled = _toolsListView.CheckedItems.Count > 0;
        }

        /// <summary>
        /// 处理全选按钮点击事件
        /// </summary>
        private void OnSelectAllButtonClick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in _toolsListView.Items)
            {
                // Each Checked change raises ItemChecked, so OnItemChecked updates the label and
                // the OK button for every row.
                item.Checked = true;
            }
        }

        /// <summary>
        /// 处理全不选按钮点击事件
        /// </summary>
        private void OnSelectNoneButtonClick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in _toolsListView.Items)
            {
                item.Checked = false;
            }
        }

        /// <summary>
        /// 更新状态标签
        /// </summary>
        private void UpdateStatusLabel()
        {
            int totalCount = _toolsListView.Items.Count;
            int selectedCount = _toolsListView.CheckedItems.Count;
            _statusLabel.Text = $"已选择 {selectedCount} / {totalCount} 个工具";
        }

        #endregion

        #region 窗体事件

        /// <summary>
        /// 窗体显示时自动选中搜索框
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Putting the cursor in the search box lets typing filter the list straight away.
            _searchTextBox.Focus();
        }

        /// <summary>
        /// 处理键盘快捷键
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Handled at form level before the focused control sees the keys, so Ctrl+A in the
            // search box ticks all rows instead of selecting text; Ctrl+D unticks all rows.
            if (keyData == (Keys.Control | Keys.A))
            {
                OnSelectAllButtonClick(null, EventArgs.Empty);
                return true;
            }
            else if (keyData == (Keys.Control | Keys.D))
            {
                OnSelectNoneButtonClick(null, EventArgs.Empty);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion
    }
}
