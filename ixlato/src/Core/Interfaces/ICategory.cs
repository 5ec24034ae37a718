using System.Collections.Generic;
using System.Drawing;

namespace _ixlato.Core.Interfaces
{
    /// <summary>
    /// 分类接口
    /// 定义分类的统一接口，支持层级分类结构
    /// </summary>
    public interface ICategory
    {
        /// <summary>
        /// 分类唯一标识
        /// </summary>
        string Id { get; }
        
        /// <summary>
        /// 分类名称
        /// </summary>
        string Name { get; }
        
        /// <summary>
        /// 分类描述
        /// </summary>
        string Description { get; }
        
        /// <summary>
        /// 分类图标
        /// </summary>
        Image Icon { get; }
        
        /// <summary>
        /// 父分类
        /// </summary>
        ICategory Parent { get; set; }
        
        /// <summary>
        /// 子分类列表
        /// </summary>
        IList<ICategory> SubCategories { get; }
        
        /// <summary>
        /// 工具列表
        /// </summary>
        IList<ISystemTool> Tools { get; }
        
        /// <summary>
        /// 是否展开
        /// </summary>
        bool IsExpanded { get; set; }
        
        /// <summary>
        /// 添加子分类
        /// </summary>
        /// <param name="category">子分类</param>
        void AddSubCategory(ICategory category);
        
        /// <summary>
        /// 移除子分类
        /// </summary>
        /// <param name="categoryId">子分类ID</param>
        /// <returns>是否移除成功</returns>
        bool RemoveSubCategory(string categoryId);
        
        /// <summary>
        /// 添加工具
        /// </summary>
        /// <param name="tool">工具</param>
        void AddTool(ISystemTool tool);
        
        /// <summary>
        /// 移除工具
        /// </summary>
        /// <param name="toolName">工具名称</param>
        /// <returns>是否移除成功</returns>
        bool RemoveTool(string toolName);
    }
}
