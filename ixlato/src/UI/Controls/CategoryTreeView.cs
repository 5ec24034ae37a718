/*
 * Shows favorite collections and the tool manager's category hierarchy as one WinForms tree, and
 * raises ToolSelected or CategorySelected when a node is left-clicked. A node carries an ICategory
 * or an ISystemTool in its Tag, and favorites are wrapped in adapters so they look like
 * categories. The click, expand and collapse handlers read that Tag. LoadCategories rebuilds the
 * whole tree and then restores expansion and selection through UIStateManager. Changes from the
 * favorites manager, marshalled to the UI thread, either rebuild everything or refresh one
 * collection node in place, while SearchTools swaps the tree for a flat result list until it gets
 * an empty keyword.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Managers;

namespace _ixlato.UI.Controls
{
    /// <summary>
    /// 分类树形控件
    /// 用于按分类显示系统工具
    /// </summary>
    public class CategoryTreeView : TreeView
    {
        /// <summary>
        /// Shared instance that supplies root categories, keyword search and tool lookup by name.
        /// </summary>
        private readonly ToolManager _toolManager;
        /// <summary>
        /// Source of the favorite collections; its two change events are attached in the
        /// constructor and detached in Dispose.
        /// </summary>
        private readonly FavoriteCollectionManager _favoriteManager;

        /// <summary>
        /// 工具选择事件
        /// </summary>
        public event EventHandler<ToolSelectedEventArgs> ToolSelected;

        /// <summary>
        /// 分类选择事件
        /// </summary>
        public event EventHandler<CategorySelectedEventArgs> CategorySelected;

        public CategoryTreeView()
        {
            _toolManager = ToolManager.Instance;
            _favoriteManager = FavoriteCollectionManager.Instance;
            
            // Handlers are attached before the first load, and both manager fields are set before
            // it because LoadCategories reads both of them.
            InitializeComponent();
            LoadCategories();
            
            // 订阅收藏夹变化事件
            _favoriteManager.CollectionChanged += OnFavoriteCollectionChanged;
            // The favorites manager is a shared instance that outlives this control, so these
            // subscriptions are removed in Dispose; otherwise the manager would keep the control
            // reachable.
            _favoriteManager.ContentChanged += OnFavoriteContentChanged;
        }

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            // 设置TreeView属性
            this.ShowLines = true;
            this.ShowPlusMinus = true;
            this.ShowRootLines = true;
            this.HideSelection = false;
            this.FullRowSelect = true;
            this.ItemHeight = 24;
            this.Font = new Font("微软雅黑", 9F, FontStyle.Regular);
            this.BackColor = Color.White;
            this.BorderStyle = BorderStyle.None;
            
            // 订阅事件
            this.NodeMouseClick += OnNodeMouseClick;
            this.BeforeExpand += OnBeforeExpand;
            this.BeforeCollapse += OnBeforeCollapse;
        }

        /// <summary>
        /// 加载分类数据
        /// </summary>
        public void LoadCategories()
        {
            this.BeginUpdate();
            // Records whether EndUpdate has already run, so the catch block calls it at most once
            // per BeginUpdate.
            bool updateEnded = false;
            try
            {
                // Clearing also discards any search result view; favorites go in first, so the
                // favorites node ends up above the categories.
                this.Nodes.Clear();

                // 添加收藏夹集合
                LoadFavoriteCollections();

                // 加载根分类
                foreach (var category in _toolManager.RootCategories)
                {
                    // Each root category is added and then filled with its whole subtree before
                    // the next one.
                    var categoryNode = CreateCategoryNode(category);
                    this.Nodes.Add(categoryNode);
                    
                    // 递归加载子分类和工具
                    LoadSubCategories(categoryNode, category);
                }
                
                // Closes the BeginUpdate above; the state restore calls that follow run with
                // redrawing resumed.
                this.EndUpdate();
                updateEnded = true;
                
                // 恢复展开状态
                UIStateManager.RestoreExpandedState(this);
                
                // 恢复选中状态
                UIStateManager.RestoreSelectedState(this);
            }
            catch
            {
                // A failure while restoring the state comes after EndUpdate has already run.
                if (!updateEnded) this.EndUpdate();
                // A bare throw rethrows the original exception with its stack trace.
                throw;
            }
        }

        /// <summary>
        /// 创建分类节点
        /// </summary>
        private TreeNode CreateCategoryNode(ICategory category)
        {
            // The Tag holds the category itself, which the click and expand handlers pattern-match
            // on; setting SelectedImageIndex to the same value keeps the icon unchanged when the
            // node is selected.
            var node = new TreeNode(category.Name)
            {
                Tag = category,
                ImageIndex = 0, // 文件夹图标
                SelectedImageIndex = 0
            };
            
            // 设置节点样式
            node.ForeColor = Color.FromArgb(64, 64, 64);
            
            return node;
        }

        /// <summary>
        /// 创建工具节点
        /// </summary>
        private TreeNode CreateToolNode(ISystemTool tool)
        {
            // Unavailable tools still get a node, keep their tool in Tag and still raise
            // ToolSelected when clicked; only the colour and the text differ.
            var node = new TreeNode(tool.Name)
            {
                Tag = tool,
                ImageIndex = 1, // 工具图标
                SelectedImageIndex = 1
            };
            
            // 设置节点样式
            if (tool.IsAvailable)
            {
                node.ForeColor = Color.Black;
            }
            else
            {
                node.ForeColor = Color.Gray;
                // The suffix changes only the display text; the tool's Name is left as it is.
                node.Text += " (不可用)";
            }
            
            return node;
        }

        /// <summary>
        /// 加载子分类
        /// </summary>
        private void LoadSubCategories(TreeNode parentNode, ICategory category)
        {
            // 添加子分类
            foreach (var subCategory in category.SubCategories)
            {
                // Subcategories come first at each level, and each one is filled depth-first
                // before its next sibling.
                var subCategoryNode = CreateCategoryNode(subCategory);
                parentNode.Nodes.Add(subCategoryNode);
                
                // 递归加载
                LoadSubCategories(subCategoryNode, subCategory);
            }
            
            // 添加该分类下的工具
            foreach (var tool in category.Tools.OrderBy(t => t.Name))
            {
                // Tools follow the subcategories in name order; for example tools named "b" and
                // "a" appear as "a", then "b".
                var toolNode = CreateToolNode(tool);
                parentNode.Nodes.Add(toolNode);
            }
        }

        /// <summary>
        /// 节点点击事件
        /// </summary>
        private void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only left clicks are handled, so right or middle clicks neither select a node nor
            // raise an event.
            if (e.Button == MouseButtons.Left)
            {
                // 选中节点
                this.SelectedNode = e.Node;
                
                // 保存选中状态
                UIStateManager.SaveSelectedState(this);

                // 检查是否为工具节点
                if (e.Node.Tag is ISystemTool tool)
                {
                    // The tool test comes first; nodes without a Tag, such as the search header or
                    // the no-results line, raise nothing.
                    OnToolSelected(new ToolSelectedEventArgs(tool));
                }
                // 检查是否为分类节点
                else if (e.Node.Tag is ICategory category)
                {
                    // Favorites root and collection nodes carry ICategory adapters, so clicking
                    // them also raises CategorySelected.
                    OnCategorySelected(new CategorySelectedEventArgs(category));
                }
            }
        }

        /// <summary>
        /// 节点展开事件
        /// </summary>
        private void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // 保存展开状态
            if (e.Node.Tag is ICategory category)
            {
                // The flag is written on the category object in Tag; the expansion itself is never
                // cancelled here.
                category.IsExpanded = true;
            }
            
            // This runs in BeforeExpand, so the save happens before the tree applies the change,
            // and it runs for every node type.
            UIStateManager.SaveExpandedState(this);
        }

        /// <summary>
        /// 节点折叠事件
        /// </summary>
        private void OnBeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            // 保存折叠状态
            if (e.Node.Tag is ICategory category)
            {
                // Mirrors the expand handler: the category flag is cleared and the tree state is
                // saved again.
                category.IsExpanded = false;
            }
            
            UIStateManager.SaveExpandedState(this);
        }

        /// <summary>
        /// 触发工具选择事件
        /// </summary>
        protected virtual void OnToolSelected(ToolSelectedEventArgs e)
        {
            // The null-conditional call does nothing when no handler is attached; subclasses can
            // override this to act before handlers run.
            ToolSelected?.Invoke(this, e);
        }

        /// <summary>
        /// 触发分类选择事件
        /// </summary>
        protected virtual void OnCategorySelected(CategorySelectedEventArgs e)
        {
            // Same pattern as OnToolSelected, used for category and favorites nodes.
            CategorySelected?.Invoke(this, e);
        }

        /// <summary>
        /// 搜索并高亮工具
        /// </summary>
        /// <param name="keyword">搜索关键词</param>
        public void SearchTools(string keyword)
        {
            this.BeginUpdate();
            try
            {
                // A whitespace-only keyword such as "   " counts as empty and brings the full tree
                // back.
                if (string.IsNullOrEmpty(keyword) || keyword.Trim().Length == 0)
                {
                    // 清空搜索，显示所有工具
                    LoadCategories();
                    // The finally block still calls EndUpdate, which pairs with this method's
                    // BeginUpdate; LoadCategories has its own pair nested inside it.
                    return;
                }

                this.Nodes.Clear();
                // 搜索工具
                var searchResults = _toolManager.SearchTools(keyword);

                // 创建搜索结果节点
                if (searchResults.Any())
                {
                    // The header has no Tag, so clicking it raises no event; three matches give
                    // the label "搜索结果 (3 个)".
                    var resultsNode = new TreeNode($"搜索结果 ({searchResults.Count()} 个)")
                    {
                        ForeColor = Color.Blue,
                        ImageIndex = 0,
                        SelectedImageIndex = 0
                    };

                    foreach (var tool in searchResults)
                    {
                        var toolNode = CreateToolNode(tool);
                        resultsNode.Nodes.Add(toolNode);
                    }

                    this.Nodes.Add(resultsNode);
                    // Expanded right away so that the matches are visible without a click.
                    resultsNode.Expand();
                }
                else
                {
                    // 显示无结果
                    var noResultsNode = new TreeNode("未找到匹配的工具")
                    {
                        ForeColor = Color.Gray
                    };
                    // Placeholder without a Tag; no expansion or selection state is restored in
                    // search mode.
                    this.Nodes.Add(noResultsNode);
                }
            }
            finally
            {
                this.EndUpdate();
            }
        }

        /// <summary>
        /// 加载收藏夹集合到树形控件根级别
        /// </summary>
        private void LoadFavoriteCollections()
        {
            // 创建收藏夹根分类
            var favoriteRootCategory = new FavoriteRootCategoryAdapter();
            
            // 在根级别添加收藏夹根节点
            var favoriteRootNode = new TreeNode("收藏夹")
            {
                ForeColor = Color.FromArgb(255, 140, 0), // 橙色，更突出
                ImageIndex = 0, // 文件夹图标
                SelectedImageIndex = 0,
                Tag = favoriteRootCategory // 设置为可选择的根节点
            };

            // 遍历所有收藏夹集合，添加到收藏夹节点下
            foreach (var collection in _favoriteManager.Collections)
            {
                // Collections appear in the manager's order, each followed at once by its tool
                // children.
                var collectionNode = CreateFavoriteCollectionNode(collection);
                favoriteRootNode.Nodes.Add(collectionNode);
                
                // 加载该收藏夹的工具
                LoadFavoriteCollectionTools(collectionNode, collection);
            }

            // UpdateFavoriteCollectionNode finds this node by its text "收藏夹", so that text must
            // stay in step with the lookup there.
            this.Nodes.Add(favoriteRootNode);
            
            // 默认展开收藏夹根节点
            favoriteRootNode.Expand();
        }

        /// <summary>
        /// 创建收藏夹集合节点
        /// </summary>
        private TreeNode CreateFavoriteCollectionNode(IFavoriteCollection collection)
        {
            // 构建节点文本
            string nodeText = collection.Name;
            // UpdateFavoriteCollectionNode builds the same label, so the two must change together.
            if (collection.IsDefault)
            {
                nodeText += " [默认]";
            }
            if (collection.Count > 0)
            {
                // The count is taken from collection.Count; a default collection with 3 entries
                // reads "Name [默认] (3)", and an empty non-default one shows just its name.
                nodeText += $" ({collection.Count})";
            }

            // 创建收藏夹集合适配器以支持选择
            var adapter = new FavoriteCollectionCategoryAdapter(collection);

            // The Tag is an adapter rather than the collection, so clicks raise CategorySelected;
            // the adapter resolves its Tools on each read and so reflects later changes to the
            // collection.
            var node = new TreeNode(nodeText)
            {
                Tag = adapter, // 使用适配器而不是原始集合
                ImageIndex = 0, // 文件夹图标
                SelectedImageIndex = 0,
                ForeColor = collection.IsDefault ? Color.Blue : Color.FromArgb(64, 64, 64)
            };

            return node;
        }

        /// <summary>
        /// 加载收藏夹集合中的工具
        /// </summary>
        private void LoadFavoriteCollectionTools(TreeNode collectionNode, IFavoriteCollection collection)
        {
            // Names that GetTool cannot resolve are skipped, so the number of child nodes can be
            // lower than the count shown in the label.
            foreach (string toolName in collection.ToolNames)
            {
                var tool = _toolManager.GetTool(toolName);
                if (tool != null)
                {
                    // Orange replaces the colour set by CreateToolNode, gray for unavailable tools
                    // included, but the " (不可用)" suffix remains.
                    var toolNode = CreateToolNode(tool);
                    // 为收藏工具设置特殊样式
                    toolNode.ForeColor = Color.FromArgb(255, 140, 0); // 橙色
                    collectionNode.Nodes.Add(toolNode);
                }
            }
        }

        /// <summary>
        /// 收藏夹集合变化事件处理
        /// </summary>
        private void OnFavoriteCollectionChanged(object sender, _ixlato.Core.Models.FavoriteCollectionChangedEventArgs e)
        {
            // 在UI线程中刷新树形控件
            if (this.InvokeRequired)
            {
                // Invoke runs this same handler again on the UI thread and blocks the raising
                // thread until the full reload finishes.
                this.Invoke(new Action(() => OnFavoriteCollectionChanged(sender, e)));
                return;
            }

            // 重新加载整个树形控件以确保一致性
            LoadCategories();
        }

        /// <summary>
        /// 收藏夹内容变化事件处理
        /// </summary>
        private void OnFavoriteContentChanged(object sender, _ixlato.Core.Models.FavoriteContentChangedEventArgs e)
        {
            // 在UI线程中刷新受影响的收藏夹节点
            if (this.InvokeRequired)
            {
                // Same marshalling as above; once on the UI thread, only the affected collection
                // node is refreshed.
                this.Invoke(new Action(() => OnFavoriteContentChanged(sender, e)));
                return;
            }

            // 只更新受影响的收藏夹节点
            UpdateFavoriteCollectionNode(e.Collection);
        }

        /// <summary>
        /// 更新单个收藏夹节点
        /// </summary>
        private void UpdateFavoriteCollectionNode(IFavoriteCollection collection)
        {
            // 查找收藏夹根节点
            TreeNode favoritesRootNode = null;
            // The favorites root is found by its display text, not by position or Tag.
            foreach (TreeNode node in this.Nodes)
            {
                if (node.Text == "收藏夹")
                {
                    favoritesRootNode = node;
                    break;
                }
            }
            
            // While search results are shown there is no favorites node, so content changes are
            // ignored until the tree is reloaded.
            if (favoritesRootNode == null) return;
            
            // 查找指定的收藏夹节点
            TreeNode collectionNode = null;
            foreach (TreeNode childNode in favoritesRootNode.Nodes)
            {
                // Matching uses the Id of the wrapped collection, so a changed collection object
                // with the same Id still finds its node.
                if (childNode.Tag is FavoriteCollectionCategoryAdapter adapter && adapter.OriginalCollection.Id == collection.Id)
                {
                    collectionNode = childNode;
                    break;
                }
            }

            // The node object is kept and only its text and children change, so its own expansion
            // and its Tag adapter stay as they were.
            if (collectionNode != null)
            {
                // 更新节点文本
                string nodeText = collection.Name;
                if (collection.IsDefault)
                {
                    nodeText += " [默认]";
                }
                if (collection.Count > 0)
                {
                    nodeText += $" ({collection.Count})";
                }
                collectionNode.Text = nodeText;

                // 清空并重新加载该集合中的工具
                collectionNode.Nodes.Clear();
                // Tool children are rebuilt in the collection's current order, with the same
                // skipping of unresolved names.
                LoadFavoriteCollectionTools(collectionNode, collection);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Subscriptions are removed only on explicit disposal, and not when called from a
            // finalizer.
            if (disposing)
            {
                // 取消事件订阅
                if (_favoriteManager != null)
                {
                    _favoriteManager.CollectionChanged -= OnFavoriteCollectionChanged;
                    _favoriteManager.ContentChanged -= OnFavoriteContentChanged;
                }
            }
            // The base TreeView always gets the call, whatever the value of disposing.
            base.Dispose(disposing);
        }

    }

    /// <summary>
    /// 收藏夹集合分类适配器
    /// 用于将IFavoriteCollection适配为ICategory接口以支持选择
    /// </summary>
    internal class FavoriteCollectionCategoryAdapter : ICategory
    {
        /// <summary>
        /// Wraps one collection and exposes it through ICategory; every member reads the live
        /// collection, and no member can change it.
        /// </summary>
        private readonly IFavoriteCollection _collection;

        public FavoriteCollectionCategoryAdapter(IFavoriteCollection collection)
        {
            // A null collection is rejected here, so the members below never need to check for it.
            _collection = collection ?? throw new ArgumentNullException(nameof(collection));
        }

        // ICategory接口实现
        public string Id => _collection.Id;
        public string Name => _collection.Name;
        public string Description => _collection.Description;
        public Image Icon => _collection.Icon;
        public ICategory Parent { get; set; }
        /// <summary>
        /// A new empty read-only list is returned on each read.
        /// </summary>
        public IList<ICategory> SubCategories => new List<ICategory>().AsReadOnly(); // 收藏夹不支持子分类
        
        public IList<ISystemTool> Tools
        {
            get
            {
                // Rebuilt on every read in ToolNames order, with one GetTool lookup per name and
                // unresolved names left out.
                var tools = new List<ISystemTool>();
                var toolManager = ToolManager.Instance;
                
                foreach (string toolName in _collection.ToolNames)
                {
                    var tool = toolManager.GetTool(toolName);
                    if (tool != null)
                    {
                        tools.Add(tool);
                    }
                }
                
                return tools.AsReadOnly();
            }
        }
        
        /// <summary>
        /// Stored only in this adapter; LoadCategories creates new adapters, so the flag starts out
        /// false after each reload.
        /// </summary>
        public bool IsExpanded { get; set; }

        // 用于访问原始收藏夹对象的扩展属性
        public IFavoriteCollection OriginalCollection => _collection;

        // ICategory接口方法实现
        public void AddSubCategory(ICategory category)
        {
            // Adding subcategories throws, while removing one only reports false.
            throw new NotSupportedException("收藏夹集合不支持子分类");
        }
        
        public bool RemoveSubCategory(string categoryId)
        {
            return false;
        }
        
        /// <summary>
        /// Adding and removing tools both throw, so callers must go through the favorites manager
        /// instead.
        /// </summary>
        public void AddTool(ISystemTool tool)
        {
            // 收藏夹集合的工具管理通过IFavoriteCollection接口进行
            throw new NotSupportedException("请使用FavoriteCollectionManager来管理收藏夹中的工具");
        }
        
        public bool RemoveTool(string toolName)
        {
            // 收藏夹集合的工具管理通过IFavoriteCollection接口进行
            throw new NotSupportedException("请使用FavoriteCollectionManager来管理收藏夹中的工具");
        }
    }

    /// <summary>
    /// 工具选择事件参数
    /// </summary>
    public class ToolSelectedEventArgs : EventArgs
    {
        public ISystemTool Tool { get; }

        /// <summary>
        /// This control only creates it from a pattern-matched Tag, so Tool is never null when it
        /// comes from here.
        /// </summary>
        public ToolSelectedEventArgs(ISystemTool tool)
        {
            Tool = tool;
        }
    }

    /// <summary>
    /// 分类选择事件参数
    /// </summary>
    public class CategorySelectedEventArgs : EventArgs
    {
        public ICategory Category { get; }

        /// <summary>
        /// Holds the category or adapter that was found in the clicked node's Tag.
        /// </summary>
        public CategorySelectedEventArgs(ICategory category)
        {
            Category = category;
        }
    }

    /// <summary>
    /// 收藏夹根分类适配器
    /// 用于将收藏夹根节点作为可选择的分类处理
    /// </summary>
    public class FavoriteRootCategoryAdapter : ICategory
    {
        /// <summary>
        /// Both lists start empty and this control adds nothing to them, so the favorites root
        /// reports no subcategories and no tools.
        /// </summary>
        private readonly List<ICategory> _subCategories;
        private readonly List<ISystemTool> _tools;

        public FavoriteRootCategoryAdapter()
        {
            _subCategories = new List<ICategory>();
            _tools = new List<ISystemTool>();
        }

        /// <summary>
        /// The Id and Name are fixed, so every instance looks the same to the handlers.
        /// </summary>
        public string Id => "favorites-root";
        public string Name => "收藏夹";
        public string Description => "管理您的收藏夹集合，可以创建、编辑和删除收藏夹，方便组织常用工具。";
        public Image Icon => null;
        public ICategory Parent { get; set; }
        public IList<ICategory> SubCategories => _subCategories.AsReadOnly();
        public IList<ISystemTool> Tools => _tools.AsReadOnly();
        public bool IsExpanded { get; set; }

        public void AddSubCategory(ICategory category)
        {
            // A null category or one whose Id is already present is ignored; an accepted one gets
            // this adapter as its Parent.
            if (category != null && !_subCategories.Any(c => c.Id == category.Id))
            {
                category.Parent = this;
                _subCategories.Add(category);
            }
        }

        public bool RemoveSubCategory(string categoryId)
        {
            // Removes the first entry with a matching Id and clears its Parent; an unknown Id
            // returns false.
            var category = _subCategories.FirstOrDefault(c => c.Id == categoryId);
            if (category != null)
            {
                category.Parent = null;
                return _subCategories.Remove(category);
            }
            return false;
        }

        public void AddTool(ISystemTool tool)
        {
            // Tools are de-duplicated by Name, and null is ignored.
            if (tool != null && !_tools.Any(t => t.Name == tool.Name))
            {
                _tools.Add(tool);
            }
        }

        public bool RemoveTool(string toolName)
        {
            var tool = _tools.FirstOrDefault(t => t.Name == toolName);
            // Returns false when no tool has that name.
            return tool != null && _tools.Remove(tool);
        }
    }
}
