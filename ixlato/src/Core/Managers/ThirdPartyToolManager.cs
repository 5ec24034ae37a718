/*
 * Keeps a process-wide registry of third-party tools, keyed by software id, and saves it as a JSON
 * list in the data directory. One lazily created instance loads that list when it is built,
 * keeping only entries whose install folder still exists. Install, uninstall and the failed-update
 * restore each change the dictionary and then rewrite the whole file. Installing downloads and
 * extracts an archive into a per-id folder under the tools directory, and opening resolves an
 * executable and starts it through the shell. The two static update methods fetch the remote
 * category list, then each category's software list, merge them into one id-keyed map, and compare
 * or reinstall against the local entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using _ixlato.Core.Configuration;
using _ixlato.Core.Models;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 第三方工具管理器
    /// </summary>
    public class ThirdPartyToolManager
    {
        /// <summary>
        /// Stays null until the first read of Instance, which creates the manager and with it
        /// triggers the load from disk.
        /// </summary>
        private static ThirdPartyToolManager _instance;
        /// <summary>
        /// Lock object used only by Instance, so that threads racing on a null _instance construct
        /// at most one manager.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Maps software id to the installed record and backs IsInstalled, GetInstalledSoftware,
        /// InstalledSoftware and the saved file. It uses the default comparer, so ids that differ
        /// only in case are separate entries.
        /// </summary>
        private readonly Dictionary<string, ThirdPartySoftware> _installedSoftware;
        /// <summary>
        /// Both LoadInstalledSoftware and SaveInstalledSoftware join this file name to
        /// AppPaths.DataDirectory, so both always address the same file.
        /// </summary>
        private const string InstalledSoftwareFile = "installed_software.json";

        /// <summary>
        /// Private, so Instance is the only way to obtain a manager and every caller shares one
        /// dictionary.
        /// </summary>
        private ThirdPartyToolManager()
        {
            _installedSoftware = new Dictionary<string, ThirdPartySoftware>();
            // Runs inside the constructor, so the first Instance access reads the disk. A missing
            // or unreadable file leaves the registry empty instead of throwing.
            LoadInstalledSoftware();
        }

        public static ThirdPartyToolManager Instance
        {
            get
            {
                // Fast path that skips the lock once the instance exists.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        // Checked again under the lock because another thread may have created the
                        // instance between the outer check and taking the lock.
                        if (_instance == null)
                        {
                            _instance = new ThirdPartyToolManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 已安装的软件列表
        /// </summary>
        public IList<ThirdPartySoftware> InstalledSoftware => _installedSoftware.Values.ToList();

        /// <summary>
        /// 是否已安装
        /// </summary>
        public bool IsInstalled(string softwareId)
        {
            // Exact-key lookup. A null id makes the dictionary throw ArgumentNullException.
            return _installedSoftware.ContainsKey(softwareId);
        }

        /// <summary>
        /// 获取已安装的软件
        /// </summary>
        public ThirdPartySoftware GetInstalledSoftware(string softwareId)
        {
            // Returns null for an unknown id instead of throwing; UpdateInstalledSoftwareAsync
            // relies on this to skip ids that are not installed.
            return _installedSoftware.ContainsKey(softwareId) ? _installedSoftware[softwareId] : null;
        }

        /// <summary>
        /// 安装软件
        /// </summary>
        public async Task<bool> InstallSoftwareAsync(ThirdPartySoftware software, IProgress<int> progress = null)
        {
            // Every exception, including download and extraction errors, is logged and turned into
            // false, so callers only see success or failure.
            try
            {
                // An id that is already registered is refused rather than overwritten, so
                // reinstalling requires an uninstall first; UpdateInstalledSoftwareAsync follows
                // that order.
                if (IsInstalled(software.Id))
                {
                    LogManager.LogWarning($"软件已安装: {software.Name}");
                    return false;
                }

                // 创建安装目录
                string installPath = Path.Combine(
                    AppPaths.ToolsDirectory,
                    software.Id
                );

                // The id is joined straight into a path, so it is checked before any download. An
                // id of "..\x" resolves beside the tools directory, and an empty id resolves to
                // the tools directory itself; both fail the check and return false.
                if (!IsInsideDirectory(AppPaths.ToolsDirectory, installPath))
                {
                    LogManager.LogWarning($"安装路径不在工具目录内: {software.Name} ({software.Id})");
                    return false;
                }

                // 下载并解压
                DownloadManager downloadManager = new DownloadManager();
                
                // The handler is attached only when a reporter is supplied, and it forwards the
                // download's percentage unchanged.
                if (progress != null)
                {
                    downloadManager.DownloadProgressChanged += (sender, e) =>
                    {
                        progress.Report(e.ProgressPercentage);
                    };
                }

                // Because of ConfigureAwait(false), the rest of the method, including the
                // dictionary write and the file save, can continue on a thread-pool thread instead
                // of the caller's context.
                await downloadManager.DownloadAndExtractAsync(software.DownloadUrl, installPath).ConfigureAwait(false);

                // The object passed in is changed and then stored by reference, so the caller's
                // instance itself becomes the registry entry.
                software.InstallPath = installPath;
                software.IsInstalled = true;
                software.InstallTime = DateTime.Now;

                // 添加到已安装列表并保存
                _installedSoftware[software.Id] = software;
                // The file is saved only after the entry is in the dictionary. A failed save is
                // logged inside SaveInstalledSoftware and does not change the true result.
                SaveInstalledSoftware();

                LogManager.LogInfo($"软件安装成功: {software.Name} (版本: {software.Version ?? "未知"}) -> {installPath}");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError($"安装软件失败: {software.Name}", ex);
                return false;
            }
        }

        /// <summary>
        /// 判断路径是否位于指定目录之下
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            // A null or empty base falls back to the process's current directory instead of
            // failing.
            string basePath = string.IsNullOrEmpty(baseDirectory)
                ? Directory.GetCurrentDirectory()
                : Path.GetFullPath(baseDirectory);
            // Forcing exactly one trailing separator stops a sibling folder that shares a prefix
            // from matching. With base "C:\Tools", the path "C:\ToolsExtra\a" fails because the
            // tested prefix is "C:\Tools\"; the base directory itself also does not count as
            // inside.
            basePath = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // Both sides are full paths here, so ".." segments are already resolved. The
            // comparison ignores case, so "c:\tools\x" counts as inside "C:\Tools".
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 卸载软件
        /// </summary>
        /// <remarks>
        /// DIY模式行为说明：
        /// - DIY模式：仅从已安装列表中移除软件记录，**不会删除**实际文件（用户的文件由用户自行管理）
        /// - Cloud模式：从列表中移除并调用 DownloadManager.DeleteDirectory() 删除整个安装目录
        /// </remarks>
        public bool UninstallSoftware(string softwareId)
        {
            // Any exception, including from deleting files, is logged and returned as false.
            try
            {
                // An id with no record returns false with a warning, and no file is touched.
                if (!_installedSoftware.ContainsKey(softwareId))
                {
                    LogManager.LogWarning($"软件未安装: {softwareId}");
                    return false;
                }

                var software = _installedSoftware[softwareId];

                // 检查是否为DIY模式
                var appConfig = AppConfig.Instance;
                // The mode comes from the ThirdPartyTools section with "Cloud" as the default. The
                // test below is exact and case-sensitive, so any value other than "Diy", including
                // "diy", takes the deleting branch.
                string currentMode = appConfig.GetString("ThirdPartyTools", "Mode", "Cloud");

                // DIY模式：不删除任何文件，只从列表移除
                if (currentMode == "Diy")
                {
                    LogManager.LogInfo($"DIY模式：卸载软件 '{software.Name}'，仅从列表中移除，不删除文件");
                }
                else
                {
                    // Cloud模式：删除整个安装目录
                    if (!string.IsNullOrEmpty(software.InstallPath) && Directory.Exists(software.InstallPath))
                    {
                        // Reached only when the recorded folder exists. A record whose folder is
                        // already gone is still removed below.
                        DownloadManager.DeleteDirectory(software.InstallPath);
                        LogManager.LogInfo($"删除安装目录: {software.InstallPath}");
                    }
                }

                // In both modes the record is removed and the file rewritten.
                _installedSoftware.Remove(softwareId);
                SaveInstalledSoftware();

                LogManager.LogInfo($"软件卸载成功: {software.Name}");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError($"卸载软件失败: {softwareId}", ex);
                return false;
            }
        }

        /// <summary>
        /// 打开DIY软件
        /// </summary>
        public ToolExecutionResult OpenDiySoftware(ThirdPartySoftware software)
        {
            // Problems come back as a ToolExecutionResult carrying a message, not as exceptions.
            try
            {
                // 验证软件是否已配置可执行文件路径
                if (string.IsNullOrWhiteSpace(software.ExecutablePath))
                {
                    LogManager.LogWarning($"[DIY模式] 软件 '{software.Name}' 未配置可执行文件路径");
                    return ToolExecutionResult.CreateFailure($"软件 '{software.Name}' 未配置可执行文件路径");
                }

                // DIY模式：从统一的DIY目录读取
                string diyDir = AppPaths.DiyDirectory;

                // 构建完整路径
                string executablePath = null;

                // 清理相对路径（移除开头的反斜杠或斜杠）
                string cleanPath = software.ExecutablePath.TrimStart('\\', '/');

                // 检查是否已包含目录部分（绝对路径）
                if (Path.IsPathRooted(cleanPath))
                {
                    // TrimStart has already removed leading slashes, so only a value with a drive,
                    // such as "D:\apps\x.exe", stays rooted. "\apps\x.exe" and
                    // "\\server\share\x.exe" both become paths relative to the DIY directory.
                    executablePath = cleanPath;
                }
                else
                {
                    // 与DIY目录拼接（相对路径）
                    executablePath = Path.Combine(diyDir, cleanPath);
                }

                // 规范化路径
                executablePath = Path.GetFullPath(executablePath);

                // 调试日志
                LogManager.LogDebug($"[DIY模式] 准备打开软件: {software.Name}");
                // This is the normalised path that the existence check and the launch use.
                LogManager.LogDebug($"[DIY模式] 可执行文件路径: {executablePath}");
                LogManager.LogDebug($"[DIY模式] DIY目录: {diyDir}");

                // 验证文件是否存在
                if (!File.Exists(executablePath))
                {
                    // A missing file gives a failure result, and nothing is started.
                    LogManager.LogWarning($"[DIY模式] 可执行文件不存在: {executablePath}");
                    return ToolExecutionResult.CreateFailure($"可执行文件不存在: {executablePath}\n\n请检查文件是否存在于DIY目录中。");
                }

                // 获取工作目录
                string workingDir = Path.GetDirectoryName(executablePath);
                LogManager.LogDebug($"[DIY模式] 工作目录: {workingDir}");

                // 启动进程
                var startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = executablePath,
                    WorkingDirectory = workingDir,
                    UseShellExecute = true
                };

                // The started process is not tracked, so success only means Start did not throw.
                // The working directory is the executable's own folder, so the tool resolves
                // relative files from there.
                System.Diagnostics.Process.Start(startInfo);
                LogManager.LogInfo($"[DIY模式] 成功启动软件: {software.Name}");
                return ToolExecutionResult.CreateSuccess($"已启动软件: {software.Name}");
            }
            catch (Exception ex)
            {
                LogManager.LogError($"[DIY模式] 打开软件失败: {software.Name}", ex);
                // The failure keeps both the exception message and the exception itself.
                return ToolExecutionResult.CreateFailure($"启动软件失败: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// 打开软件
        /// </summary>
        public bool OpenSoftware(ThirdPartySoftware software)
        {
            // Unlike OpenDiySoftware, this method reports only true or false; the details go to
            // the log.
            try
            {
                // It needs both the installed flag and a recorded path before it looks at the
                // disk.
                if (!software.IsInstalled || string.IsNullOrEmpty(software.InstallPath))
                {
                    LogManager.LogWarning($"[打开软件] 软件未安装: {software.Name}");
                    return false;
                }

                LogManager.LogDebug($"[打开软件] 准备打开软件: {software.Name}");
                LogManager.LogDebug($"[打开软件] 安装路径: {software.InstallPath}");
                LogManager.LogDebug($"[打开软件] 可执行文件路径配置: {software.ExecutablePath ?? "(空)"}");

                // 验证安装目录是否存在
                if (!Directory.Exists(software.InstallPath))
                {
                    // A missing install folder returns false before any executable search.
                    LogManager.LogWarning($"[打开软件] 安装目录不存在: {software.InstallPath}");
                    return false;
                }

                string executablePath = null;

                // 策略1: 如果配置了 ExecutablePath，优先使用
                if (!string.IsNullOrWhiteSpace(software.ExecutablePath))
                {
                    // 构建完整路径
                    string cleanPath = software.ExecutablePath.TrimStart('\\', '/');
                    // The configured path is taken relative to the install folder. If the trimmed
                    // value still has a drive, Path.Combine returns it unchanged and ignores the
                    // install path.
                    executablePath = Path.Combine(software.InstallPath, cleanPath);
                    LogManager.LogDebug($"[打开软件] 使用配置的可执行文件路径: {executablePath}");
                    
                    // 验证文件是否存在
                    if (!File.Exists(executablePath))
                    {
                        LogManager.LogWarning($"[打开软件] 配置的可执行文件不存在: {executablePath}");
                        // Clearing the path lets the directory search below run as a fallback
                        // instead of failing at once.
                        executablePath = null; // 重置，尝试其他策略
                    }
                    else
                    {
                        LogManager.LogDebug($"[打开软件] 找到配置的可执行文件: {executablePath}");
                    }
                }

                // 策略2: 如果策略1失败，搜索安装目录中的第一个 .exe 文件
                if (executablePath == null)
                {
                    LogManager.LogDebug($"[打开软件] 搜索可执行文件...");
                    // The top level is searched first, so an executable there wins over any in
                    // subfolders.
                    var exeFiles = Directory.GetFiles(software.InstallPath, "*.exe", SearchOption.TopDirectoryOnly);
                    
                    if (exeFiles.Length > 0)
                    {
                        // Directory.GetFiles does not promise any order, so with several
                        // executables at one level the choice depends on how the file system lists
                        // them.
                        executablePath = exeFiles[0]; // 使用第一个找到的 exe 文件
                        LogManager.LogDebug($"[打开软件] 在顶级目录找到可执行文件: {executablePath}");
                    }
                    else
                    {
                        // 在子目录中搜索
                        LogManager.LogDebug($"[打开软件] 顶级目录未找到，递归搜索子目录...");
                        // The recursive search runs only when the top level has no executable.
                        exeFiles = Directory.GetFiles(software.InstallPath, "*.exe", SearchOption.AllDirectories);
                        
                        if (exeFiles.Length > 0)
                        {
                            executablePath = exeFiles[0];
                            LogManager.LogDebug($"[打开软件] 在子目录中找到可执行文件: {executablePath} (共找到 {exeFiles.Length} 个exe文件)");
                            // 记录所有找到的exe文件以便调试
                            if (exeFiles.Length > 1)
                            {
                                LogManager.LogDebug($"[打开软件] 找到的所有exe文件:");
                                foreach (var exe in exeFiles)
                                {
                                    LogManager.LogDebug($"[打开软件]   - {exe}");
                                }
                            }
                        }
                        else
                        {
                            LogManager.LogWarning($"[打开软件] 在安装目录中找不到任何exe文件: {software.InstallPath}");
                            // 列出安装目录中的所有文件以便调试
                            try
                            {
                                // This listing exists only for diagnosis. It has its own try, so a
                                // listing error cannot replace the false returned below.
                                var allFiles = Directory.GetFiles(software.InstallPath, "*", SearchOption.AllDirectories);
                                LogManager.LogDebug($"[打开软件] 安装目录内容 (共 {allFiles.Length} 个文件):");
                                // The log is capped at 20 names; with 25 files, 20 are listed and
                                // the line below reports 5 more.
                                foreach (var file in allFiles.Take(20)) // 只显示前20个文件
                                {
                                    LogManager.LogDebug($"[打开软件]   - {file}");
                                }
                                if (allFiles.Length > 20)
                                {
                                    LogManager.LogDebug($"[打开软件]   ... 还有 {allFiles.Length - 20} 个文件未显示");
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.LogWarning($"[打开软件] 无法列出目录内容", ex);
                            }
                            return false;
                        }
                    }
                }

                // 最终验证
                if (!File.Exists(executablePath))
                {
                    // The chosen file is checked again here, because a file found by the search
                    // may have been removed before the launch.
                    LogManager.LogWarning($"[打开软件] 可执行文件不存在: {executablePath}");
                    return false;
                }

                // 确保路径是绝对路径
                executablePath = Path.GetFullPath(executablePath);
                LogManager.LogDebug($"[打开软件] 最终可执行文件路径: {executablePath}");

                // 获取工作目录（可执行文件所在目录）
                string workingDir = Path.GetDirectoryName(executablePath);
                LogManager.LogDebug($"[打开软件] 工作目录: {workingDir}");

                // 启动进程
                var startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = executablePath,
                    WorkingDirectory = workingDir,
                    UseShellExecute = true
                };

                // Launched the same way as in OpenDiySoftware: through the shell, from the
                // executable's folder, and untracked.
                System.Diagnostics.Process.Start(startInfo);
                LogManager.LogInfo($"成功启动软件: {software.Name}");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError($"[打开软件] 打开软件失败: {software.Name}", ex);
                return false;
            }
        }

        /// <summary>
        /// 加载已安装软件列表
        /// </summary>
        private void LoadInstalledSoftware()
        {
            // Any read or parse error is logged, and entries added before the error stay in the
            // registry.
            try
            {
                string filePath = Path.Combine(AppPaths.DataDirectory, InstalledSoftwareFile);

                // With no file, for example on first run, the registry stays empty.
                if (!File.Exists(filePath))
                {
                    return;
                }

                string json = File.ReadAllText(filePath);
                // Uses the same serializer type as SaveInstalledSoftware, so the file written
                // there reads back here.
                System.Runtime.Serialization.Json.DataContractJsonSerializer serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<ThirdPartySoftware>));

                // The text is turned back into UTF-8 bytes because the serializer reads from a
                // stream.
                using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
                {
                    // The "as" cast yields null for content of another type instead of throwing,
                    // and that case adds nothing.
                    List<ThirdPartySoftware> software = serializer.ReadObject(ms) as List<ThirdPartySoftware>;
                    if (software != null)
                    {
                        foreach (var item in software)
                        {
                            // Entries whose folder no longer exists are left out of the registry.
                            // Setting IsInstalled to false touches only the discarded object, and
                            // the next save writes the file without them.
                            if (!string.IsNullOrEmpty(item.InstallPath) && Directory.Exists(item.InstallPath))
                            {
                                // Assigning through the indexer means a duplicate id in the file
                                // keeps the last entry.
                                _installedSoftware[item.Id] = item;
                                LogManager.LogInfo($"加载已安装软件: {item.Name} (版本: {item.Version ?? "未知"})");
                            }
                            else
                            {
                                item.IsInstalled = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("加载已安装软件列表失败", ex);
            }
        }

        /// <summary>
        /// 保存已安装软件列表
        /// </summary>
        private void SaveInstalledSoftware()
        {
            // Errors are logged and not rethrown, so callers cannot tell that a save failed.
            try
            {
                // The data directory is created if needed before writing, since the file may be
                // saved before it exists.
                AppPaths.EnsureDataDirectoryExists();

                string filePath = Path.Combine(AppPaths.DataDirectory, InstalledSoftwareFile);

                // The list is a copy, so the serializer does not enumerate the live dictionary.
                var softwareList = _installedSoftware.Values.ToList();
                System.Runtime.Serialization.Json.DataContractJsonSerializer serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<ThirdPartySoftware>));

                using (MemoryStream ms = new MemoryStream())
                {
                    serializer.WriteObject(ms, softwareList);
                    // The serializer writes UTF-8 into the memory stream, and that is decoded to a
                    // string before being written out.
                    string json = System.Text.Encoding.UTF8.GetString(ms.ToArray());

                    // The whole file is replaced on every save; File.WriteAllText creates it if it
                    // is missing.
                    File.WriteAllText(filePath, json);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("保存已安装软件列表失败", ex);
            }
        }

        /// <summary>
        /// 检查已安装软件的更新
        /// </summary>
        /// <param name="progress">进度回调</param>
        /// <returns>更新信息</returns>
        public static async Task<ConfigUpdateInfo> CheckInstalledSoftwareUpdateAsync(IProgress<string> progress = null)
        {
            // This object is returned on every path. Failures show up in ErrorMessage instead of
            // as exceptions, and HasUpdate stays false unless a newer version is found.
            var updateInfo = new ConfigUpdateInfo();

            try
            {
                progress?.Report("正在检查已安装软件的更新...");

                // 获取已安装的软件
                var toolManager = Instance;
                // The property builds a fresh list, so comparing against it is not affected by
                // later changes to the registry.
                var installedSoftware = toolManager.InstalledSoftware;
                
                if (installedSoftware == null || installedSoftware.Count == 0)
                {
                    progress?.Report("没有已安装的软件，无需检查更新");
                    return updateInfo;
                }

                progress?.Report($"正在检查 {installedSoftware.Count} 个已安装软件的更新...");

                // 加载云端分类和软件列表
                var config = AppConfig.Instance;
                // The location of the remote category list comes from configuration, with a
                // built-in default when the key is unset.
                string categoriesUrl = config.GetString("ThirdPartyTools", "CloudSourceUrl", "https://tools.example/cloud/yuan/fenlei.txt");
                
                var cloudCategories = await RemoteConfigLoader.LoadCategoriesAsync(categoriesUrl, skipCloudCheck: false);
                // Without remote categories nothing can be compared, so the method reports an
                // error and finds no updates.
                if (cloudCategories == null || cloudCategories.Count == 0)
                {
                    updateInfo.ErrorMessage = "无法从云端获取分类列表";
                    return updateInfo;
                }

                // 构建云端软件字典
                var cloudSoftwareDict = new Dictionary<string, ThirdPartySoftware>();
                // Categories are fetched one after another. A category that fails is logged and
                // skipped, so the comparison can run on partial remote data.
                foreach (var category in cloudCategories)
                {
                    try
                    {
                        var softwareList = await RemoteConfigLoader.LoadSoftwareListAsync(category.SoftwareListUrl);
                        if (softwareList != null)
                        {
                            foreach (var software in softwareList)
                            {
                                software.CategoryId = category.Id;
                                // If an id appears in several categories, the last category read
                                // wins and sets the entry's CategoryId.
                                cloudSoftwareDict[software.Id] = software;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogWarning($"加载分类软件列表失败: {category.Name}", ex);
                    }
                }

                // 比较版本
                progress?.Report("正在比较软件版本...");
                foreach (var installedSoftwareItem in installedSoftware)
                {
                    // Installed items with no remote entry are skipped without a message.
                    if (cloudSoftwareDict.TryGetValue(installedSoftwareItem.Id, out var cloudSoftware))
                    {
                        // 记录版本信息用于调试
                        LogManager.LogInfo($"检查软件更新: {installedSoftwareItem.Name}, 本地版本: {installedSoftwareItem.Version ?? "空"}, 云端版本: {cloudSoftware.Version ?? "空"}");
                        
                        // 只有当两个版本都存在时才进行比较
                        if (!string.IsNullOrWhiteSpace(installedSoftwareItem.Version) && 
                            !string.IsNullOrWhiteSpace(cloudSoftware.Version))
                        {
                            // Only a remote version strictly greater than the local one, as judged
                            // by Utils.VersionComparer, counts; an equal or lower version is not
                            // reported.
                            bool hasUpdate = Utils.VersionComparer.IsGreaterThan(cloudSoftware.Version, installedSoftwareItem.Version);
                            LogManager.LogInfo($"版本比较结果: 云端({cloudSoftware.Version}) > 本地({installedSoftwareItem.Version}) = {hasUpdate}");
                            
                            if (hasUpdate)
                            {
                                var category = cloudCategories.FirstOrDefault(c => c.Id == cloudSoftware.CategoryId);
                                // The detail reuses the category-shaped record, and its CategoryId
                                // and CategoryName hold the software's id and name.
                                var detail = new CategoryUpdateDetail
                                {
                                    CategoryId = cloudSoftware.Id,
                                    CategoryName = cloudSoftware.Name,
                                    LocalVersion = installedSoftwareItem.Version,
                                    CloudVersion = cloudSoftware.Version,
                                    UpdateType = "Updated"
                                };

                                // The software id goes into UpdatedCategories; these are the same
                                // ids that UpdateInstalledSoftwareAsync looks up in its remote map
                                // and in the registry.
                                updateInfo.UpdatedCategories.Add(cloudSoftware.Id);
                                updateInfo.UpdateDetails.Add(detail);
                                updateInfo.HasUpdate = true;
                                
                                LogManager.LogInfo($"发现软件更新: {cloudSoftware.Name} ({installedSoftwareItem.Version} -> {cloudSoftware.Version})");
                            }
                        }
                        else
                        {
                            // 如果版本信息缺失，记录警告
                            if (string.IsNullOrWhiteSpace(installedSoftwareItem.Version))
                            {
                                LogManager.LogWarning($"已安装软件 {installedSoftwareItem.Name} 没有版本号，无法检查更新");
                            }
                            if (string.IsNullOrWhiteSpace(cloudSoftware.Version))
                            {
                                LogManager.LogWarning($"云端软件 {cloudSoftware.Name} 没有版本号，无法检查更新");
                            }
                        }
                    }
                }

                if (updateInfo.HasUpdate)
                {
                    progress?.Report($"检测到 {updateInfo.UpdateDetails.Count} 个软件有更新");
                }
                else
                {
                    progress?.Report("所有已安装软件已是最新版本");
                }

                return updateInfo;
            }
            catch (Exception ex)
            {
                // An unexpected failure still returns the object, now carrying the exception
                // message; details found before the failure stay in it.
                LogManager.LogError("检查已安装软件更新失败", ex);
                updateInfo.ErrorMessage = ex.Message;
                return updateInfo;
            }
        }

        /// <summary>
        /// 更新已安装的软件
        /// </summary>
        /// <param name="softwareIds">要更新的软件ID列表</param>
        /// <param name="progress">进度回调</param>
        /// <returns>是否成功</returns>
        public static async Task<bool> UpdateInstalledSoftwareAsync(List<string> softwareIds, IProgress<string> progress = null)
        {
            try
            {
                // An empty or null list counts as success and needs no network access.
                if (softwareIds == null || softwareIds.Count == 0)
                {
                    progress?.Report("没有要更新的软件");
                    return true;
                }

                progress?.Report("开始更新软件...");

                var toolManager = Instance;
                var config = AppConfig.Instance;

                // 先获取云端分类和软件列表
                string categoriesUrl = config.GetString("ThirdPartyTools", "CloudSourceUrl", "https://tools.example/cloud/yuan/fenlei.txt");
                
                // The remote category and software lists are loaded again here, so this method
                // works without a prior CheckInstalledSoftwareUpdateAsync call.
                var cloudCategories = await RemoteConfigLoader.LoadCategoriesAsync(categoriesUrl, skipCloudCheck: false);
                if (cloudCategories == null || cloudCategories.Count == 0)
                {
                    progress?.Report("错误：无法从云端获取分类列表");
                    return false;
                }

                // 构建云端软件字典
                var cloudSoftwareDict = new Dictionary<string, ThirdPartySoftware>();
                // Same merge as in the check: failed categories are skipped, and for duplicate ids
                // the last one read wins.
                foreach (var category in cloudCategories)
                {
                    try
                    {
                        var softwareList = await RemoteConfigLoader.LoadSoftwareListAsync(category.SoftwareListUrl);
                        if (softwareList != null)
                        {
                            foreach (var software in softwareList)
                            {
                                software.CategoryId = category.Id;
                                cloudSoftwareDict[software.Id] = software;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogWarning($"加载分类软件列表失败: {category.Name}", ex);
                    }
                }

                int totalToUpdate = softwareIds.Count;
                // The counter goes up before the skip checks, so it counts every id visited. With
                // 3 ids and one unknown remotely, the final message still says 3.
                int updated = 0;

                // 处理每个要更新的软件
                foreach (string softwareId in softwareIds)
                {
                    updated++;
                    
                    // An id with no remote entry is skipped, and its local installation is left as
                    // it is.
                    if (!cloudSoftwareDict.TryGetValue(softwareId, out var cloudSoftware))
                    {
                        progress?.Report($"  跳过：软件 {softwareId} 在云端不存在");
                        continue;
                    }

                    // An id that is known remotely but not installed locally is skipped; this
                    // method only replaces existing installs.
                    var installedSoftware = toolManager.GetInstalledSoftware(softwareId);
                    if (installedSoftware == null)
                    {
                        progress?.Report($"  跳过：软件 {softwareId} 未安装");
                        continue;
                    }

                    progress?.Report($"正在更新软件 {updated}/{totalToUpdate}: {cloudSoftware.Name}...");

                    try
                    {
                        // 旧版本的文件先移到一边，新版本安装失败时再放回去
                        string oldPath = installedSoftware.InstallPath;
                        // The old files are moved to a sibling folder named after the old path
                        // plus ".old", so they can be restored if the new install fails.
                        string backupPath = oldPath + ".old";
                        bool movedAside = !string.IsNullOrEmpty(oldPath) && Directory.Exists(oldPath);
                        if (movedAside)
                        {
                            // A leftover backup from an earlier attempt is removed first, because
                            // Directory.Move fails when the target already exists. After the move,
                            // the uninstall below finds no folder at the recorded path and only
                            // drops the record, in either mode.
                            DownloadManager.DeleteDirectory(backupPath);
                            Directory.Move(oldPath, backupPath);
                        }

                        // 先卸载旧版本（文件已移开，这里只移除记录）
                        toolManager.UninstallSoftware(softwareId);

                        // 下载并安装新版本
                        var installProgress = new Progress<int>(percent =>
                        {
                        });

                        // 直接异步下载并安装
                        bool success = await toolManager.InstallSoftwareAsync(cloudSoftware, installProgress);

                        // On success the backup is deleted; the new version lives in the folder
                        // InstallSoftwareAsync derives from the remote id.
                        if (success)
                        {
                            if (movedAside) DownloadManager.DeleteDirectory(backupPath);
                            progress?.Report($"  已更新：{cloudSoftware.Name}");
                        }
                        else
                        {
                            // 恢复旧版本的文件和记录
                            if (movedAside) Directory.Move(backupPath, oldPath);
                            // On failure the old files are moved back and the original record
                            // object is put back directly into the registry. That record was
                            // removed by the uninstall step, and the file is saved again.
                            toolManager._installedSoftware[softwareId] = installedSoftware;
                            toolManager.SaveInstalledSoftware();
                            progress?.Report($"  更新失败：{cloudSoftware.Name}");
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception for one id, such as from a folder move, is logged and
                        // reported, and the loop goes on with the next id.
                        LogManager.LogError($"更新软件失败: {cloudSoftware.Name}", ex);
                        progress?.Report($"  更新失败：{cloudSoftware.Name} - {ex.Message}");
                    }
                }

                progress?.Report($"软件更新完成！共同步 {updated} 个软件");
                // Returns true even if individual updates failed; only a missing category list or
                // an exception outside the per-id handling gives false.
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError("更新已安装软件失败", ex);
                progress?.Report($"更新失败: {ex.Message}");
                return false;
            }
        }
    }
}
