/*
 * Keeps a local copy of the cloud third-party tool configuration in the data directory, written
 * through ConfigEncryption, and reads it back. SyncAllToLocalAsync downloads the category list and
 * every software list. It then downloads and extracts each software not yet present into the tools
 * directory and records it in ThirdPartyToolManager's installed list by reflection.
 * CheckCloudUpdateAsync compares cloud and local categories into a ConfigUpdateInfo, which
 * SyncUpdatesAsync takes to refresh only the chosen categories. Local loaders try decryption
 * first, fall back to plain JSON, and return empty lists on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using _ixlato.Core.Configuration;
using _ixlato.Core.Models;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 本地模式管理器，负责云端配置与本地配置的同步
    /// </summary>
    public class LocalModeManager
    {
        private const string CategoriesFileName = "third-party-categories.json";
        
        /// <summary>
        /// Both sync methods and the update check call this, so all three read the same source.
        /// </summary>
        private static string GetCategoriesUrl()
        {
            var config = AppConfig.Instance;
            return config.GetString("ThirdPartyTools", "CloudSourceUrl", "https://tools-nav.example/cloud/yuan/fenlei.txt");
        }

        /// <summary>
        /// The categories file keeps this fixed name, whereas software lists are named per category
        /// ID.
        /// </summary>
        public static string LocalCategoriesFilePath => Path.Combine(AppPaths.DataDirectory, CategoriesFileName);


        /// <summary>
        /// 获取本地软件列表文件路径
        /// </summary>
        public static string GetLocalSoftwareListFilePath(string categoryId)
        {
            // The category ID becomes part of the file name: "dev" gives third-party-dev.json in
            // the data directory. The combined path is checked so that an ID cannot place the file
            // outside that directory.
            return EnsureInsideDirectory(AppPaths.DataDirectory, Path.Combine(AppPaths.DataDirectory, $"third-party-{categoryId}.json"));
        }

        /// <summary>
        /// 确认路径位于指定目录之内
        /// </summary>
        private static string EnsureInsideDirectory(string baseDirectory, string path)
        {
            // An empty base directory is treated as the current directory.
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator makes the prefix test match whole directory names; without
            // it, a base of data would also accept data2\file.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves ".." segments before the comparison, so tools\..\x resolves
            // beside tools and is rejected, as is an absolute ID that Path.Combine lets replace
            // the base.
            var full = Path.GetFullPath(path);
            // The comparison ignores case, matching Windows path rules.
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"路径超出目录范围: {path}");
            }
            // The path is returned as passed in, not in its resolved form.
            return path;
        }

        /// <summary>
        /// 同步云端配置到本地
        /// </summary>
        public static async Task<bool> SyncAllToLocalAsync(IProgress<string> progress = null)
        {
            try
            {
                progress?.Report("开始同步第三方工具配置...");
                
                // 确保数据目录存在
                AppPaths.EnsureDataDirectoryExists();
                
                var categoriesUrl = GetCategoriesUrl();

                // 下载分类列表
                progress?.Report("正在下载分类列表...");
                // The list is fetched once to parse and then again as raw text, and it is the raw
                // text that is encrypted to disk. The local file therefore keeps the cloud text as
                // downloaded rather than a re-serialization. This call passes forceRefresh true,
                // while the update check and incremental sync pass false.
                var categories = await RemoteConfigLoader.LoadCategoriesAsync(categoriesUrl, forceRefresh: true);
                if (categories == null || categories.Count == 0)
                {
                    progress?.Report("错误：无法下载分类列表");
                    // Returns before any file is written, so an existing local copy is left as it
                    // was.
                    return false;
                }

                // 下载分类列表JSON
                var categoriesJson = await RemoteConfigLoader.DownloadStringAsync(categoriesUrl);
                // 加密后保存
                ConfigEncryption.EncryptFile(LocalCategoriesFilePath, categoriesJson);
                progress?.Report($"已保存分类列表，共 {categories.Count} 个分类");

                // 下载每个分类的软件列表
                int totalCategories = categories.Count;
                int currentCategory = 0;
                // totalSoftware grows as each category's list arrives, so progress lines show a
                // running denominator. With lists of 3 and 2, the first category shows 1/3 to 3/3
                // and the second shows 4/5 and 5/5.
                int totalSoftware = 0;
                // downloadedSoftware counts every entry visited, including skipped and failed
                // ones, and the final message reports that count.
                int downloadedSoftware = 0;

                foreach (var category in categories)
                {
                    currentCategory++;
                    progress?.Report($"正在下载分类 {currentCategory}/{totalCategories}: {category.Name}...");

                    // A failure fetching or saving one category's list is caught here, so the
                    // remaining categories still run. A null or empty list writes no local file
                    // for that category.
                    try
                    {
                        var softwareList = await RemoteConfigLoader.LoadSoftwareListAsync(category.SoftwareListUrl);
                        if (softwareList != null && softwareList.Count > 0)
                        {
                            // 下载软件列表JSON
                            var softwareListJson = await RemoteConfigLoader.DownloadStringAsync(category.SoftwareListUrl);
                            // 加密后保存
                            ConfigEncryption.EncryptFile(GetLocalSoftwareListFilePath(category.Id), softwareListJson);
                            progress?.Report($"  已保存软件列表：{category.Name} ({softwareList.Count} 个软件)");
                            totalSoftware += softwareList.Count;

                            // 下载每个软件
                            foreach (var software in softwareList)
                            {
                                downloadedSoftware++;
                                progress?.Report($"  正在下载软件 {downloadedSoftware}/{totalSoftware}: {software.Name}...");

                                // Failures for one software, including an Id rejected by
                                // EnsureInsideDirectory, are logged and the loop moves to the next
                                // entry.
                                try
                                {
                                    // 先检查软件是否已经安装
                                    var installPath = EnsureInsideDirectory(AppPaths.ToolsDirectory,
                                        Path.Combine(AppPaths.ToolsDirectory, software.Id));
                                    
                                    // 如果软件已经安装，则跳过下载
                                    if (Directory.Exists(installPath))
                                    {
                                        // Only the presence of the directory marks software as
                                        // installed; an existing folder is not checked or updated,
                                        // and no install record is written for it.
                                        progress?.Report($"    跳过已安装的软件: {software.Name}");
                                        continue;
                                    }
                                    
                                    var downloadManager = new DownloadManager();
                                    // 下载并解压软件到工具目录中对应的子目录
                                    await downloadManager.DownloadAndExtractAsync(software.DownloadUrl, installPath).ConfigureAwait(false);
                                    // Because of ConfigureAwait(false) on the await above, this
                                    // line and the rest of the method may continue on a
                                    // thread-pool thread rather than the caller's context.
                                    progress?.Report($"    已下载: {software.Name}");
                                    
                                    // 更新软件的安装信息
                                    software.InstallPath = installPath;
                                    software.IsInstalled = true;
                                    software.InstallTime = DateTime.Now;
                                    
                                    // 更新已安装软件列表
                                    var toolManager = ThirdPartyToolManager.Instance;
                                    // The installed list is updated through reflection on the
                                    // singleton's private _installedSoftware dictionary and its
                                    // SaveInstalledSoftware method. Renaming either in
                                    // ThirdPartyToolManager silently skips this step, because a
                                    // missing field or method yields null and is ignored.
                                    var managerType = typeof(ThirdPartyToolManager);
                                    
                                    // 获取私有字段 _installedSoftware
                                    var installedSoftwareField = managerType.GetField("_installedSoftware", BindingFlags.NonPublic | BindingFlags.Instance);
                                    if (installedSoftwareField != null)
                                    {
                                        var installedSoftware = installedSoftwareField.GetValue(toolManager) as Dictionary<string, ThirdPartySoftware>;
                                        if (installedSoftware != null)
                                        {
                                            // Indexer assignment replaces any entry with the same
                                            // Id rather than throwing on a duplicate.
                                            installedSoftware[software.Id] = software;
                                            
                                            // 保存已安装软件列表
                                            var saveMethod = managerType.GetMethod("SaveInstalledSoftware", BindingFlags.NonPublic | BindingFlags.Instance);
                                            // The list is saved after each software, so installs
                                            // that succeed stay recorded even if a later one
                                            // fails.
                                            saveMethod?.Invoke(toolManager, null);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogManager.LogError($"下载软件失败: {software.Name}", ex);
                                    progress?.Report($"    下载失败: {software.Name} - {ex.Message}");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError($"下载分类软件列表失败: {category.Name}", ex);
                        progress?.Report($"  下载失败: {category.Name} - {ex.Message}");
                    }
                }

                progress?.Report($"同步完成！共下载 {downloadedSoftware} 个软件");
                // Returns true once the categories file is saved, even if every category or
                // software download then failed; those failures show only in the log and progress.
                return true;
            }
            catch (Exception ex)
            {
                // Failures before the loop, such as creating the data directory or downloading or
                // saving the categories, end here with false.
                LogManager.LogError("同步到本地失败", ex);
                progress?.Report($"同步失败: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 检查是否使用本地配置（如果本地存在配置文件，则使用本地）
        /// </summary>
        public static bool IsLocalModeAvailable()
        {
            // Only the categories file is checked; missing software-list files later load as empty
            // lists.
            return File.Exists(LocalCategoriesFilePath);
        }

        /// <summary>
        /// 从本地加载分类列表
        /// </summary>
        public static List<ThirdPartyCategory> LoadCategoriesFromLocal()
        {
            try
            {
                if (!File.Exists(LocalCategoriesFilePath))
                {
                    return new List<ThirdPartyCategory>();
                }

                // 优先尝试直接读取解密后的文件（云端文件，可能已加密）
                string json = null;
                try
                {
                    // DecryptFile throws on content that is not Base64 ciphertext, such as plain
                    // JSON, and that throw triggers the plain read below. Decrypt logs an error
                    // first, even when the fallback then succeeds.
                    json = ConfigEncryption.DecryptFile(LocalCategoriesFilePath);
                }
                catch
                {
                    // 如果解密失败，可能是未加密的文件，直接读取
                    try
                    {
                        json = File.ReadAllText(LocalCategoriesFilePath, System.Text.Encoding.UTF8);
                        LogManager.LogDebug($"读取到未加密的分类列表文件，将在下次同步时自动加密");
                    }
                    catch
                    {
                        LogManager.LogError("无法读取分类列表文件");
                        return new List<ThirdPartyCategory>();
                    }
                }

                // Covers a blank file and the null that DecryptFile returns if the file
                // disappeared after the existence check.
                if (string.IsNullOrWhiteSpace(json))
                {
                    return new List<ThirdPartyCategory>();
                }

                var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<ThirdPartyCategory>));
                using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
                {
                    return (List<ThirdPartyCategory>)(serializer.ReadObject(stream) ?? new List<ThirdPartyCategory>());
                }
            }
            catch (Exception ex)
            {
                // Malformed JSON in either form ends here with an empty list, which
                // CheckCloudUpdateAsync then treats as having no local categories.
                LogManager.LogError("从本地加载分类列表失败", ex);
                return new List<ThirdPartyCategory>();
            }
        }

        /// <summary>
        /// 从本地加载软件列表
        /// </summary>
        public static List<ThirdPartySoftware> LoadSoftwareListFromLocal(string categoryId)
        {
            try
            {
                // An ID that resolves outside the data directory makes this throw; the catch below
                // turns that into an empty list.
                var filePath = GetLocalSoftwareListFilePath(categoryId);
                if (!File.Exists(filePath))
                {
                    return new List<ThirdPartySoftware>();
                }

                // 优先尝试直接读取解密后的文件（云端文件，可能已加密）
                string json = null;
                try
                {
                    json = ConfigEncryption.DecryptFile(filePath);
                }
                catch
                {
                    // 如果解密失败，可能是未加密的文件，直接读取
                    try
                    {
                        json = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                        LogManager.LogDebug($"读取到未加密的软件列表文件: {categoryId}，将在下次同步时自动加密");
                    }
                    catch
                    {
                        LogManager.LogError($"无法读取软件列表文件: {categoryId}");
                        return new List<ThirdPartySoftware>();
                    }
                }

                if (string.IsNullOrWhiteSpace(json))
                {
                    return new List<ThirdPartySoftware>();
                }

                var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<ThirdPartySoftware>));
                using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
                {
                    return (List<ThirdPartySoftware>)(serializer.ReadObject(stream) ?? new List<ThirdPartySoftware>());
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError($"从本地加载软件列表失败: {categoryId}", ex);
                return new List<ThirdPartySoftware>();
            }
        }

        /// <summary>
        /// 检查云端配置是否有更新
        /// </summary>
        public static async Task<ConfigUpdateInfo> CheckCloudUpdateAsync(IProgress<string> progress = null)
        {
            // The same object is returned on every path; a set ErrorMessage means the comparison
            // did not complete.
            var updateInfo = new ConfigUpdateInfo();

            try
            {
                progress?.Report("正在检查云端更新...");

                // 获取云端分类列表
                var categoriesUrl = GetCategoriesUrl();
                var cloudCategories = await RemoteConfigLoader.LoadCategoriesAsync(categoriesUrl, forceRefresh: false);
                
                if (cloudCategories == null || cloudCategories.Count == 0)
                {
                    updateInfo.ErrorMessage = "无法从云端获取分类列表";
                    return updateInfo;
                }

                progress?.Report("正在比较版本...");

                // 获取本地分类列表
                var localCategories = LoadCategoriesFromLocal();
                
                // 检查云端的每个分类
                foreach (var cloudCategory in cloudCategories)
                {
                    // Categories are matched by Id only, and with duplicate Ids the first local
                    // match wins. When there is no local file, the local list is empty, so every
                    // cloud category is reported as New.
                    var localCategory = localCategories.FirstOrDefault(c => c.Id == cloudCategory.Id);
                    
                    // The fallback text is for display only; the comparison below reads the raw
                    // ConfigVersion, so a missing version still counts as missing.
                    var detail = new CategoryUpdateDetail
                    {
                        CategoryId = cloudCategory.Id,
                        CategoryName = cloudCategory.Name,
                        CloudVersion = cloudCategory.ConfigVersion ?? "未知"
                    };
                    
                    if (localCategory == null)
                    {
                        // 新分类
                        detail.UpdateType = "New";
                        updateInfo.NewCategories.Add(cloudCategory.Id);
                        updateInfo.UpdateDetails.Add(detail);
                        updateInfo.HasUpdate = true;
                    }
                    else
                    {
                        detail.LocalVersion = localCategory.ConfigVersion ?? "未知";
                        
                        // 检查版本号或更新时间
                        bool hasUpdate = false;
                        
                        // 优先比较版本号
                        if (!string.IsNullOrWhiteSpace(cloudCategory.ConfigVersion) && 
                            !string.IsNullOrWhiteSpace(localCategory.ConfigVersion))
                        {
                            // 使用版本号比较
                            hasUpdate = Utils.VersionComparer.IsGreaterThan(
                                cloudCategory.ConfigVersion,
                                localCategory.ConfigVersion);
                        }
                        // 如果版本号为空，则比较更新时间
                        else if (cloudCategory.LastUpdateTime.HasValue && localCategory.LastUpdateTime.HasValue)
                        {
                            // Timestamps decide only when at least one side lacks a version and
                            // both sides have a time. Example: cloud version blank, local version
                            // 1.0, cloud time later than local gives Updated.
                            hasUpdate = cloudCategory.LastUpdateTime.Value > localCategory.LastUpdateTime.Value;
                        }
                        // 如果都为空，则不报告更新
                        else
                        {
                            // Without a complete pair of either kind, the category is never
                            // reported as updated.
                            hasUpdate = false;
                        }
                        
                        // Unchanged categories add no detail, so UpdateDetails holds only New,
                        // Updated and Removed entries.
                        if (hasUpdate)
                        {
                            detail.UpdateType = "Updated";
                            updateInfo.UpdatedCategories.Add(cloudCategory.Id);
                            updateInfo.UpdateDetails.Add(detail);
                            updateInfo.HasUpdate = true;
                        }
                    }
                }

                // 检查是否有云端已删除的分类
                foreach (var localCategory in localCategories)
                {
                    // A local Id missing from the cloud list is reported as Removed; nothing is
                    // deleted here.
                    if (!cloudCategories.Any(c => c.Id == localCategory.Id))
                    {
                        updateInfo.RemovedCategories.Add(localCategory.Id);
                        updateInfo.UpdateDetails.Add(new CategoryUpdateDetail
                        {
                            CategoryId = localCategory.Id,
                            CategoryName = localCategory.Name,
                            LocalVersion = localCategory.ConfigVersion ?? "未知",
                            UpdateType = "Removed"
                        });
                        updateInfo.HasUpdate = true;
                    }
                }

                if (updateInfo.HasUpdate)
                {
                    // The message counts updated and new categories only; removed ones set
                    // HasUpdate without appearing in it.
                    progress?.Report($"检测到更新：{updateInfo.UpdatedCategories.Count} 个分类有更新，{updateInfo.NewCategories.Count} 个新分类");
                }
                else
                {
                    progress?.Report("配置已是最新版本");
                }

                return updateInfo;
            }
            catch (Exception ex)
            {
                LogManager.LogError("检查云端更新失败", ex);
                // Any exception becomes ErrorMessage instead of propagating, so callers always get
                // an object back.
                updateInfo.ErrorMessage = ex.Message;
                return updateInfo;
            }
        }

        /// <summary>
        /// 增量同步有更新的配置
        /// </summary>
        public static async Task<bool> SyncUpdatesAsync(ConfigUpdateInfo updateInfo, IProgress<string> progress = null)
        {
            try
            {
                // A null updateInfo throws here and is caught below as a failed sync.
                if (!updateInfo.HasUpdate)
                {
                    progress?.Report("无需同步，配置已是最新版本");
                    return true;
                }

                progress?.Report("开始增量同步...");

                // 确保数据目录存在
                AppPaths.EnsureDataDirectoryExists();
                
                var categoriesUrl = GetCategoriesUrl();

                // 下载最新的分类列表（确保本地分类列表是最新的）
                progress?.Report("正在更新分类列表...");
                // The category list is fetched again rather than taken from updateInfo, so
                // selected IDs are matched against the current cloud list; an ID no longer there
                // is skipped in the loop.
                var categories = await RemoteConfigLoader.LoadCategoriesAsync(categoriesUrl, forceRefresh: false);
                if (categories == null || categories.Count == 0)
                {
                    progress?.Report("错误：无法下载分类列表");
                    return false;
                }

                // 下载有更新的分类的软件列表
                var categoriesToSync = updateInfo.UpdatedCategories.Concat(updateInfo.NewCategories).Where(id => !updateInfo.RemovedCategories.Contains(id)).ToList();

                // 只有选中的分类取云端版本；未选中的分类保持本地的旧版本（未选中的新分类不加入），下次检查仍会提示
                var localCategories = LoadCategoriesFromLocal();
                // Each cloud category is taken from the cloud if selected, otherwise from the
                // local copy, and dropped if neither exists. Local categories absent from the
                // cloud are then kept unless marked removed. Example: cloud A,B,C, local A,D,
                // NewCategories [B], nothing removed gives local A, cloud B, D; C stays out until
                // selected. Unlike the full sync, the file holds this merged list re-serialized by
                // RemoteConfigLoader.Serialize.
                var savedCategories = categories
                    .Select(c => categoriesToSync.Contains(c.Id) ? c : localCategories.FirstOrDefault(l => l.Id == c.Id))
                    .Where(c => c != null)
                    .Concat(localCategories.Where(l => !categories.Any(c => c.Id == l.Id) && !updateInfo.RemovedCategories.Contains(l.Id)))
                    .ToList();
                // 加密后保存
                ConfigEncryption.EncryptFile(LocalCategoriesFilePath, RemoteConfigLoader.Serialize(savedCategories));
                progress?.Report($"已更新分类列表，共 {categories.Count} 个分类");
                
                int totalToSync = categoriesToSync.Count;
                int synced = 0;

                foreach (var categoryId in categoriesToSync)
                {
                    // synced rises before the lookup, so an ID missing from the cloud list still
                    // counts toward the final total.
                    synced++;
                    var category = categories.FirstOrDefault(c => c.Id == categoryId);
                    if (category == null) continue;

                    progress?.Report($"正在同步分类 {synced}/{totalToSync}: {category.Name}...");

                    try
                    {
                        // Only software-list files are refreshed here, and no software is
                        // downloaded or installed. A null or empty list leaves the existing local
                        // file unchanged.
                        var softwareList = await RemoteConfigLoader.LoadSoftwareListAsync(category.SoftwareListUrl);
                        if (softwareList != null && softwareList.Count > 0)
                        {
                            // 下载软件列表JSON
                            var softwareListJson = await RemoteConfigLoader.DownloadStringAsync(category.SoftwareListUrl);
                            // 加密后保存
                            ConfigEncryption.EncryptFile(GetLocalSoftwareListFilePath(categoryId), softwareListJson);
                            progress?.Report($"  已同步：{category.Name} ({softwareList.Count} 个软件)");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError($"同步分类失败: {category.Name}", ex);
                        progress?.Report($"  同步失败: {category.Name} - {ex.Message}");
                    }
                }

                progress?.Report($"增量同步完成！共同步 {synced} 个分类");
                // Returns true even when individual categories failed; those failures appear only
                // in the log and progress.
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError("增量同步失败", ex);
                progress?.Report($"同步失败: {ex.Message}");
                return false;
            }
        }
    }
}
