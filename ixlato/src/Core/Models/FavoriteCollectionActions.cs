using _ixlato.Core.Interfaces;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// 收藏夹操作类型
    /// </summary>
    public enum FavoriteCollectionAction
    {
        /// <summary>
        /// 创建收藏夹
        /// </summary>
        Created,
        
        /// <summary>
        /// 删除收藏夹
        /// </summary>
        Deleted,
        
        /// <summary>
        /// 重命名收藏夹
        /// </summary>
        Renamed,
        
        /// <summary>
        /// 更新收藏夹
        /// </summary>
        Updated,
        
        /// <summary>
        /// 设置默认收藏夹
        /// </summary>
        SetAsDefault
    }
    
    /// <summary>
    /// 收藏夹内容操作类型
    /// </summary>
    public enum FavoriteContentAction
    {
        /// <summary>
        /// 添加工具到收藏夹
        /// </summary>
        ToolAdded,
        
        /// <summary>
        /// 从收藏夹移除工具
        /// </summary>
        ToolRemoved,
        
        /// <summary>
        /// 清空收藏夹
        /// </summary>
        CollectionCleared
    }
    
}
