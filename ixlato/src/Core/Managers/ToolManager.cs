/*
 * Holds the program's tool categories and an index of their tools by name, shared through one
 * lazily created instance. Adding a root category walks it and every subcategory to fill the name
 * index, and removing one walks it again to take those names out. FindCategory searches the
 * category tree, while GetTool, SearchTools and GetAvailableTools read the index.
 * InitializeDefault seeds the single built-in Windows category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 工具管理器 - 负责管理工具分类和工具的核心组件
    /// </summary>
    public class ToolManager
    {
        private readonly List<ICategory> _rootCategories;
        /// <summary>
        /// Keyed by tool name with the default, case-sensitive comparer. The first tool registered
        /// under a name keeps that name, and later tools with the same name are skipped.
        /// </summary>
        private readonly Dictionary<string, ISystemTool> _allTools;
        private static readonly Lazy<ToolManager> _instance = new Lazy<ToolManager>(() => new ToolManager(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        private ToolManager()
        {
            _rootCategories = new List<ICategory>();
            _allTools = new Dictionary<string, ISystemTool>();
        }

        /// <summary>
        /// 获取管理器单例实例
        /// </summary>
        public static ToolManager Instance => _instance.Value;

        /// <summary>
        /// 根分类列表
        /// </summary>
        public IList<ICategory> RootCategories => _rootCategories.AsReadOnly();

        /// <summary>
        /// 所有工具的字典，以工具名称为键
        /// </summary>
        public IDictionary<string, ISystemTool> AllTools => new Dictionary<string, ISystemTool>(_allTools);

        /// <summary>
        /// 将根分类添加到工具管理器
        /// </summary>
        /// <param name="category">要添加的分类</param>
        public void AddRootCategory(ICategory category)
        {
            // Null and any category whose Id is already present are ignored silently, so calling
            // InitializeDefault twice adds the Windows category only once.
            if (category != null && !_rootCategories.Any(c => c.Id == category.Id))
            {
                _rootCategories.Add(category);
                RegisterToolsFromCategory(category);
            }
        }

        /// <summary>
        /// 从工具管理器中移除指定分类
        /// </summary>
        /// <param name="categoryId">要移除的分类ID</param>
        /// <returns>如果成功移除则返回true，否则返回false</returns>
        public bool RemoveRootCategory(string categoryId)
        {
            var category = _rootCategories.FirstOrDefault(c => c.Id == categoryId);
            if (category != null)
            {
                // The names are removed from the index before the category is dropped. Each name
                // is removed outright, whichever tool object is stored under it.
                UnregisterToolsFromCategory(category);
                return _rootCategories.Remove(category);
            }
            return false;
        }

        /// <summary>
        /// 根据ID查找分类
        /// </summary>
        /// <param name="categoryId">分类ID</param>
        /// <returns>找到的分类，如果未找到则返回null</returns>
        public ICategory FindCategory(string categoryId)
        {
            // Each root is checked itself and then, if it is a concrete Category, searched with
            // FindSubCategory before the next root. Roots of other ICategory types are matched
            // only at the top level.
            foreach (var category in _rootCategories)
            {
                if (category.Id == categoryId)
                    return category;

                // 在子分类中查找
                if (category is Category cat)
                {
                    var found = cat.FindSubCategory(categoryId);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// 根据名称获取工具
        /// </summary>
        /// <param name="toolName">工具名称</param>
        /// <returns>找到的工具，如果未找到则返回null</returns>
        public ISystemTool GetTool(string toolName)
        {
            // TryGetValue throws ArgumentNullException on a null name, and an unknown name yields
            // null.
            _allTools.TryGetValue(toolName, out var tool);
            return tool;
        }

        /// <summary>
        /// 获取所有可用的工具
        /// </summary>
        /// <returns>可用工具列表</returns>
        public IEnumerable<ISystemTool> GetAvailableTools()
        {
            // Deferred query over the live index; IsAvailable is read when the caller enumerates
            // it.
            return _allTools.Values.Where(tool => tool.IsAvailable);
        }

        /// <summary>
        /// 根据关键词搜索工具
        /// </summary>
        /// <param name="keyword">搜索关键词</param>
        /// <returns>匹配的工具列表</returns>
        public IEnumerable<ISystemTool> SearchTools(string keyword)
        {
            if (string.IsNullOrEmpty(keyword))
                return Enumerable.Empty<ISystemTool>();

            // ToLower uses the current culture. A tool matches when the keyword occurs anywhere in
            // its name or description, so "net" matches "Network".
            var lowerKeyword = keyword.ToLower();
            return _allTools.Values.Where(tool =>
                tool.Name.ToLower().IndexOf(lowerKeyword) >= 0 ||
                tool.Description.ToLower().IndexOf(lowerKeyword) >= 0);
        }

        /// <summary>
        /// 注册某个分类下的所有工具到工具管理器（用于动态添加工具后）
        /// </summary>
        /// <param name="category">分类</param>
        public void RegisterCategoryTools(ICategory category)
        {
            // Indexes tools added to a category after AddRootCategory; tools already indexed under
            // the same name are left as they are.
            if (category != null)
            {
                RegisterToolsFromCategory(category);
            }
        }

        /// <summary>
        /// 注册分类中的所有工具
        /// </summary>
        /// <param name="category">要处理的分类</param>
        private void RegisterToolsFromCategory(ICategory category)
        {
            // 注册当前分类中的工具
            foreach (var tool in category.Tools)
            {
                if (!_allTools.ContainsKey(tool.Name))
                {
                    _allTools[tool.Name] = tool;
                }
            }

            // 递归处理子分类
            foreach (var subCategory in category.SubCategories)
            {
                RegisterToolsFromCategory(subCategory);
            }
        }

        /// <summary>
        /// 从工具管理器中注销分类中的所有工具
        /// </summary>
        /// <param name="category">要处理的分类</param>
        private void UnregisterToolsFromCategory(ICategory category)
        {
            // 注销当前分类中的工具
            foreach (var tool in category.Tools)
            {
                _allTools.Remove(tool.Name);
            }

            // 递归处理子分类
            foreach (var subCategory in category.SubCategories)
            {
                UnregisterToolsFromCategory(subCategory);
            }
        }

        /// <summary>
        /// 初始化默认分类结构（仅创建Windows系统工具分类）
        /// </summary>
        public void InitializeDefault()
        {
            CreateWindowsSystemCategory();
        }

        /// <summary>
        /// 创建 Windows 系统工具分类
        /// </summary>
        private void CreateWindowsSystemCategory()
        {
            // Only the category is created here, and its tools are indexed when AddRootCategory
            // registers it. Tools added later must be indexed with RegisterCategoryTools.
            var systemCategory = new Category("windows-system", "Windows 系统工具", "Windows 系统相关的工具和快捷方式");
            AddRootCategory(systemCategory);
        }
    }
}
