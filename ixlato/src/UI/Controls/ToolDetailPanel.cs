/*
 * Shows the details of a selected tool or category in a fixed-layout WinForms panel and offers
 * run, extension, uninstall and favorite actions for tools. ShowToolDetails and
 * ShowCategoryDetails both write the shared _currentTool field and reset every label and button,
 * so whichever ran last decides what the click handlers act on. ClearDetails restores the empty
 * state when either one receives null. Clicks go to handlers that read _currentTool or a button's
 * Tag: running a tool raises ToolExecuted with its result, while uninstalling and favoriting go
 * through the ThirdPartyToolManager and FavoriteCollectionManager singletons and then refresh the
 * buttons. ToolExecutionEventArgs carries the tool and its result to subscribers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.Tools.UtilityTools;
using _ixlato.Utils;

namespace _ixlato.UI.Controls
{
    /// <summary>
    /// 工具详情面板
    /// 显示选中工具的详细信息和操作按钮
    /// </summary>
    public class ToolDetailPanel : Panel
    {
        /// <summary>
        /// The tool whose details are on screen. It is null after a category or a null selection,
        /// and then the execute and favorite handlers return without acting.
        /// </summary>
        private ISystemTool _currentTool;
        private Label _titleLabel;
        private Label _descriptionLabel;
        private Label _compatibilityLabel;
        private Button _executeButton;
        private Button _extensionButton; // 扩展功能按钮，支持IToolWithExtensions接口
        private Button _uninstallButton; // 卸载按钮，用于第三方软件
        private Button _favoriteButton; // 收藏按钮
        private PictureBox _iconPictureBox;
        private Panel _infoPanel;
        private Panel _actionPanel;
        /// <summary>
        /// Built once when the panel is constructed and reused for every tool or category that has
        /// no icon, so no new bitmap is made on each selection.
        /// </summary>
        private readonly Image _defaultIcon = SystemIcons.Application.ToBitmap(); // 没有图标时共用的默认图标
        private ContextMenuStrip _favoriteMenu; // 收藏菜单，下次打开前释放

        /// <summary>
        /// 工具执行事件
        /// </summary>
        public event EventHandler<ToolExecutionEventArgs> ToolExecuted;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ToolDetailPanel()
        {
            // Builds every child control once. Each button starts disabled, and the extension and
            // uninstall buttons also start hidden, until ShowToolDetails sets them for a tool.
            InitializeComponent();
        }

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            
            // ToolDetailPanel
            this.BackColor = Color.White;
            this.Padding = new Padding(20);
            this.Dock = DockStyle.Fill;
            
            // 图标
            _iconPictureBox = new PictureBox
            {
                Size = new Size(48, 48),
                Location = new Point(20, 20),
                SizeMode = PictureBoxSizeMode.StretchImage
            };
            this.Controls.Add(_iconPictureBox);
            
            // 信息面板
            _infoPanel = new Panel
            {
                Location = new Point(80, 20),
                Size = new Size(400, 200),
                BackColor = Color.Transparent
            };
            this.Controls.Add(_infoPanel);
            
            // 工具名称
            _titleLabel = new Label
            {
                Location = new Point(0, 0),
                Size = new Size(400, 30),
                Font = new Font("微软雅黑", 14F, FontStyle.Bold),
                ForeColor = Color.FromArgb(51, 51, 51),
                Text = "选择一个工具查看详情"
            };
            _infoPanel.Controls.Add(_titleLabel);
            
            // 工具描述
            _descriptionLabel = new Label
            {
                Location = new Point(0, 40),
                Size = new Size(400, 80),
                Font = new Font("微软雅黑", 9F),
                ForeColor = Color.FromArgb(102, 102, 102),
                Text = "",
                AutoSize = false
            };
            _infoPanel.Controls.Add(_descriptionLabel);
            
            // 兼容性信息
            _compatibilityLabel = new Label
            {
                Location = new Point(0, 130),
                Size = new Size(400, 20),
                Font = new Font("微软雅黑", 8F),
                ForeColor = Color.FromArgb(153, 153, 153),
                Text = ""
            };
            _infoPanel.Controls.Add(_compatibilityLabel);
            
            // 操作面板
            _actionPanel = new Panel
            {
                Location = new Point(20, 240),
                Size = new Size(480, 60),
                BackColor = Color.Transparent
            };
            this.Controls.Add(_actionPanel);
            
            // 执行按钮
            _executeButton = new Button
            {
                Location = new Point(0, 10),
                Size = new Size(120, 35),
                Font = new Font("微软雅黑", 9F, FontStyle.Regular),
                BackColor = Color.FromArgb(0, 120, 215),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Text = "执行工具",
                Enabled = false,
                Cursor = Cursors.Hand
            };
            _executeButton.FlatAppearance.BorderSize = 0;
            _executeButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(0, 100, 195);
            _executeButton.Click += OnExecuteButtonClick;
            _actionPanel.Controls.Add(_executeButton);
            
            // 扩展功能按钮
            _extensionButton = new Button
            {
                Location = new Point(130, 10),
                Size = new Size(120, 35),
                Font = new Font("微软雅黑", 9F, FontStyle.Regular),
                BackColor = Color.FromArgb(40, 167, 69),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Text = "扩展功能",
                Enabled = false,
                Visible = false,
                Cursor = Cursors.Hand
            };
            _extensionButton.FlatAppearance.BorderSize = 0;
            _extensionButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(34, 142, 58);
            _extensionButton.Click += OnExtensionButtonClick;
            _actionPanel.Controls.Add(_extensionButton);
            
            // 卸载按钮（仅用于第三方软件）
            _uninstallButton = new Button
            {
                Location = new Point(250, 10),
                Size = new Size(100, 35),
                Font = new Font("微软雅黑", 9F, FontStyle.Regular),
                BackColor = Color.FromArgb(220, 53, 69),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Text = "卸载工具",
                Enabled = false,
                Visible = false,
                Cursor = Cursors.Hand
            };
            _uninstallButton.FlatAppearance.BorderSize = 0;
            _uninstallButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(200, 35, 51);
            _uninstallButton.Click += OnUninstallButtonClick;
            _actionPanel.Controls.Add(_uninstallButton);
            
            // 收藏按钮
            _favoriteButton = new Button
            {
                Location = new Point(360, 10),
                Size = new Size(100, 35),
                Font = new Font("微软雅黑", 9F, FontStyle.Regular),
                BackColor = Color.FromArgb(255, 193, 7),
                ForeColor = Color.Black,
                FlatStyle = FlatStyle.Flat,
                Text = "收藏 ▼",
                Enabled = false,
                Cursor = Cursors.Hand
            };
            _favoriteButton.FlatAppearance.BorderSize = 0;
            _favoriteButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(255, 173, 0);
            _favoriteButton.Click += OnFavoriteButtonClick;
            _actionPanel.Controls.Add(_favoriteButton);
            
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 显示工具详情
        /// </summary>
        /// <param name="tool">要显示的工具</param>
        public void ShowToolDetails(ISystemTool tool)
        {
            // Stored before the null check, so a null tool also clears the reference the click
            // handlers read. ClearDetails does not touch this field itself.
            _currentTool = tool;
            
            // A null tool takes the same path as an empty selection: ClearDetails resets every
            // control to its initial text and disabled state.
            if (tool == null)
            {
                ClearDetails();
                return;
            }
            
            // 更新图标
            if (tool.Icon != null)
            {
                // The tool's own image is shown as given. A tool without one falls back to the
                // shared default icon.
                _iconPictureBox.Image = tool.Icon;
            }
            else
            {
                _iconPictureBox.Image = _defaultIcon;
            }
            
            // 更新标题和描述
            _titleLabel.Text = tool.Name;
            // Title and description come straight from the tool with no formatting.
            _descriptionLabel.Text = tool.Description;
            
            // 更新兼容性信息
            string currentVersion = SystemInfoHelper.GetWindowsVersionName();
            // Compatibility is decided by the tool itself. The version name from SystemInfoHelper
            // only appears in the displayed text.
            bool isCompatible = tool.ValidateSystemCompatibility();
            
            // The label text is assembled first and assigned once. For example, an incompatible
            // tool gets "<current system> (needs Windows <MinimumWindowsVersion> or later)" in
            // red, and a compatible one gets the "(compatible)" suffix in green.
            string compatibilityText = $"当前系统: {currentVersion}";
            if (isCompatible)
            {
                compatibilityText += " (兼容)";
                _compatibilityLabel.ForeColor = Color.Green;
            }
            else
            {
                compatibilityText += $" (需要 Windows {tool.MinimumWindowsVersion} 或更高版本)";
                _compatibilityLabel.ForeColor = Color.Red;
            }
            
            _compatibilityLabel.Text = compatibilityText;
            
            // 主操作按钮状态
            _executeButton.Enabled = tool.IsAvailable;
            
            // 更新按钮文本和颜色
            if (!tool.IsAvailable)
            {
                // An unavailable tool gets a grey button with a different caption. The available
                // branch puts back the blue color and normal caption, because an earlier tool or
                // category may have changed them.
                _executeButton.Text = "工具不可用";
                _executeButton.BackColor = Color.Gray;
            }
            else
            {
                _executeButton.Text = "执行工具";
                _executeButton.BackColor = Color.FromArgb(0, 120, 215);
            }
            
            // 检查是否支持扩展功能
            IToolWithExtensions extensionsTool = tool as IToolWithExtensions;
            // The extension button appears only when the tool implements IToolWithExtensions and
            // reports HasExtensions. The tool is stored in Tag, so the click handler reads it from
            // the button rather than from _currentTool.
            if (extensionsTool != null && extensionsTool.HasExtensions)
            {
                _extensionButton.Visible = true;
                _extensionButton.Enabled = true;
                _extensionButton.Text = extensionsTool.ExtensionButtonText;
                _extensionButton.Tag = extensionsTool;
            }
            else
            {
                // Hiding the button and clearing Tag keeps the extension handler from acting on a
                // tool selected earlier.
                _extensionButton.Visible = false;
                _extensionButton.Enabled = false;
                _extensionButton.Tag = null;
            }
            
            // 检查是否为第三方软件工具，显示卸载按钮
            ThirdPartyTool thirdPartyTool = tool as ThirdPartyTool;
            if (thirdPartyTool != null)
            {
                // The software record behind a third-party tool is used both for the install check
                // and as the uninstall button's Tag.
                var software = thirdPartyTool.GetSoftware();
                var thirdPartyManager = ThirdPartyToolManager.Instance;
                var config = AppConfig.Instance;
                
                // The mode is read from the ThirdPartyTools config section and defaults to "Cloud"
                // when the key is missing.
                string mode = config.GetString("ThirdPartyTools", "Mode", "Cloud");
                bool isInstalled = thirdPartyManager.IsInstalled(software.Id);
                // Uninstall is offered only when both conditions hold. For example, with mode
                // "Cloud" and the software installed the button shows, while with mode "Diy" it
                // stays hidden whether or not the software is installed.
                bool shouldShowUninstall = mode != "Diy" && isInstalled;
                
                if (shouldShowUninstall)
                {
                    _uninstallButton.Visible = true;
                    _uninstallButton.Enabled = true;
                    // Tag carries the software object, so the uninstall handler knows what to
                    // remove without looking at _currentTool.
                    _uninstallButton.Tag = software;
                }
                else
                {
                    _uninstallButton.Visible = false;
                    _uninstallButton.Enabled = false;
                    _uninstallButton.Tag = null;
                }
                
                // 显示收藏按钮
                _favoriteButton.Visible = true;
                _favoriteButton.Enabled = true;
                // The favorite button's caption and colors are recomputed from current collection
                // membership, not carried over from the last tool shown.
                UpdateFavoriteButton(tool);
            }
            else
            {
                _uninstallButton.Visible = false;
                _uninstallButton.Enabled = false;
                _uninstallButton.Tag = null;
                
                // 显示收藏按钮（对于其他类型的工具也启用）
                _favoriteButton.Visible = true;
                _favoriteButton.Enabled = true;
                // Non-third-party tools end the same way as third-party ones: uninstall is hidden
                // and the favorite button is enabled and refreshed.
                UpdateFavoriteButton(tool);
            }
        }

        /// <summary>
        /// 显示分类详情
        /// </summary>
        /// <param name="category">要显示的分类</param>
        public void ShowCategoryDetails(ICategory category)
        {
            // Cleared first, so execute and favorite clicks are ignored while a category is
            // displayed.
            _currentTool = null; // 分类不是工具，清空当前工具
            
            if (category == null)
            {
                ClearDetails();
                return;
            }

            // 检测是否为收藏夹相关分类（在函数开始就计算一次，供整个方法使用）
            bool isFavoriteRelatedCategory = IsFavoriteRelatedCategory(category);
            // A category counts as a single favorite collection when it implements
            // IFavoriteCollection or its runtime type name matches the adapter's name. The match
            // is by string, so renaming that class changes which branch runs below.
            bool isFavoriteCollectionAdapter = category is IFavoriteCollection || 
                category.GetType().Name == "FavoriteCollectionCategoryAdapter";
            bool isFavoriteRootCategory = category.Name == "收藏夹";

            // 更新图标
            if (category.Icon != null)
            {
                _iconPictureBox.Image = category.Icon;
            }
            else
            {
                _iconPictureBox.Image = _defaultIcon;
            }
            
            // 更新标题
            _titleLabel.Text = category.Name;
            
            // 对于收藏夹，显示特殊信息；对于普通分类，显示统计信息
            string description;
            
            if (isFavoriteCollectionAdapter)
            {
                // 收藏夹的特殊处理 - 使用原始收藏夹对象的信息
                IFavoriteCollection favoriteCollection = null;
                
                // A category that is itself a collection is used directly. The adapter case needs
                // the wrapped object instead.
                if (category is IFavoriteCollection directCollection)
                {
                    favoriteCollection = directCollection;
                }
                else if (category.GetType().Name == "FavoriteCollectionCategoryAdapter")
                {
                    // 通过反射获取OriginalCollection属性
                    var originalCollectionProperty = category.GetType().GetProperty("OriginalCollection");
                    // The wrapped collection is read by reflection from a property named
                    // OriginalCollection. If that property is missing or its value is not an
                    // IFavoriteCollection, the result stays null and the failure text is shown.
                    favoriteCollection = originalCollectionProperty?.GetValue(category) as IFavoriteCollection;
                }
                
                if (favoriteCollection != null)
                {
                    // The collection's own description comes first, followed by its tool count,
                    // creation time as month-day hour:minute, and a default marker. For example,
                    // an empty description, Count 3 and IsDefault produce the count line, the
                    // creation line and the marker, with no blank line before them.
                    description = favoriteCollection.Description;
                    if (!string.IsNullOrEmpty(description))
                    {
                        description += $"\n\n包含 {favoriteCollection.Count} 个工具";
                        description += $"\n创建：{favoriteCollection.CreatedTime:MM-dd HH:mm}";
                        if (favoriteCollection.IsDefault)
                        {
                            description += "\n[默认收藏夹]";
                        }
                    }
                    else
                    {
                        description = $"包含 {favoriteCollection.Count} 个工具";
                        description += $"\n创建：{favoriteCollection.CreatedTime:MM-dd HH:mm}";
                        if (favoriteCollection.IsDefault)
                        {
                            description += "\n[默认收藏夹]";
                        }
                    }
                }
                else
                {
                    // Shown when neither route yields a collection object.
                    description = "收藏夹信息获取失败";
                }
            }
            else if (category.GetType().Name == "FavoriteRootCategoryAdapter")
            {
                // 收藏夹根分类的特殊处理
                var favoriteManager = FavoriteCollectionManager.Instance;
                // Counts tools across every collection. For example, collections holding 2, 0 and
                // 5 tools give 3 collections and 7 tools.
                int totalFavorites = 0;
                {
                    foreach (var collection in favoriteManager.Collections)
                    {
                        totalFavorites += collection.Count;
                    }
                }
                // Collections is enumerated a second time here to count the collections
                // themselves.
                int collectionCount = favoriteManager.Collections.Count();
                
                description = category.Description;
                if (!string.IsNullOrEmpty(description))
                {
                    description += $"\n\n包含 {collectionCount} 个收藏夹";
                    // A total of 0 omits the tool count, leaving only the number of collections.
                    if (totalFavorites > 0)
                    {
                        description += $"，共 {totalFavorites} 个工具";
                    }
                }
                else
                {
                    description = $"包含 {collectionCount} 个收藏夹";
                    if (totalFavorites > 0)
                    {
                        description += $"，共 {totalFavorites} 个工具";
                    }
                }
            }
            else
            {
                // 普通分类的处理
                description = category.Description;
                // Counts are appended only when the category has a description. Otherwise the
                // label receives Description unchanged, with no counts.
                if (!string.IsNullOrEmpty(description))
                {
                    int toolCount = category.Tools.Count;
                    int subCategoryCount = category.SubCategories.Count;
                    description += $"\n\n包含 {toolCount} 个工具";
                    if (subCategoryCount > 0)
                    {
                        description += $"，{subCategoryCount} 个子分类";
                    }
                }
            }
            
            // Exactly one of the three branches above sets description, so it is always assigned
            // here.
            _descriptionLabel.Text = description;
            
            // 清空兼容性信息
            _compatibilityLabel.Text = "";
            
            // 禁用所有不适用于分类的按钮
            _executeButton.Enabled = false;
            // The category view disables execution no matter what the category contains.
            _executeButton.Text = "选择工具执行";
            _executeButton.BackColor = Color.Gray;
            
            _extensionButton.Visible = false;
            _extensionButton.Enabled = false;
            _extensionButton.Tag = null;
            
            // Uninstall never applies to a category. Clearing Tag also drops any software left
            // over from a tool shown earlier.
            _uninstallButton.Visible = false;
            _uninstallButton.Enabled = false;
            _uninstallButton.Tag = null;
            
            // 收藏按钮处理
            if (isFavoriteRelatedCategory)
            {
                // 收藏夹相关分类不需要收藏按钮
                _favoriteButton.Enabled = false;
                // Either branch leaves the favorite button disabled, with its default caption and
                // colors.
                _favoriteButton.Text = "收藏 ▼";
                _favoriteButton.BackColor = Color.FromArgb(255, 193, 7);
                _favoriteButton.ForeColor = Color.Black;
            }
            else
            {
                // 普通分类也不需要收藏按钮，因为收藏的是工具而不是分类
                _favoriteButton.Enabled = false;
                _favoriteButton.Text = "收藏 ▼";
                _favoriteButton.BackColor = Color.FromArgb(255, 193, 7);
                _favoriteButton.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// 清空详情显示
        /// </summary>
        private void ClearDetails()
        {
            // Returns every control to the look it has before any selection. _currentTool is left
            // for the caller to set.
            _iconPictureBox.Image = null;
            _titleLabel.Text = "选择一个工具查看详情";
            _descriptionLabel.Text = "";
            _compatibilityLabel.Text = "";
            _executeButton.Enabled = false;
            _executeButton.Text = "选择工具执行";
            _executeButton.BackColor = Color.Gray;
            
            // 隐藏扩展功能按钮
            _extensionButton.Visible = false;
            _extensionButton.Enabled = false;
            _extensionButton.Tag = null;
            
            // 隐藏卸载按钮
            _uninstallButton.Visible = false;
            _uninstallButton.Enabled = false;
            _uninstallButton.Tag = null;
            
            // 禁用收藏按钮
            _favoriteButton.Enabled = false;
            _favoriteButton.Text = "收藏 ▼";
            _favoriteButton.BackColor = Color.FromArgb(255, 193, 7);
            _favoriteButton.ForeColor = Color.Black;
        }

        /// <summary>
        /// 执行按钮点击事件
        /// </summary>
        private void OnExecuteButtonClick(object sender, EventArgs e)
        {
            // Availability is checked again at click time instead of relying only on the button's
            // enabled state.
            if (_currentTool != null && _currentTool.IsAvailable)
            {
                ExecuteTool(_currentTool);
            }
        }

        /// <summary>
        /// 扩展功能按钮点击事件
        /// </summary>
        private void OnExtensionButtonClick(object sender, EventArgs e)
        {
            // The tool comes from the Tag set in ShowToolDetails. A null Tag or a sender that is
            // not a button does nothing.
            Button button = sender as Button;
            if (button?.Tag is IToolWithExtensions extensionsTool)
            {
                try
                {
                    // 显示扩展功能，传入父窗体作为Owner
                    extensionsTool.ShowExtensions(this.FindForm());
                }
                catch (Exception ex)
                {
                    // Errors raised while opening the extensions are shown in a message box and do
                    // not propagate out of the click handler. FindForm supplies the owning window.
                    MessageBox.Show(
                        $"打开扩展功能时发生错误：{ex.Message}",
                        "错误",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                }
            }
        }

        /// <summary>
        /// 卸载按钮点击事件
        /// </summary>
        private void OnUninstallButtonClick(object sender, EventArgs e)
        {
            // The software to remove comes from the Tag set only when the uninstall button was
            // made visible.
            Button button = sender as Button;
            if (button?.Tag is ThirdPartySoftware software)
            {
                var confirmResult = MessageBox.Show(
                    this,
                    $"确定要卸载软件 '{software.Name}' 吗？\n\n这将删除所有已安装的文件。",
                    "确认卸载",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question
                );

                // Any answer other than Yes returns before ThirdPartyToolManager is touched.
                if (confirmResult != DialogResult.Yes)
                    return;

                try
                {
                    var thirdPartyManager = ThirdPartyToolManager.Instance;
                    // The manager reports the outcome as a bool. A false result only shows a
                    // message, while an exception is both shown and logged.
                    bool success = thirdPartyManager.UninstallSoftware(software.Id);
                    
                    if (success)
                    {
                        MessageBox.Show(
                            this,
                            $"软件 '{software.Name}' 卸载成功！",
                            "卸载成功",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information
                        );
                        
                        // 更新按钮状态
                        _uninstallButton.Visible = false;
                        // After a successful uninstall the button is hidden and its Tag cleared,
                        // so it cannot target the removed software again.
                        _uninstallButton.Enabled = false;
                        _uninstallButton.Tag = null;
                        
                        if (_currentTool is ThirdPartyTool thirdPartyTool)
                        {
                            // 重新检查软件是否已安装，如果未安装则恢复"执行工具"按钮
                            var soft = thirdPartyTool.GetSoftware();
                            // Installation is checked again through the manager. If the software
                            // is gone, the execute button gets its ready caption and color back,
                            // though its Enabled state is not changed here.
                            bool stillInstalled = thirdPartyManager.IsInstalled(soft.Id);
                            if (!stillInstalled)
                            {
                                _executeButton.Text = "执行工具";
                                _executeButton.BackColor = Color.FromArgb(0, 120, 215);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(
                            this,
                            $"软件 '{software.Name}' 卸载失败！",
                            "卸载失败",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error
                        );
                    }
                }
                catch (Exception uninstallEx)
                {
                    MessageBox.Show(
                        this,
                        $"卸载失败: {uninstallEx.Message}",
                        "错误",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                    
                    // Only the exception path writes to the log, together with the software name.
                    LogManager.LogError($"卸载软件失败: {software.Name}", uninstallEx);
                }
            }
        }

        /// <summary>
        /// 收藏按钮点击事件
        /// </summary>
        private void OnFavoriteButtonClick(object sender, EventArgs e)
        {
            // There is nothing to favorite while a category or nothing is selected.
            if (_currentTool == null) return;

            // 显示收藏夹选择菜单
            _favoriteMenu?.Dispose();
            // The previous menu is disposed and a new one is built on every click, so the field
            // holds at most one menu, with items that match current membership.
            ContextMenuStrip menu = _favoriteMenu = new ContextMenuStrip();
            var favoriteManager = FavoriteCollectionManager.Instance;
            
            // 添加现有收藏夹
            foreach (var collection in favoriteManager.Collections)
            {
                // One item per collection, ticked when the collection already holds a tool with
                // the current tool's name. Membership is keyed by name, not by object.
                var menuItem = new ToolStripMenuItem(collection.GetSummary())
                {
                    Tag = collection,
                    Checked = collection.ContainsTool(_currentTool.Name)
                };
                
                if (collection.IsDefault)
                {
                    // The default collection is shown in bold so it stands out among the
                    // collection items.
                    menuItem.Font = new Font(menuItem.Font, FontStyle.Bold);
                }
                
                menuItem.Click += OnFavoriteMenuItemClick;
                menu.Items.Add(menuItem);
            }
            
            // 分隔线
            menu.Items.Add(new ToolStripSeparator());
            
            // 快速收藏到默认收藏夹
            var quickAddItem = new ToolStripMenuItem("添加到默认收藏夹");
            // This lambda reads _currentTool when it is clicked, not when the menu was built, and
            // adds the tool to whichever collection DefaultCollection points to at that moment.
            quickAddItem.Click += (s, args) =>
            {
                try
                {
                    favoriteManager.AddToolToCollection(favoriteManager.DefaultCollection.Id, _currentTool);
                    UpdateFavoriteButton(_currentTool);
                }
                catch (Exception ex)
                {
                    ShowMessage($"添加到收藏夹失败：{ex.Message}", MessageBoxIcon.Error);
                }
            };
            menu.Items.Add(quickAddItem);
            
            // 移除所有收藏
            var removeAllItem = new ToolStripMenuItem("从所有收藏夹移除");
            removeAllItem.Click += (s, args) =>
            {
                try
                {
                    var collectionsContaining = favoriteManager.GetCollectionsContainingTool(_currentTool.Name);
                    // ToList copies the matching collections before any removal, so the loop does
                    // not iterate the manager's result while removing from those collections.
                    foreach (var collection in collectionsContaining.ToList())
                    {
                        favoriteManager.RemoveToolFromCollection(collection.Id, _currentTool.Name);
                    }
                    // Refreshes the button so its count drops to zero and it goes back to the
                    // yellow default look.
                    UpdateFavoriteButton(_currentTool);
                }
                catch (Exception ex)
                {
                    ShowMessage($"移除收藏失败：{ex.Message}", MessageBoxIcon.Error);
                }
            };
            menu.Items.Add(removeAllItem);
            
            // 显示菜单
            var button = sender as Button;
            // The menu opens just below the button's lower-left corner. The sender is the favorite
            // button that raised the click.
            menu.Show(button, new Point(0, button.Height));
        }
        
        /// <summary>
        /// 收藏菜单项点击事件
        /// </summary>
        private void OnFavoriteMenuItemClick(object sender, EventArgs e)
        {
            // The same guard as in the button handler, since the selection can change while the
            // menu is open.
            if (_currentTool == null) return;
            
            var menuItem = sender as ToolStripMenuItem;
            var collection = menuItem?.Tag as IFavoriteCollection;
            // Items without a collection in Tag, such as the separator or the two action items,
            // are ignored here.
            if (collection == null) return;
            
            var favoriteManager = FavoriteCollectionManager.Instance;
            
            try
            {
                // The tick reflects membership when the menu was built, so clicking toggles: a
                // ticked item removes the tool and an unticked one adds it.
                if (menuItem.Checked)
                {
                    // 从收藏夹中移除
                    favoriteManager.RemoveToolFromCollection(collection.Id, _currentTool.Name);
                }
                else
                {
                    // 添加到收藏夹
                    favoriteManager.AddToolToCollection(collection.Id, _currentTool);
                }
                
                // 更新按钮显示
                UpdateFavoriteButton(_currentTool);
            }
            catch (Exception ex)
            {
                // Errors from the manager are reported and do not propagate out of the menu click.
                ShowMessage($"操作收藏夹失败：{ex.Message}", MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// 更新收藏按钮显示
        /// </summary>
        private void UpdateFavoriteButton(ISystemTool tool)
        {
            if (tool == null)
            {
                // A null tool leaves the button disabled with its default caption and colors.
                _favoriteButton.Enabled = false;
                _favoriteButton.Text = "收藏 ▼";
                _favoriteButton.BackColor = Color.FromArgb(255, 193, 7);
                _favoriteButton.ForeColor = Color.Black;
                return;
            }
            
            _favoriteButton.Enabled = true;
            
            var favoriteManager = FavoriteCollectionManager.Instance;
            // The count is the number of collections whose contents include the tool's name.
            var collectionsContaining = favoriteManager.GetCollectionsContainingTool(tool.Name);
            var count = collectionsContaining.Count();
            
            if (count > 0)
            {
                // For example, a tool in two collections shows "(2)" on a green button. A count of
                // 0 uses the yellow default look instead.
                _favoriteButton.Text = $"已收藏 ({count}) ▼";
                _favoriteButton.BackColor = Color.FromArgb(40, 167, 69);
                _favoriteButton.ForeColor = Color.White;
                _favoriteButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(34, 142, 58);
            }
            else
            {
                _favoriteButton.Text = "收藏 ▼";
                _favoriteButton.BackColor = Color.FromArgb(255, 193, 7);
                _favoriteButton.ForeColor = Color.Black;
                // The hover color is set in both branches, because each branch changes it from
                // what the other one set.
                _favoriteButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(255, 173, 0);
            }
        }

        /// <summary>
        /// 执行工具
        /// </summary>
        private void ExecuteTool(ISystemTool tool)
        {
            // 检查用户设置
            if (UserSettings.ConfirmBeforeExecute)
            {
                // Confirmation is asked only when UserSettings.ConfirmBeforeExecute is on, and the
                // prompt includes the tool's description.
                var result = MessageBox.Show(
                    this,
                    $"确定要执行工具 '{tool.Name}' 吗？\n\n{tool.Description}",
                    "确认执行",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question
                );

                // Declining returns before the button is touched, so its state stays as
                // ShowToolDetails left it.
                if (result != DialogResult.Yes)
                    return;
            }

            // 禁用按钮并显示执行状态
            _executeButton.Enabled = false;
            // The button stays disabled for the whole synchronous Execute call, so another click
            // cannot start a second run until the finally block runs.
            _executeButton.Text = "正在执行...";

            try
            {
                // 执行工具
                var executionResult = tool.Execute();
                
                // 触发执行事件
                OnToolExecuted(new ToolExecutionEventArgs(tool, executionResult));

                // The event is raised for successful and failed results alike, before any message,
                // so subscribers always see the result.
                if (!executionResult.Success)
                {
                    ShowMessage($"工具 '{tool.Name}' 执行失败：{executionResult.Message}", MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                // An exception is turned into a failure result and passed to the same event, so
                // subscribers are notified as they are for a normal failure.
                var errorResult = ToolExecutionResult.CreateFailure($"执行异常：{ex.Message}", ex, 0);
                OnToolExecuted(new ToolExecutionEventArgs(tool, errorResult));
                
                ShowMessage($"工具 '{tool.Name}' 执行时发生异常：{ex.Message}", MessageBoxIcon.Error);
            }
            finally
            {
                // 重新启用按钮
                if (tool.IsAvailable)
                {
                    // IsAvailable is read again after execution. An available tool gets its button
                    // back, while an unavailable one stays disabled with the unavailable caption
                    // and keeps its current background color.
                    _executeButton.Enabled = true;
                    _executeButton.Text = "执行工具";
                }
                else
                {
                    _executeButton.Text = "工具不可用";
                }
            }
        }

        /// <summary>
        /// 显示消息
        /// </summary>
        private void ShowMessage(string message, MessageBoxIcon icon)
        {
            // Every message from the panel uses the same caption and an OK button, and it is owned
            // by this panel.
            MessageBox.Show(this, message, "系统工具", MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// 检查分类是否与收藏夹相关
        /// </summary>
        private bool IsFavoriteRelatedCategory(ICategory category)
        {
            // 检查是否为收藏夹类型或适配器
            if (category is IFavoriteCollection) return true;
            
            // 检查类型名称
            var type = category.GetType();
            // The type names are compared as strings, matching the checks in ShowCategoryDetails.
            if (type.Name == "FavoriteCollectionCategoryAdapter") return true;
            if (type.Name == "FavoriteRootCategoryAdapter") return true;
            
            // 检查名称是否为"收藏夹"
            if (category.Name == "收藏夹") return true;
            
            // A category is treated as favorite-related if any one of the four checks matches.
            return false;
        }

        /// <summary>
        /// 触发工具执行事件
        /// </summary>
        protected virtual void OnToolExecuted(ToolExecutionEventArgs e)
        {
            // Raised only when there are subscribers. Being protected virtual, it lets derived
            // panels intercept every execution result.
            ToolExecuted?.Invoke(this, e);
        }
    }

    /// <summary>
    /// 工具执行事件参数
    /// </summary>
    public class ToolExecutionEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and read-only afterwards.
        /// </summary>
        public ISystemTool Tool { get; }
        public ToolExecutionResult Result { get; }

        public ToolExecutionEventArgs(ISystemTool tool, ToolExecutionResult result)
        {
            // Stored as given, with no null check on either argument.
            Tool = tool;
            Result = result;
        }
    }
}
