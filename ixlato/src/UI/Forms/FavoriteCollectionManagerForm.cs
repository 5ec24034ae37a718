/*
 * Shows the favorite collections held by the FavoriteCollectionManager singleton, with a list of
 * collections on the left and the selected collection's details and tools on the right. The button
 * handlers do not edit the list views themselves. They call the manager and rely on its
 * CollectionChanged and ContentChanged events to rebuild the list or refresh one collection.
 * Selection drives the right side: SelectedIndexChanged passes the collection stored in the row's
 * Tag to UpdateDetailsPanel and UpdateButtonStates. Event handlers are attached after the first
 * load and detached in OnFormClosed, so the singleton stops calling into a closed form.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// 收藏夹管理器窗体
    /// </summary>
    public class FavoriteCollectionManagerForm : Form
    {
        /// <summary>
        /// Every create, edit, delete and tool change goes through this manager, and its events are
        /// what refresh the form afterwards.
        /// </summary>
        private readonly FavoriteCollectionManager _collectionManager;
        /// <summary>
        /// Used to look up each tool name's description and availability, and to supply the full
        /// tool list to the add-tool dialog.
        /// </summary>
        private readonly ToolManager _toolManager;
        
        // 控件声明
        private ListView _collectionListView;
        /// <summary>
        /// Edit, delete, set-default and the three tool buttons start disabled; UpdateButtonStates
        /// enables them once a collection is selected.
        /// </summary>
        private Button _createButton;
        private Button _editButton;
        private Button _deleteButton;
        private Button _setDefaultButton;
        private Button _closeButton;
        private GroupBox _detailsGroupBox;
        private Label _nameLabel;
        private Label _descriptionLabel;
        private Label _countLabel;
        private Label _createdLabel;
        private Label _modifiedLabel;
        private ListView _toolsListView;
        private Button _addToolButton;
        private Button _removeToolButton;
        private Button _clearButton;

        /// <summary>
        /// InitializeComponent has to run before LoadCollections because it creates the list view.
        /// The first fill is a direct call, because the events are attached only after it.
        /// </summary>
        public FavoriteCollectionManagerForm()
        {
            _collectionManager = FavoriteCollectionManager.Instance;
            _toolManager = ToolManager.Instance;
            
            InitializeComponent();
            LoadCollections();
            
            // 订阅事件
            _collectionManager.CollectionChanged += OnCollectionChanged;
            _collectionManager.ContentChanged += OnContentChanged;
        }

        /// <summary>
        /// Controls use fixed pixel positions and keep the default top-left anchoring, so enlarging
        /// the window does not move or stretch them. If icon extraction throws, the standard
        /// information icon is used.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            
            // 窗体设置
            this.Text = "收藏夹管理器";
            this.Size = new Size(800, 600);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(600, 400);
            this.MaximizeBox = true;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.Font = new Font("微软雅黑", 9F);
            
            // 设置窗口图标 - 使用文件夹图标
            try
            {
                this.Icon = ExtractFolderIcon();
            }
            catch
            {
                this.Icon = SystemIcons.Information; // 回退到系统图标
            }

            #region 左侧收藏夹列表
            // 收藏夹列表
            this._collectionListView = new ListView
            {
                Location = new Point(12, 12),
                Size = new Size(250, 400),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false,
                HideSelection = false
            };
            this._collectionListView.Columns.Add("收藏夹名称", 180);
            this._collectionListView.Columns.Add("工具数", 60);
            this._collectionListView.SelectedIndexChanged += OnCollectionSelectionChanged;
            this.Controls.Add(this._collectionListView);

            // 收藏夹操作按钮
            this._createButton = new Button
            {
                Location = new Point(12, 420),
                Size = new Size(80, 30),
                Text = "新建",
                UseVisualStyleBackColor = true
            };
            this._createButton.Click += OnCreateButtonClick;
            this.Controls.Add(this._createButton);

            this._editButton = new Button
            {
                Location = new Point(98, 420),
                Size = new Size(80, 30),
                Text = "编辑",
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            this._editButton.Click += OnEditButtonClick;
            this.Controls.Add(this._editButton);

            this._deleteButton = new Button
            {
                Location = new Point(184, 420),
                Size = new Size(78, 30),
                Text = "删除",
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            this._deleteButton.Click += OnDeleteButtonClick;
            this.Controls.Add(this._deleteButton);

            this._setDefaultButton = new Button
            {
                Location = new Point(12, 456),
                Size = new Size(100, 30),
                Text = "设为默认",
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            this._setDefaultButton.Click += OnSetDefaultButtonClick;
            this.Controls.Add(this._setDefaultButton);
            #endregion

            #region 右侧详情面板
            // 详情组
            this._detailsGroupBox = new GroupBox
            {
                Location = new Point(280, 12),
                Size = new Size(500, 500),
                Text = "收藏夹详情"
            };
            this.Controls.Add(this._detailsGroupBox);

            // 基本信息
            this._nameLabel = new Label
            {
                Location = new Point(15, 25),
                Size = new Size(470, 25),
                Font = new Font("微软雅黑", 10F, FontStyle.Bold),
                Text = "选择一个收藏夹查看详情"
            };
            this._detailsGroupBox.Controls.Add(this._nameLabel);

            this._descriptionLabel = new Label
            {
                Location = new Point(15, 55),
                Size = new Size(470, 40),
                Font = new Font("微软雅黑", 9F),
                ForeColor = Color.Gray,
                Text = ""
            };
            this._detailsGroupBox.Controls.Add(this._descriptionLabel);

            this._countLabel = new Label
            {
                Location = new Point(15, 100),
                Size = new Size(200, 20),
                Text = ""
            };
            this._detailsGroupBox.Controls.Add(this._countLabel);

            this._createdLabel = new Label
            {
                Location = new Point(15, 125),
                Size = new Size(200, 20),
                Text = ""
            };
            this._detailsGroupBox.Controls.Add(this._createdLabel);

            this._modifiedLabel = new Label
            {
                Location = new Point(15, 150),
                Size = new Size(200, 20),
                Text = ""
            };
            this._detailsGroupBox.Controls.Add(this._modifiedLabel);

            // 工具列表
            this._toolsListView = new ListView
            {
                Location = new Point(15, 180),
                Size = new Size(470, 250),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                MultiSelect = false,
                HideSelection = false
            };
            this._toolsListView.Columns.Add("工具名称", 200);
            this._toolsListView.Columns.Add("描述", 200);
            this._toolsListView.Columns.Add("状态", 60);
            this._detailsGroupBox.Controls.Add(this._toolsListView);

            // 工具操作按钮
            this._addToolButton = new Button
            {
                Location = new Point(15, 440),
                Size = new Size(80, 30),
                Text = "添加工具",
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            this._addToolButton.Click += OnAddToolButtonClick;
            this._detailsGroupBox.Controls.Add(this._addToolButton);

            this._removeToolButton = new Button
            {
                Location = new Point(105, 440),
                Size = new Size(80, 30),
                Text = "移除工具",
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            this._removeToolButton.Click += OnRemoveToolButtonClick;
            this._detailsGroupBox.Controls.Add(this._removeToolButton);

            this._clearButton = new Button
            {
                Location = new Point(195, 440),
                Size = new Size(80, 30),
                Text = "清空",
                UseVisualStyleBackColor = true,
                Enabled = false
            };
            this._clearButton.Click += OnClearButtonClick;
            this._detailsGroupBox.Controls.Add(this._clearButton);
            #endregion

            #region 底部按钮
            this._closeButton = new Button
            {
                Location = new Point(700, 520),
                Size = new Size(80, 30),
                Text = "关闭",
                UseVisualStyleBackColor = true,
                DialogResult = DialogResult.OK
            };
            this._closeButton.Click += (s, e) => this.Close();
            this.Controls.Add(this._closeButton);
            #endregion

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Called once from the constructor and again on every CollectionChanged, so each call
        /// rebuilds all rows from the manager's current Collections.
        /// </summary>
        private void LoadCollections()
        {
            // Clearing the list also drops the selection, so the collection picked before is
            // remembered and selected again below.
            var selected = GetSelectedCollection();
            this._collectionListView.Items.Clear();
            
            foreach (var collection in _collectionManager.Collections)
            {
                var item = new ListViewItem(collection.Name);
                item.SubItems.Add(collection.Count.ToString());
                item.Tag = collection;
                
                // The suffix makes the row text differ from collection.Name. Other code finds a
                // row's collection through Tag or Id, never through the text.
                if (collection.IsDefault)
                {
                    item.Font = new Font(item.Font, FontStyle.Bold);
                    item.ForeColor = Color.Blue;
                    item.Text += " [默认]";
                }
                
                this._collectionListView.Items.Add(item);
            }

            // 选中之前选中的收藏夹，没有时选中第一个
            if (this._collectionListView.Items.Count > 0)
            {
                // Selecting a row fires SelectedIndexChanged, which fills the details
                // panel and sets the button states; with an empty list the panel keeps its
                // placeholder text and the buttons stay in their disabled start state.
                var item = this._collectionListView.Items.Cast<ListViewItem>()
                    .FirstOrDefault(i => selected != null && ((IFavoriteCollection)i.Tag).Id == selected.Id);
                (item ?? this._collectionListView.Items[0]).Selected = true;
            }
        }

        /// <summary>
        /// Also runs when the selection is cleared, with null, which resets the panel and disables
        /// the selection-dependent buttons.
        /// </summary>
        private void OnCollectionSelectionChanged(object sender, EventArgs e)
        {
            var selectedCollection = GetSelectedCollection();
            UpdateDetailsPanel(selectedCollection);
            UpdateButtonStates(selectedCollection);
        }

        /// <summary>
        /// MultiSelect is off, so there is at most one selected item. The result is null when no
        /// row is selected or when the Tag is not a collection.
        /// </summary>
        private IFavoriteCollection GetSelectedCollection()
        {
            if (this._collectionListView.SelectedItems.Count > 0)
            {
                return this._collectionListView.SelectedItems[0].Tag as IFavoriteCollection;
            }
            return null;
        }

        /// <summary>
        /// A null collection puts back the placeholder text and empties the tool list.
        /// </summary>
        private void UpdateDetailsPanel(IFavoriteCollection collection)
        {
            if (collection == null)
            {
                this._nameLabel.Text = "选择一个收藏夹查看详情";
                this._descriptionLabel.Text = "";
                this._countLabel.Text = "";
                this._createdLabel.Text = "";
                this._modifiedLabel.Text = "";
                this._toolsListView.Items.Clear();
                return;
            }

            this._nameLabel.Text = collection.Name + (collection.IsDefault ? " [默认]" : "");
            this._descriptionLabel.Text = collection.Description;
            this._countLabel.Text = $"工具数量：{collection.Count}";
            this._createdLabel.Text = $"创建时间：{collection.CreatedTime:yyyy-MM-dd HH:mm:ss}";
            this._modifiedLabel.Text = $"修改时间：{collection.LastModifiedTime:yyyy-MM-dd HH:mm:ss}";

            // 更新工具列表
            this._toolsListView.Items.Clear();
            // Each stored name is looked up again on every refresh. Unavailable tools show in
            // gray, and names with no matching tool show in red and are marked invalid.
            foreach (var toolName in collection.ToolNames)
            {
                var tool = _toolManager.GetTool(toolName);
                var item = new ListViewItem(toolName);
                
                if (tool != null)
                {
                    item.SubItems.Add(tool.Description);
                    item.SubItems.Add(tool.IsAvailable ? "可用" : "不可用");
                    if (!tool.IsAvailable)
                    {
                        item.ForeColor = Color.Gray;
                    }
                }
                else
                {
                    item.SubItems.Add("工具不存在");
                    item.SubItems.Add("无效");
                    item.ForeColor = Color.Red;
                }
                
                this._toolsListView.Items.Add(item);
            }
        }

        /// <summary>
        /// The default collection cannot be deleted or made default again. Remove and clear also
        /// need Count &gt; 0. The remove handler separately checks that a tool row is selected.
        /// </summary>
        private void UpdateButtonStates(IFavoriteCollection collection)
        {
            bool hasSelection = collection != null;
            bool canDelete = hasSelection && !collection.IsDefault;
            bool canSetDefault = hasSelection && !collection.IsDefault;
            
            this._editButton.Enabled = hasSelection;
            this._deleteButton.Enabled = canDelete;
            this._setDefaultButton.Enabled = canSetDefault;
            this._addToolButton.Enabled = hasSelection;
            this._removeToolButton.Enabled = hasSelection && collection.Count > 0;
            this._clearButton.Enabled = hasSelection && collection.Count > 0;
        }

        /// <summary>
        /// Only the manager is called here. The new row appears when CollectionChanged triggers
        /// LoadCollections. Any exception from the manager is shown to the user instead of being
        /// thrown.
        /// </summary>
        private void OnCreateButtonClick(object sender, EventArgs e)
        {
            using (var dialog = new FavoriteCollectionEditDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        _collectionManager.CreateCollection(dialog.CollectionName, dialog.CollectionDescription);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, $"创建收藏夹失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void OnEditButtonClick(object sender, EventArgs e)
        {
            var collection = GetSelectedCollection();
            if (collection == null) return;

            using (var dialog = new FavoriteCollectionEditDialog(collection.Name, collection.Description))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        // The rename and the description change are two separate calls. If the
                        // rename throws, the description is not updated either.
                        _collectionManager.RenameCollection(collection.Id, dialog.CollectionName);
                        _collectionManager.UpdateCollectionDescription(collection.Id, dialog.CollectionDescription);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, $"编辑收藏夹失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void OnDeleteButtonClick(object sender, EventArgs e)
        {
            var collection = GetSelectedCollection();
            if (collection == null) return;

            var result = MessageBox.Show(this, 
                $"确定要删除收藏夹 '{collection.Name}' 吗？\n\n此操作不可撤销。", 
                "确认删除", 
                MessageBoxButtons.YesNo, 
                MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                try
                {
                    // A confirmed deletion takes out the selected row. LoadCollections then finds
                    // no matching Id and selects the first row.
                    _collectionManager.DeleteCollection(collection.Id);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"删除收藏夹失败：{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void OnSetDefaultButtonClick(object sender, EventArgs e)
        {
            var collection = GetSelectedCollection();
            if (collection == null) return;

            var result = MessageBox.Show(this, 
                $"确定要将 '{collection.Name}' 设为默认收藏夹吗？", 
                "确认设置", 
                MessageBoxButtons.YesNo, 
                MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                // Another collection may lose its default mark, so the refresh comes from the
                // manager's events and not from local changes.
                _collectionManager.SetDefaultCollection(collection.Id);
            }
        }

        private void OnAddToolButtonClick(object sender, EventArgs e)
        {
            var collection = GetSelectedCollection();
            if (collection == null) return;

            // The dialog receives every registered tool together with the target collection. Each
            // tool chosen there is added with its own AddToolToCollection call.
            using (var dialog = new ToolSelectionDialog(_toolManager.AllTools.Values, collection))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    foreach (var tool in dialog.SelectedTools)
                    {
                        _collectionManager.AddToolToCollection(collection.Id, tool);
                    }
                }
            }
        }

        private void OnRemoveToolButtonClick(object sender, EventArgs e)
        {
            var collection = GetSelectedCollection();
            if (collection == null || this._toolsListView.SelectedItems.Count == 0) return;

            // The first column holds the raw stored name, even for tools that no longer exist.
            // Invalid red entries can therefore be removed as well.
            var toolName = this._toolsListView.SelectedItems[0].Text;
            var result = MessageBox.Show(this, 
                $"确定要从收藏夹中移除工具 '{toolName}' 吗？", 
                "确认移除", 
                MessageBoxButtons.YesNo, 
                MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                _collectionManager.RemoveToolFromCollection(collection.Id, toolName);
            }
        }

        private void OnClearButtonClick(object sender, EventArgs e)
        {
            var collection = GetSelectedCollection();
            if (collection == null) return;

            var result = MessageBox.Show(this, 
                $"确定要清空收藏夹 '{collection.Name}' 中的所有工具吗？\n\n此操作不可撤销。", 
                "确认清空", 
                MessageBoxButtons.YesNo, 
                MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                _collectionManager.ClearCollection(collection.Id);
            }
        }

        /// <summary>
        /// Manager events may be raised off the UI thread. Invoke runs this same method again on
        /// the UI thread and waits for it to finish.
        /// </summary>
        private void OnCollectionChanged(object sender, FavoriteCollectionChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => OnCollectionChanged(sender, e)));
                return;
            }

            LoadCollections();
        }

        /// <summary>
        /// Updates the details panel only when the changed collection is the one selected.
        /// </summary>
        private void OnContentChanged(object sender, FavoriteContentChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => OnContentChanged(sender, e)));
                return;
            }

            var currentCollection = GetSelectedCollection();
            if (currentCollection != null && currentCollection.Id == e.Collection.Id)
            {
                UpdateDetailsPanel(currentCollection);
                UpdateButtonStates(currentCollection);
            }

            // 更新列表中的数量
            foreach (ListViewItem item in this._collectionListView.Items)
            {
                var collection = item.Tag as IFavoriteCollection;
                if (collection != null && collection.Id == e.Collection.Id)
                {
                    item.SubItems[1].Text = collection.Count.ToString();
                    break;
                }
            }
        }
        
        /// <summary>
        /// 提取文件夹图标 - 提取Windows系统真正的文件夹图标
        /// </summary>
        private Icon ExtractFolderIcon()
        {
            try
            {
                string shell32Path = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\shell32.dll";
                IntPtr iconHandle = ExtractIcon(IntPtr.Zero, shell32Path, 3); // 索引3是文件夹图标
                // ExtractIcon returns a zero handle when the file has no icon at that index. Both
                // that case and any exception fall through to the standard information icon.
                if (iconHandle != IntPtr.Zero)
                {
                    return IconHelper.FromExtractedHandle(iconHandle);
                }
            }
            catch
            {
                // 忽略图标提取失败
            }
            
            return SystemIcons.Information; // 回退图标
        }
        
        /// <summary>
        /// With CharSet.Auto, the path string is marshalled to match the Unicode or ANSI entry
        /// point the runtime chooses.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr ExtractIcon(IntPtr hInst, string lpszExeFileName, int nIconIndex);

        /// <summary>
        /// Removing both handlers stops the long-lived manager from keeping this form alive and
        /// from calling into its disposed controls.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _collectionManager.CollectionChanged -= OnCollectionChanged;
            _collectionManager.ContentChanged -= OnContentChanged;
            base.OnFormClosed(e);
        }
    }
}
