/*
 * Keeps the program's named tool collections in one shared instance, saves them as XML and reports
 * changes through two events. The constructor first puts a built-in default collection into the
 * id-keyed dictionary and then loads the file over it, so the file can replace or keep that
 * default. Each mutating method follows the same order: validate, change the in-memory collection,
 * rewrite the whole file with SaveCollections, then raise CollectionChanged or ContentChanged.
 * RefreshCollections asks ToolManager which stored tool names still resolve and drops the others,
 * but keeps names still listed under the third-party category.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Diagnostics;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Core.Configuration;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 收藏夹集合管理器
    /// 负责管理所有收藏夹的创建、删除、重命名等操作
    /// </summary>
    public class FavoriteCollectionManager : IFavoriteCollectionManager
    {
        /// <summary>
        /// 单例实例
        /// </summary>
        private static readonly Lazy<FavoriteCollectionManager> _instance = new Lazy<FavoriteCollectionManager>(() => new FavoriteCollectionManager(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// 所有收藏夹的字典
        /// </summary>
        private readonly Dictionary<string, IFavoriteCollection> _collections;

        /// <summary>
        /// 配置文件路径
        /// </summary>
        private readonly string _configFilePath;

        /// <summary>
        /// 默认收藏夹
        /// </summary>
        private IFavoriteCollection _defaultCollection;

        /// <summary>
        /// 收藏夹集合发生变化时触发的事件
        /// </summary>
        public event EventHandler<FavoriteCollectionChangedEventArgs> CollectionChanged;

        /// <summary>
        /// 收藏夹内容发生变化时触发的事件
        /// </summary>
        public event EventHandler<FavoriteContentChangedEventArgs> ContentChanged;

        /// <summary>
        /// 私有构造函数，初始化收藏夹集合管理器
        /// </summary>
        private FavoriteCollectionManager()
        {
            // Keyed by collection id with the default, case-sensitive comparer, so ids must match
            // exactly; names are checked for uniqueness separately and ignore case.
            _collections = new Dictionary<string, IFavoriteCollection>();
            // The path is fixed at construction, and both saving and loading use it. The default
            // collection is created before loading so that LoadCollections has a previous default
            // to compare against, and keeps it when the file names none.
            _configFilePath = AppPaths.FavoriteCollectionsFile;
            
            // 确保数据目录存在
            AppPaths.EnsureDataDirectoryExists();
            
            // 创建默认收藏夹
            CreateDefaultCollection();
            
            // 加载收藏夹集合
            LoadCollections();
        }

        /// <summary>
        /// 获取单例实例
        /// </summary>
        public static FavoriteCollectionManager Instance => _instance.Value;

        /// <summary>
        /// 获取所有收藏夹
        /// </summary>
        public IEnumerable<IFavoriteCollection> Collections => 
            _collections.Values.OrderBy(c => c.IsDefault ? 0 : 1).ThenBy(c => c.Name);

        /// <summary>
        /// 获取默认收藏夹
        /// </summary>
        public IFavoriteCollection DefaultCollection => _defaultCollection;

        /// <summary>
        /// 创建新的收藏夹
        /// </summary>
        /// <param name="name">收藏夹名称</param>
        /// <param name="description">收藏夹描述</param>
        /// <returns>创建的收藏夹实例</returns>
        public IFavoriteCollection CreateCollection(string name, string description = "")
        {
            // Whitespace-only names are rejected the same as null or empty ones, but the name is
            // stored untrimmed, so " A" and "A" count as different names in the duplicate check
            // below.
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
                throw new ArgumentException("收藏夹名称不能为空", nameof(name));

            // 检查名称是否重复
            if (_collections.Values.Any(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException($"名称为 '{name}' 的收藏夹已存在");

            // Format "N" gives 32 hex digits with no hyphens; the same string becomes both the
            // dictionary key and the id attribute written to the file.
            string collectionId = Guid.NewGuid().ToString("N");
            var collection = new FavoriteCollection(collectionId, name, description);
            
            // The file is saved before the event fires, so handlers that read the file or the
            // manager already see the new collection.
            _collections[collectionId] = collection;
            SaveCollections();
            
            OnCollectionChanged(new FavoriteCollectionChangedEventArgs(
                collection, FavoriteCollectionAction.Created, null));
            
            return collection;
        }

        /// <summary>
        /// 删除收藏夹
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <returns>删除是否成功</returns>
        public bool DeleteCollection(string collectionId)
        {
            // Blank or unknown ids return false instead of throwing; the only exception here is
            // for an attempt to delete the default collection.
            if (string.IsNullOrEmpty(collectionId) || collectionId.Trim().Length == 0)
                return false;

            if (!_collections.TryGetValue(collectionId, out var collection))
                return false;

            // IsDefault is read from the collection itself, so the default has to be moved with
            // SetDefaultCollection before the old one can be deleted.
            if (collection.IsDefault)
                throw new InvalidOperationException("不能删除默认收藏夹");

            _collections.Remove(collectionId);
            SaveCollections();
            
            // The event carries the removed instance, which GetCollection no longer returns by the
            // time handlers run.
            OnCollectionChanged(new FavoriteCollectionChangedEventArgs(
                collection, FavoriteCollectionAction.Deleted, null));
            
            return true;
        }

        /// <summary>
        /// 根据ID获取收藏夹
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <returns>收藏夹实例，如果不存在则返回null</returns>
        public IFavoriteCollection GetCollection(string collectionId)
        {
            // Null, empty and whitespace ids return null before the lookup, since TryGetValue
            // throws on a null key. UpdateCollectionDescription, SetDefaultCollection, the tool
            // methods and ClearCollection get their id checks only from here.
            if (string.IsNullOrEmpty(collectionId) || collectionId.Trim().Length == 0)
                return null;

            _collections.TryGetValue(collectionId, out var collection);
            return collection;
        }

        /// <summary>
        /// 重命名收藏夹
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <param name="newName">新名称</param>
        /// <returns>重命名是否成功</returns>
        public bool RenameCollection(string collectionId, string newName)
        {
            // Here invalid input yields false instead of an exception; only a name clash throws.
            if (string.IsNullOrEmpty(collectionId) || collectionId.Trim().Length == 0 || 
                string.IsNullOrEmpty(newName) || newName.Trim().Length == 0)
                return false;

            var collection = GetCollection(collectionId);
            if (collection == null)
                return false;

            // 检查新名称是否重复
            if (_collections.Values.Any(c => c.Id != collectionId && 
                c.Name.Equals(newName, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException($"名称为 '{newName}' 的收藏夹已存在");

            // The old name goes into the event's third argument so listeners can tell what the
            // collection was called before. Renaming to the same name in different case passes,
            // because the check skips this collection's own id.
            string oldName = collection.Name;
            collection.Name = newName;
            // Local time, the same clock SaveCollections uses for the strings it writes.
            collection.LastModifiedTime = DateTime.Now;
            
            SaveCollections();
            
            OnCollectionChanged(new FavoriteCollectionChangedEventArgs(
                collection, FavoriteCollectionAction.Renamed, oldName));
            
            return true;
        }

        /// <summary>
        /// 更新收藏夹描述
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <param name="newDescription">新描述</param>
        /// <returns>更新是否成功</returns>
        public bool UpdateCollectionDescription(string collectionId, string newDescription)
        {
            // A null description is stored as an empty string. The previous description goes into
            // the event slot that RenameCollection uses for the old name, with the action set to
            // Updated.
            var collection = GetCollection(collectionId);
            if (collection == null)
                return false;

            string oldDescription = collection.Description;
            collection.Description = newDescription ?? "";
            collection.LastModifiedTime = DateTime.Now;
            
            SaveCollections();
            
            OnCollectionChanged(new FavoriteCollectionChangedEventArgs(
                collection, FavoriteCollectionAction.Updated, oldDescription));
            
            return true;
        }

        /// <summary>
        /// 设置默认收藏夹
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <returns>设置是否成功</returns>
        public bool SetDefaultCollection(string collectionId)
        {
            var collection = GetCollection(collectionId);
            if (collection == null)
                return false;

            // 清除之前的默认收藏夹标记
            if (_defaultCollection != null)
                _defaultCollection.IsDefault = false;

            // 设置新的默认收藏夹
            collection.IsDefault = true;
            // The previous default's flag is cleared first, so it stops sorting first in
            // Collections and is written with isDefault false. Passing the current default's id
            // clears the flag and then sets it again on the same object.
            _defaultCollection = collection;
            
            SaveCollections();
            
            OnCollectionChanged(new FavoriteCollectionChangedEventArgs(
                collection, FavoriteCollectionAction.SetAsDefault, null));
            
            return true;
        }

        /// <summary>
        /// 将工具添加到指定收藏夹
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <param name="tool">系统工具</param>
        /// <returns>添加是否成功</returns>
        public bool AddToolToCollection(string collectionId, ISystemTool tool)
        {
            if (tool == null)
                return false;

            var collection = GetCollection(collectionId);
            if (collection == null)
                return false;

            // Collections store tool names, not tool objects. The change is saved and announced
            // only when AddTool returns true, so a rejected add leaves the file alone and raises
            // nothing.
            if (collection.AddTool(tool.Name))
            {
                SaveCollections();
                
                // Additions carry the tool object and no name, while removals carry only the name.
                OnContentChanged(new FavoriteContentChangedEventArgs(
                    collection, FavoriteContentAction.ToolAdded, tool, null));
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// 从指定收藏夹中移除工具
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <param name="toolName">工具名称</param>
        /// <returns>移除是否成功</returns>
        public bool RemoveToolFromCollection(string collectionId, string toolName)
        {
            var collection = GetCollection(collectionId);
            if (collection == null)
                return false;

            // toolName is passed on unchecked, so null or blank handling is left to RemoveTool. A
            // false result means no save and no event.
            if (collection.RemoveTool(toolName))
            {
                SaveCollections();
                
                OnContentChanged(new FavoriteContentChangedEventArgs(
                    collection, FavoriteContentAction.ToolRemoved, null, toolName));
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取包含指定工具的收藏夹
        /// </summary>
        /// <param name="toolName">工具名称</param>
        /// <returns>包含指定工具的收藏夹列表</returns>
        public IEnumerable<IFavoriteCollection> GetCollectionsContainingTool(string toolName)
        {
            if (string.IsNullOrEmpty(toolName) || toolName.Trim().Length == 0)
                return Enumerable.Empty<IFavoriteCollection>();

            // The query is deferred and reads the live dictionary when the caller enumerates it.
            // Later changes show up, and changing collections during that enumeration makes the
            // dictionary enumerator throw.
            return _collections.Values.Where(c => c.ContainsTool(toolName));
        }

        /// <summary>
        /// 保存所有收藏夹集合到配置文件
        /// </summary>
        public void SaveCollections()
        {
            try
            {
                // The whole file is rebuilt from memory on every save. Times are written without
                // milliseconds and the color as a signed ARGB integer, which LoadCollections reads
                // back with int.Parse and Color.FromArgb. The version and lastSaved attributes are
                // written but never read back.
                var doc = new XDocument(
                    new XElement("FavoriteCollections",
                        new XAttribute("version", "2.0"),
                        new XAttribute("lastSaved", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                        _collections.Values.Select(collection =>
                            new XElement("Collection",
                                new XAttribute("id", collection.Id),
                                new XAttribute("name", collection.Name),
                                new XAttribute("description", collection.Description ?? ""),
                                new XAttribute("isDefault", collection.IsDefault),
                                new XAttribute("createdTime", collection.CreatedTime.ToString("yyyy-MM-dd HH:mm:ss")),
                                new XAttribute("lastModifiedTime", collection.LastModifiedTime.ToString("yyyy-MM-dd HH:mm:ss")),
                                new XAttribute("color", collection.Color.ToArgb()),
                                collection.ToolNames.Select(toolName =>
                                    new XElement("Tool",
                                        new XAttribute("name", toolName)
                                    )
                                )
                            )
                        )
                    )
                );

                // 确保目录存在
                var directory = Path.GetDirectoryName(_configFilePath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                doc.Save(_configFilePath);
            }
            catch (Exception ex)
            {
                // Failures only go to debug output. The change stays in memory, and the calling
                // method still raises its event as if the save had worked.
                Debug.WriteLine("保存收藏夹集合配置失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 从配置文件加载所有收藏夹集合
        /// </summary>
        public void LoadCollections()
        {
            try
            {
                // A missing file returns before anything is cleared, so the current collections
                // stay as they are; at construction that is just the built-in default.
                if (!File.Exists(_configFilePath))
                    return;

                var doc = XDocument.Load(_configFilePath);
                var root = doc.Element("FavoriteCollections");
                if (root == null)
                    return;

                // 先移除所有非默认收藏夹（默认收藏夹已在构造函数中创建）
                var previousDefault = _defaultCollection;
                // ToList copies the pairs first, because removing from a Dictionary while
                // enumerating it throws. Only flagged collections survive into the loop, so every
                // other collection is replaced by what the file holds.
                var nonDefaultCollections = _collections.Where(kvp => !kvp.Value.IsDefault).ToList();
                foreach (var kvp in nonDefaultCollections)
                {
                    _collections.Remove(kvp.Key);
                }

                // 加载收藏夹
                foreach (var collectionElement in root.Elements("Collection"))
                {
                    try
                    {
                        string id = collectionElement.Attribute("id")?.Value;
                        string name = collectionElement.Attribute("name")?.Value;
                        string description = collectionElement.Attribute("description")?.Value ?? "";
                        // bool.Parse accepts the "true"/"false" text that XAttribute writes for a
                        // bool, in any letter case. Any other text throws, and the inner catch
                        // skips just this collection.
                        bool isDefault = bool.Parse(collectionElement.Attribute("isDefault")?.Value ?? "false");
                        string createdTimeStr = collectionElement.Attribute("createdTime")?.Value;
                        string lastModifiedTimeStr = collectionElement.Attribute("lastModifiedTime")?.Value;
                        // A missing color attribute parses as 0; non-numeric text throws and skips
                        // this collection, the same as a bad isDefault.
                        int colorArgb = int.Parse(collectionElement.Attribute("color")?.Value ?? "0");

                        // Elements without an id or name are dropped silently, before any object
                        // is built.
                        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(name))
                            continue;

                        // Now is used only when the attribute is absent. If the text is present
                        // but unparseable, TryParse still assigns its out argument, so createdTime
                        // becomes DateTime.MinValue.
                        DateTime createdTime = DateTime.Now;
                        if (!string.IsNullOrEmpty(createdTimeStr))
                        {
                            DateTime.TryParse(createdTimeStr, out createdTime);
                        }

                        var collection = new FavoriteCollection(id, name, description, createdTime)
                        {
                            IsDefault = isDefault,
                            Color = System.Drawing.Color.FromArgb(colorArgb)
                        };

                        // 添加工具
                        foreach (var toolElement in collectionElement.Elements("Tool"))
                        {
                            string toolName = toolElement.Attribute("name")?.Value;
                            if (!string.IsNullOrEmpty(toolName))
                            {
                                // Names are not checked against ToolManager here;
                                // RefreshCollections removes names that no longer resolve.
                                collection.AddTool(toolName);
                            }
                        }

                        // 设置最后修改时间（在添加工具之后，添加工具会更新它）
                        if (!string.IsNullOrEmpty(lastModifiedTimeStr) &&
                            DateTime.TryParse(lastModifiedTimeStr, out DateTime lastModifiedTime))
                        {
                            collection.LastModifiedTime = lastModifiedTime;
                        }

                        // This uses the indexer, not Add, so a repeated id in the file replaces
                        // the earlier element. An entry with the built-in id replaces the
                        // constructor's default object in the dictionary.
                        _collections[id] = collection;

                        // Only the file's default keeps the flag. If the file marks more than one
                        // collection as default, the last one loaded wins.
                        if (isDefault)
                        {
                            if (_defaultCollection != null && _defaultCollection != collection)
                                _defaultCollection.IsDefault = false;
                            _defaultCollection = collection;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A bad element loses only that collection, and the loop goes on with the
                        // rest.
                        Debug.WriteLine("加载收藏夹集合时发生错误：" + ex.Message);
                    }
                }

                // 文件另有默认收藏夹而没有之前的默认收藏夹时，之前的默认收藏夹已被删除
                if (previousDefault != null && previousDefault != _defaultCollection &&
                    _collections.TryGetValue(previousDefault.Id, out var stale) && stale == previousDefault)
                    _collections.Remove(previousDefault.Id);
            }
            catch (Exception ex)
            {
                // The .bak copy overwrites any earlier backup. A failing copy is ignored, so
                // nothing is thrown from here back to the constructor.
                Debug.WriteLine("加载收藏夹集合配置失败：" + ex.Message);
                // 读不了的文件另存一份，之后的保存不会毁掉其中的收藏夹
                try { File.Copy(_configFilePath, _configFilePath + ".bak", true); } catch { }
            }
        }

        /// <summary>
        /// 刷新收藏夹集合（检查工具是否还存在）
        /// </summary>
        public void RefreshCollections()
        {
            var toolManager = ToolManager.Instance;
            // Records whether anything was removed, so the file is written once at the end instead
            // of once per tool.
            bool anyChanged = false;

            // 一次性获取所有第三方工具名称（包括子分类和嵌套工具）
            var thirdPartyToolNames = GetAvailableThirdPartyToolNames();

            foreach (var collection in _collections.Values)
            {
                // Names are collected first and removed after the scan, so ToolNames is never
                // changed while it is being enumerated.
                var toolsToRemove = new List<string>();

                foreach (var toolName in collection.ToolNames)
                {
                    // 检查工具是否存在（包括内置工具和第三方工具）
                    var tool = toolManager.GetTool(toolName);
                    // GetTool matches names case-sensitively, while the third-party set ignores
                    // case. For example, a stored "Foo" with only "foo" under third-party is kept.
                    if (tool == null)
                    {
                        // 如果在第三方工具列表中，说明第三方工具还未加载完成，保留收藏项
                        if (thirdPartyToolNames.Contains(toolName))
                        {
                            continue;
                        }

                        // 工具不存在，标记为待移除
                        toolsToRemove.Add(toolName);
                    }
                }

                foreach (var toolName in toolsToRemove)
                {
                    // Each removal raises its own ToolRemoved event carrying only the name, all
                    // before the single save below.
                    collection.RemoveTool(toolName);
                    anyChanged = true;

                    OnContentChanged(new FavoriteContentChangedEventArgs(
                        collection, FavoriteContentAction.ToolRemoved, null, toolName));
                }
            }

            if (anyChanged)
            {
                SaveCollections();
            }
        }

        /// <summary>
        /// 通知所有收藏夹刷新（用于第三方工具加载完成后更新收藏页面）
        /// </summary>
        public void NotifyCollectionsRefreshed()
        {
            // 触发内容变更事件，让收藏页面刷新显示
            foreach (var collection in _collections.Values)
            {
                // No tools change here. A ToolAdded event with a null tool and a null name is
                // raised once per collection only to make listeners redraw, and nothing is saved.
                OnContentChanged(new FavoriteContentChangedEventArgs(
                    collection, FavoriteContentAction.ToolAdded, null, null));
            }
        }

        /// <summary>
        /// 获取第三方工具分类下所有可用工具的名称集合（用于刷新检测）
        /// </summary>
        private HashSet<string> GetAvailableThirdPartyToolNames()
        {
            // Ignores case so that the Contains check in RefreshCollections matches stored names
            // regardless of letter case.
            var toolNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var toolManager = ToolManager.Instance;
            // If no category has the id "third-party", the set stays empty, and RefreshCollections
            // then keeps only names that GetTool resolves.
            var thirdPartyCategory = toolManager.FindCategory("third-party");
            if (thirdPartyCategory != null)
            {
                CollectThirdPartyToolNames(thirdPartyCategory, toolNames);
            }
            return toolNames;
        }

        /// <summary>
        /// 递归收集第三方分类下所有工具的名称
        /// </summary>
        private void CollectThirdPartyToolNames(ICategory category, HashSet<string> toolNames)
        {
            // Adds each tool of this category and then walks every subcategory depth-first; names
            // that repeat collapse into one entry in the set.
            foreach (var tool in category.Tools)
            {
                toolNames.Add(tool.Name);
            }
            foreach (var subCategory in category.SubCategories)
            {
                CollectThirdPartyToolNames(subCategory, toolNames);
            }
        }

        /// <summary>
        /// 创建默认收藏夹
        /// </summary>
        private void CreateDefaultCollection()
        {
            // The constructor calls this on an empty dictionary, so the guard matters only if it
            // is called again.
            if (!_collections.ContainsKey("default-favorites"))
            {
                var defaultCollection = new FavoriteCollection(
                    "default-favorites", 
                    "默认收藏夹", 
                    "系统默认的收藏夹")
                {
                    IsDefault = true,
                    Color = System.Drawing.Color.FromArgb(255, 193, 7) // 琥珀色
                };
                
                // Because the id is fixed, a saved entry with the same id replaces this object
                // during LoadCollections.
                _collections["default-favorites"] = defaultCollection;
                _defaultCollection = defaultCollection;
            }
        }

        /// <summary>
        /// 触发收藏夹集合变化事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnCollectionChanged(FavoriteCollectionChangedEventArgs e)
        {
            // Handlers run synchronously on the caller's thread after the save. An exception
            // thrown by a handler propagates out of the public method that raised the event.
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// 触发收藏夹内容变化事件
        /// </summary>
        /// <param name="e">事件参数</param>
        protected virtual void OnContentChanged(FavoriteContentChangedEventArgs e)
        {
            // Runs synchronously like OnCollectionChanged; every content change is raised after
            // its save, except in RefreshCollections, where each event comes before the final
            // save.
            ContentChanged?.Invoke(this, e);
        }

        /// <summary>
        /// 清空指定收藏夹的工具列表
        /// </summary>
        /// <param name="collectionId">收藏夹ID</param>
        /// <returns>清空是否成功</returns>
        public bool ClearCollection(string collectionId)
        {
            // The default collection can be cleared too; only deleting the default is refused.
            var collection = GetCollection(collectionId);
            if (collection == null)
                return false;

            collection.Clear();
            SaveCollections();
            
            // One CollectionCleared event is raised instead of a ToolRemoved per tool, so
            // listeners get no list of the names that were dropped.
            OnContentChanged(new FavoriteContentChangedEventArgs(
                collection, FavoriteContentAction.CollectionCleared, null, null));
            
            return true;
        }

        /// <summary>
        /// 获取收藏夹集合数量
        /// </summary>
        public int CollectionCount => _collections.Count;

        /// <summary>
        /// 检查收藏夹名称是否已存在
        /// </summary>
        /// <param name="name">收藏夹名称</param>
        /// <param name="excludeId">排除的收藏夹ID（用于重命名时检查）</param>
        /// <returns>名称是否已存在</returns>
        public bool IsNameExists(string name, string excludeId = null)
        {
            // Blank names return false, so no clash is reported for names that CreateCollection
            // would reject anyway.
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
                return false;

            // With excludeId null, every collection is compared. When renaming, pass the
            // collection's own id so its current name does not count as a clash, the same rule
            // RenameCollection applies.
            return _collections.Values.Any(c => 
                c.Id != excludeId && 
                c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
