/*
 * Reads and writes third-party tool configuration kept as plain JSON in a user-chosen DIY folder:
 * one categories file plus one software-list file per category. The categories file is
 * AppPaths.DiyCategoriesFile. Software-list paths come from GetSoftwareListFileName, which uses
 * each category's SoftwareListUrl and falls back to its Id. All content goes through
 * DataContractJsonSerializer. Loaders log and return an empty list on any failure, and savers log
 * and return false, so a missing file and a broken one look the same to callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using _ixlato.Core.Configuration;
using _ixlato.Core.Models;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// DIY模式管理器，负责读取用户指定的DIY文件夹中的第三方配置
    /// </summary>
    public class DiyModeManager
    {
        /// <summary>
        /// 检查DIY文件夹中是否有配置
        /// </summary>
        public static bool IsDiyModeAvailable()
        {
            // Only the categories file is checked; software-list files may still be absent, and
            // the loader then treats each one as an empty list.
            return File.Exists(AppPaths.DiyCategoriesFile);
        }

        /// <summary>
        /// 从DIY文件夹加载分类列表
        /// </summary>
        public static List<ThirdPartyCategory> LoadCategoriesFromDiy()
        {
            try
            {
                if (!File.Exists(AppPaths.DiyCategoriesFile))
                {
                    LogManager.LogInfo("DIY模式：分类列表文件不存在，返回空列表");
                    return new List<ThirdPartyCategory>();
                }

                var json = File.ReadAllText(AppPaths.DiyCategoriesFile, Encoding.UTF8);
                // A blank file is treated as having no categories rather than being handed to the
                // serializer, which would throw on empty input.
                if (string.IsNullOrWhiteSpace(json))
                {
                    return new List<ThirdPartyCategory>();
                }

                var serializer = new DataContractJsonSerializer(typeof(List<ThirdPartyCategory>));
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    // The JSON literal null deserializes to null, which becomes an empty list, so
                    // a successful load never returns null.
                    return (List<ThirdPartyCategory>)(serializer.ReadObject(stream) ?? new List<ThirdPartyCategory>());
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("从DIY目录加载分类列表失败", ex);
                // Malformed JSON or a read error ends here with the same empty list as a missing
                // file.
                return new List<ThirdPartyCategory>();
            }
        }

        /// <summary>
        /// 获取分类的软件列表文件名（支持自定义文件名）
        /// </summary>
        /// <param name="category">分类对象</param>
        /// <returns>文件名</returns>
        public static string GetSoftwareListFileName(ThirdPartyCategory category)
        {
            // 支持自定义文件名：如果配置中的SoftwareListUrl被设置为文件名，则使用它
            string fileName = null;
            
            // Only the last path segment of SoftwareListUrl is kept, so any directories in it are
            // ignored and the file always sits directly in the DIY folder. Example:
            // "lists/dev-tools" gives "dev-tools", then ".json" is appended to give
            // "dev-tools.json".
            if (!string.IsNullOrWhiteSpace(category.SoftwareListUrl))
            {
                // 从URL中提取文件名（支持相对路径和绝对路径）
                fileName = Path.GetFileName(category.SoftwareListUrl);
                // 如果路径中包含目录，只取文件名部分
                if (fileName.Contains("\\") || fileName.Contains("/"))
                {
                    fileName = Path.GetFileName(fileName);
                }
            }
            
            // 如果SoftwareListUrl为空或无效，使用分类ID作为文件名
            if (string.IsNullOrWhiteSpace(fileName))
            {
                // Reached when SoftwareListUrl is blank or ends in a separator, because "lists/"
                // has an empty last segment; a category with Id "office" then maps to
                // "office.json".
                fileName = $"{category.Id}.json";
            }
            else
            {
                // 确保文件名以.json结尾
                if (!fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                {
                    fileName += ".json";
                }
            }
            
            return fileName;
        }

        /// <summary>
        /// 获取分类的软件列表文件路径
        /// </summary>
        /// <param name="category">分类对象</param>
        /// <returns>完整的文件路径</returns>
        public static string GetSoftwareListFilePath(ThirdPartyCategory category)
        {
            var fileName = GetSoftwareListFileName(category);
            // Uses the same naming rule as the load and save methods, so this path always matches
            // the file they read and write.
            return Path.Combine(AppPaths.DiyDirectory, fileName);
        }

        /// <summary>
        /// 从DIY文件夹加载软件列表（根据分类配置中的文件名）
        /// </summary>
        /// <param name="category">分类对象</param>
        public static List<ThirdPartySoftware> LoadSoftwareListFromDiy(ThirdPartyCategory category)
        {
            try
            {
                var fileName = GetSoftwareListFileName(category);
                var filePath = Path.Combine(AppPaths.DiyDirectory, fileName);
                
                if (!File.Exists(filePath))
                {
                    LogManager.LogInfo($"DIY模式：软件列表文件不存在：{filePath} (分类ID: {category.Id})");
                    return new List<ThirdPartySoftware>();
                }

                var json = File.ReadAllText(filePath, Encoding.UTF8);
                if (string.IsNullOrWhiteSpace(json))
                {
                    return new List<ThirdPartySoftware>();
                }

                var serializer = new DataContractJsonSerializer(typeof(List<ThirdPartySoftware>));
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    // The same null-to-empty rule as for categories applies, so the count in the
                    // log line is the size of the returned list.
                    var result = (List<ThirdPartySoftware>)(serializer.ReadObject(stream) ?? new List<ThirdPartySoftware>());
                    LogManager.LogInfo($"DIY模式：成功加载软件列表，文件：{fileName}，共 {result?.Count ?? 0} 个软件");
                    return result;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError($"从DIY目录加载软件列表失败 (分类ID: {category.Id})", ex);
                return new List<ThirdPartySoftware>();
            }
        }

        /// <summary>
        /// 保存分类列表到DIY目录
        /// </summary>
        /// <param name="categories">分类列表</param>
        public static bool SaveCategoriesToDiy(List<ThirdPartyCategory> categories)
        {
            try
            {
                // The directory must exist before FileStream opens the file, or the open fails.
                AppPaths.EnsureDiyDirectoryExists();

                var serializer = new DataContractJsonSerializer(typeof(List<ThirdPartyCategory>));
                // FileMode.Create truncates an existing file, so a shorter list leaves nothing
                // behind from the previous content.
                using (var fileStream = new FileStream(AppPaths.DiyCategoriesFile, FileMode.Create))
                {
                    serializer.WriteObject(fileStream, categories);
                }

                LogManager.LogInfo($"DIY模式：成功保存分类列表，共 {categories.Count} 个分类");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError("保存DIY分类列表失败", ex);
                return false;
            }
        }

        /// <summary>
        /// 保存软件列表到DIY目录（根据分类配置中的文件名）
        /// </summary>
        /// <param name="category">分类对象</param>
        /// <param name="softwareList">软件列表</param>
        public static bool SaveSoftwareListToDiy(ThirdPartyCategory category, List<ThirdPartySoftware> softwareList)
        {
            try
            {
                AppPaths.EnsureDiyDirectoryExists();

                var fileName = GetSoftwareListFileName(category);
                var filePath = Path.Combine(AppPaths.DiyDirectory, fileName);

                var serializer = new DataContractJsonSerializer(typeof(List<ThirdPartySoftware>));
                // Names must be unique across categories: two categories whose SoftwareListUrl end
                // in the same segment share one file, and saving one replaces the other's list.
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    serializer.WriteObject(fileStream, softwareList);
                }

                LogManager.LogInfo($"DIY模式：成功保存软件列表，文件：{fileName}，分类：{category.Id}，共 {softwareList.Count} 个软件");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError($"保存DIY软件列表失败 (分类ID: {category.Id})", ex);
                return false;
            }
        }
    }
}
