using System;
using System.Collections.Generic;
using System.Drawing;

namespace _ixlato.Core.Interfaces
{
    /// <summary>
    /// 收藏夹接口
    /// 定义收藏夹的统一接口，支持多个收藏夹管理
    /// </summary>
    public interface IFavoriteCollection
    {
        /// <summary>
        /// 收藏夹唯一标识
        /// </summary>
        string Id { get; }
        
        /// <summary>
        /// 收藏夹名称
        /// </summary>
        string Name { get; set; }
        
        /// <summary>
        /// 收藏夹描述
        /// </summary>
        string Description { get; set; }
        
        /// <summary>
        /// 收藏夹图标
        /// </summary>
        Image Icon { get; set; }
        
        /// <summary>
        /// 创建时间
        /// </summary>
        DateTime CreatedTime { get; }
        
        /// <summary>
        /// 最后修改时间
        /// </summary>
        DateTime LastModifiedTime { get; set; }
        
        /// <summary>
        /// 是否为默认收藏夹
        /// </summary>
        bool IsDefault { get; set; }
        
        /// <summary>
        /// 收藏夹颜色
        /// </summary>
        Color Color { get; set; }
        
        /// <summary>
        /// 工具列表
        /// </summary>
        IList<string> ToolNames { get; }
        
        /// <summary>
        /// 添加工具到收藏夹
        /// </summary>
        /// <param name="toolName">工具名称</param>
        /// <returns>是否添加成功</returns>
        bool AddTool(string toolName);
        
        /// <summary>
        /// 从收藏夹移除工具
        /// </summary>
        /// <param name="toolName">工具名称</param>
        /// <returns>是否移除成功</returns>
        bool RemoveTool(string toolName);
        
        /// <summary>
        /// 检查收藏夹是否包含工具
        /// </summary>
        /// <param name="toolName">工具名称</param>
        /// <returns>是否包含工具</returns>
        bool ContainsTool(string toolName);
        
        /// <summary>
        /// 清空收藏夹
        /// </summary>
        void Clear();
        
        /// <summary>
        /// 收藏夹中工具数量
        /// </summary>
        int Count { get; }
        
        /// <summary>
        /// 获取收藏夹统计信息
        /// </summary>
        /// <returns>统计信息</returns>
        string GetSummary();
    }
}
