/*
 * Builds a tree of tool categories. Each Category owns private lists of child categories and
 * tools, exposes them only as read-only views, and links each child back through Parent when it is
 * added. Lookups and tool collection walk the tree recursively through Category children, but take
 * only the direct tools of any other ICategory implementation.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using _ixlato.Core.Interfaces;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// 工具分类类 - 实现树形结构支持的分类模型
    /// </summary>
    public class Category : ICategory
    {
        /// <summary>
        /// Both lists change only through the Add and Remove methods; the SubCategories and Tools
        /// properties wrap them read-only, so writes through those views throw
        /// NotSupportedException.
        /// </summary>
        private readonly List<ICategory> _subCategories;
        private readonly List<ISystemTool> _tools;

        /// <summary>
        /// 构造函数
        /// </summary>
        public Category(string id, string name, string description = "")
        {
            Id = id;
            Name = name;
            Description = description;
            _subCategories = new List<ICategory>();
            _tools = new List<ISystemTool>();
            IsExpanded = false;
        }

        #region ICategory implementation

        /// <summary>
        /// 分类唯一标识符
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 分类描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 分类图标
        /// </summary>
        public Image Icon { get; set; }

        /// <summary>
        /// 父级分类（如果为顶级分类则为null）
        /// </summary>
        public ICategory Parent { get; set; }

        /// <summary>
        /// 子分类列表
        /// </summary>
        public IList<ICategory> SubCategories => _subCategories.AsReadOnly();

        /// <summary>
        /// 该分类下的工具列表
        /// </summary>
        public IList<ISystemTool> Tools => _tools.AsReadOnly();

        /// <summary>
        /// 分类是否展开显示
        /// </summary>
        public bool IsExpanded { get; set; }

        #endregion

        #region 树形结构管理方法

        /// <summary>
        /// 添加子分类
        /// </summary>
        public void AddSubCategory(ICategory category)
        {
            // A null child, or one whose Id already exists among the direct children, is ignored
            // without any signal; deeper descendants are not checked.
            if (category != null && !_subCategories.Any(c => c.Id == category.Id))
            {
                category.Parent = this;
                _subCategories.Add(category);
            }
        }

        /// <summary>
        /// 移除子分类
        /// </summary>
        public bool RemoveSubCategory(string categoryId)
        {
            var category = _subCategories.FirstOrDefault(c => c.Id == categoryId);
            if (category != null)
            {
                // Parent is cleared before removal so the detached category no longer points back
                // into this tree.
                category.Parent = null;
                return _subCategories.Remove(category);
            }
            return false;
        }

        /// <summary>
        /// 添加工具到当前分类
        /// </summary>
        public void AddTool(ISystemTool tool)
        {
            // Tools are keyed by Name within this category only; a second tool with the same name
            // is silently dropped.
            if (tool != null && !_tools.Any(t => t.Name == tool.Name))
            {
                _tools.Add(tool);
            }
        }

        /// <summary>
        /// 从当前分类移除工具
        /// </summary>
        public bool RemoveTool(string toolName)
        {
            var tool = _tools.FirstOrDefault(t => t.Name == toolName);
            return tool != null && _tools.Remove(tool);
        }

        /// <summary>
        /// 获取当前分类及其所有子分类下的全部工具
        /// </summary>
        public IEnumerable<ISystemTool> GetAllTools()
        {
            // Starts from a copy of this category's own tools. A tool placed in several branches
            // appears once per branch, because nothing removes duplicates.
            var allTools = new List<ISystemTool>(_tools);
            
            foreach (var subCategory in _subCategories)
            {
                if (subCategory is Category subCat)
                {
                    allTools.AddRange(subCat.GetAllTools());
                }
                else
                {
                    // For a child that is not a Category, only its direct Tools are taken, without
                    // descending further.
                    allTools.AddRange(subCategory.Tools);
                }
            }
            
            return allTools;
        }

        /// <summary>
        /// 查找子分类
        /// </summary>
        public ICategory FindSubCategory(string categoryId)
        {
            // Direct children are checked before recursing, so a match one level down wins over a
            // deeper one. This category itself is never matched, and null means not found.
            var direct = _subCategories.FirstOrDefault(c => c.Id == categoryId);
            if (direct != null) return direct;

            foreach (var subCategory in _subCategories)
            {
                if (subCategory is Category cat)
                {
                    var found = cat.FindSubCategory(categoryId);
                    if (found != null) return found;
                }
            }

            return null;
        }

        #endregion
    }
}
