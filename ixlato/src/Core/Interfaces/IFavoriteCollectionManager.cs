using System;
using System.Collections.Generic;
using _ixlato.Core.Models;

namespace _ixlato.Core.Interfaces
{
    /// <summary>
    /// 收藏夹管理器接口
    /// 定义多个收藏夹的统一管理接口
    /// </summary>
    public interface IFavoriteCollectionManager
    {
        /// <summary>
        /// 所有收藏夹
        /// </summary>
        IEnumerable<IFavoriteCollection> Collections { get; }
        
        /// <summary>
        /// 默认收藏夹
        /// </summary>
        IFavoriteCollection DefaultCollection { get; }
        
        /// <summary>
        /// 创建新收藏夹
        /// </summary>
        /// <param name="name">收藏夹名称</param>
        /// <param name="description">收藏夹描述</param>
        /// <returns>创建的收藏夹</returns>
        IFavoriteCollection CreateCollection(string name, string description = "");
        
        /// <summary>
        /// 删除收藏夹
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <returns>是否删除成功</returns>
        bool DeleteCollection(string collectionId);
        
        /// <summary>
        /// 获取收藏夹
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <returns>收藏夹</returns>
        IFavoriteCollection GetCollection(string collectionId);
        
        /// <summary>
        /// 重命名收藏夹
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <param name="newName">新名称</param>
        /// <returns>是否重命名成功</returns>
        bool RenameCollection(string collectionId, string newName);
        
        /// <summary>
        /// 更新收藏夹描述
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <param name="newDescription">新描述</param>
        /// <returns>是否更新成功</returns>
        bool UpdateCollectionDescription(string collectionId, string newDescription);
        
        /// <summary>
        /// 设置默认收藏夹
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <returns>是否设置成功</returns>
        bool SetDefaultCollection(string collectionId);
        
        /// <summary>
        /// 添加工具到收藏夹
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <param name="tool">工具</param>
        /// <returns>是否添加成功</returns>
        bool AddToolToCollection(string collectionId, ISystemTool tool);
        
        /// <summary>
        /// 从收藏夹移除工具
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <param name="toolName">工具名称</param>
        /// <returns>是否移除成功</returns>
        bool RemoveToolFromCollection(string collectionId, string toolName);
        
        /// <summary>
        /// 获取包含指定工具的收藏夹
        /// </summary>
        /// <param name="toolName">工具名称</param>
        /// <returns>包含该工具的收藏夹列表</returns>
        IEnumerable<IFavoriteCollection> GetCollectionsContainingTool(string toolName);
        
        /// <summary>
        /// 保存所有收藏夹
        /// </summary>
        void SaveCollections();
        
        /// <summary>
        /// 加载所有收藏夹
        /// </summary>
        void LoadCollections();
        
        /// <summary>
        /// 刷新收藏夹
        /// </summary>
        void RefreshCollections();
        
        /// <summary>
        /// 收藏夹变化事件
        /// </summary>
        event EventHandler<FavoriteCollectionChangedEventArgs> CollectionChanged;
        
        /// <summary>
        /// 收藏夹中工具变化事件
        /// </summary>
        event EventHandler<FavoriteContentChangedEventArgs> ContentChanged;
    }
}
