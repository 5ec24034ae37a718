/*
 * Keeps a named, colored collection of tool names with creation and modification times. The public
 * constructor stamps the current time and forwards to the internal one, which validates id and
 * name; the internal one is also used to restore saved collections with their original creation
 * time. Adding, removing and clearing update LastModifiedTime only when the name list really
 * changes. The two event-argument classes carry the affected collection, the action and a
 * construction timestamp for change notifications.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using _ixlato.Core.Interfaces;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// 收藏夹类 - 管理用户收藏的工具集合
    /// </summary>
    public class FavoriteCollection : IFavoriteCollection
    {
        /// <summary>
        /// Holds tool names, not tool objects, in insertion order and without duplicates; callers
        /// see it only through the read-only ToolNames view.
        /// </summary>
        private readonly List<string> _toolNames;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">收藏夹ID</param>
        /// <param name="name">收藏夹名称</param>
        /// <param name="description">描述</param>
        public FavoriteCollection(string id, string name, string description = "")
            : this(id, name, description, DateTime.Now)
        {
        }

        /// <summary>
        /// 构造函数（从存储恢复时使用）
        /// </summary>
        /// <param name="id">收藏夹ID</param>
        /// <param name="name">收藏夹名称</param>
        /// <param name="description">描述</param>
        /// <param name="createdTime">创建时间</param>
        internal FavoriteCollection(string id, string name, string description, DateTime createdTime)
        {
            // Null, empty and whitespace-only values are rejected with ArgumentException, so "  "
            // fails just like "". A null description is accepted and becomes empty.
            if (string.IsNullOrEmpty(id) || id.Trim().Length == 0)
                throw new ArgumentException("收藏夹ID不能为空", nameof(id));
                
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
                throw new ArgumentException("收藏夹名称不能为空", nameof(name));
            Id = id;
            Name = name;
            Description = description ?? "";
            CreatedTime = createdTime;
            // A new or restored collection starts with LastModifiedTime equal to CreatedTime until
            // its contents change.
            LastModifiedTime = createdTime;
            IsDefault = false;
            Color = Color.FromArgb(0, 120, 215); // 默认蓝色
            _toolNames = new List<string>();
        }

        #region IFavoriteCollection implementation

        /// <summary>
        /// 收藏夹唯一标识符
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// 收藏夹名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 收藏夹描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 收藏夹图标
        /// </summary>
        public Image Icon { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatedTime { get; private set; }

        /// <summary>
        /// 最后修改时间
        /// </summary>
        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// 是否为默认收藏夹
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// 收藏夹颜色
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// 收藏夹中的工具名称列表
        /// </summary>
        public IList<string> ToolNames => _toolNames.AsReadOnly();

        /// <summary>
        /// 收藏夹中工具的数量
        /// </summary>
        public int Count => _toolNames.Count;

        #endregion

        #region 收藏管理方法

        /// <summary>
        /// 添加工具到收藏夹
        /// </summary>
        /// <param name="toolName">工具名称</param>
        /// <returns>是否成功添加（如果已存在则返回false）</returns>
        public bool AddTool(string toolName)
        {
            if (string.IsNullOrEmpty(toolName) || toolName.Trim().Length == 0)
                return false;

            // The comparison is exact and case-sensitive, so "Notepad" and "notepad" are stored as
            // two entries. A repeat returns false and leaves the timestamp alone.
            if (!_toolNames.Contains(toolName))
            {
                _toolNames.Add(toolName);
                UpdateLastModifiedTime();
                return true;
            }
            return false;
        }

        /// <summary>
        /// 从收藏夹移除工具
        /// </summary>
        /// <param name="toolName">工具名称</param>
        /// <returns>是否成功移除</returns>
        public bool RemoveTool(string toolName)
        {
            if (string.IsNullOrEmpty(toolName) || toolName.Trim().Length == 0)
                return false;

            // Only a name that is actually present is removed and stamped; an unknown name returns
            // false with no change.
            if (_toolNames.Remove(toolName))
            {
                UpdateLastModifiedTime();
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查工具是否在收藏夹中
        /// </summary>
        /// <param name="toolName">工具名称</param>
        /// <returns>是否包含该工具</returns>
        public bool ContainsTool(string toolName)
        {
            // Blank names are reported as absent without searching the list.
            return !string.IsNullOrEmpty(toolName) && toolName.Trim().Length > 0 && _toolNames.Contains(toolName);
        }

        /// <summary>
        /// 清空收藏夹
        /// </summary>
        public void Clear()
        {
            // Clearing an already empty collection does not touch LastModifiedTime.
            if (_toolNames.Count > 0)
            {
                _toolNames.Clear();
                UpdateLastModifiedTime();
            }
        }

        /// <summary>
        /// 更新最后修改时间
        /// </summary>
        private void UpdateLastModifiedTime()
        {
            LastModifiedTime = DateTime.Now;
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// 克隆当前收藏夹（创建副本）
        /// </summary>
        /// <param name="newId">新收藏夹ID</param>
        /// <param name="newName">新收藏夹名称</param>
        /// <returns>克隆的收藏夹</returns>
        public FavoriteCollection Clone(string newId, string newName)
        {
            // Goes through the public constructor, so a blank newId or newName throws and
            // CreatedTime is the current time. IsDefault stays false rather than being copied, and
            // the Icon reference is shared with the original.
            var clone = new FavoriteCollection(newId, newName, Description)
            {
                Color = Color,
                Icon = Icon
            };

            foreach (var toolName in _toolNames)
            {
                // Re-adding through AddTool keeps the order and moves the clone's LastModifiedTime
                // to the time of its last added name.
                clone.AddTool(toolName);
            }

            return clone;
        }

        /// <summary>
        /// 获取收藏夹统计信息
        /// </summary>
        /// <returns>统计信息字符串</returns>
        public string GetSummary()
        {
            // For a default collection named Work holding 3 names, this gives Work (3 个工具) [默认].
            var summary = $"{Name} ({Count} 个工具)";
            if (IsDefault)
                summary += " [默认]";
            return summary;
        }

        /// <summary>
        /// 重写ToString方法
        /// </summary>
        public override string ToString()
        {
            return GetSummary();
        }

        #endregion
    }

    /// <summary>
    /// 收藏夹变更事件参数
    /// </summary>
    public class FavoriteCollectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public FavoriteCollectionChangedEventArgs(IFavoriteCollection collection, FavoriteCollectionAction action, string oldValue = null)
        {
            Collection = collection;
            Action = action;
            OldValue = oldValue;
            // Timestamp records when the argument object was built, not when the change itself
            // happened.
            Timestamp = DateTime.Now;
        }

        /// <summary>
        /// 相关的收藏夹
        /// </summary>
        public IFavoriteCollection Collection { get; }

        /// <summary>
        /// 执行的操作
        /// </summary>
        public FavoriteCollectionAction Action { get; }

        /// <summary>
        /// 原始值（用于重命名等操作）
        /// </summary>
        public string OldValue { get; }

        /// <summary>
        /// 事件发生时间
        /// </summary>
        public DateTime Timestamp { get; }
    }

    /// <summary>
    /// 收藏夹内容变更事件参数
    /// </summary>
    public class FavoriteContentChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public FavoriteContentChangedEventArgs(IFavoriteCollection collection, FavoriteContentAction action, ISystemTool tool = null, string toolName = null)
        {
            Collection = collection;
            Action = action;
            Tool = tool;
            // An explicit toolName wins; otherwise the name comes from tool, and it stays null
            // when both are null.
            ToolName = toolName ?? tool?.Name;
            Timestamp = DateTime.Now;
        }

        /// <summary>
        /// 相关的收藏夹
        /// </summary>
        public IFavoriteCollection Collection { get; }

        /// <summary>
        /// 执行的操作
        /// </summary>
        public FavoriteContentAction Action { get; }

        /// <summary>
        /// 相关的工具（仅在添加工具时有值）
        /// </summary>
        public ISystemTool Tool { get; }

        /// <summary>
        /// 相关的工具名称（在移除工具时使用）
        /// </summary>
        public string ToolName { get; }

        /// <summary>
        /// 事件发生时间
        /// </summary>
        public DateTime Timestamp { get; }
    }
}
