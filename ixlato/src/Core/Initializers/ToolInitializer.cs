/*
 * Builds the application's tool catalogue in ToolManager at startup. Two fixed root categories,
 * Windows system tools and utility tools, are created synchronously; then a third-party root is
 * added and filled from a source chosen by the ThirdPartyTools/Mode setting. InitializeAsync
 * awaits the whole sequence and reports progress text, while Initialize builds the fixed parts
 * inline and starts the third-party load on a thread-pool task without waiting. During that load
 * the main window's category tree is reloaded twice, through a field found by reflection, so the
 * empty third-party node appears before any loading and the filled one after. Favourite
 * collections are refreshed once the catalogue changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Reflection;
using _ixlato.Core.Configuration;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.Tools.WindowsTools;
using _ixlato.Tools.UtilityTools;
using _ixlato.UI.Controls;

namespace _ixlato.Core.Initializers
{
    /// <summary>
    /// 工具初始化器 - 负责初始化和注册所有工具
    /// </summary>
    public static class ToolInitializer
    {
        // 【性能优化】缓存反射字段，避免重复调用
        private static FieldInfo _cachedTreeViewField;
        /// <summary>
        /// Paired with _cachedTreeViewField: the FieldInfo is looked up again whenever the main
        /// form's runtime type differs from the type it was found on.
        /// </summary>
        private static Type _cachedFormType;
        /// <summary>
        /// 初始化所有工具（异步版本，带进度回调）
        /// </summary>
        /// <param name="progressCallback">进度回调函数</param>
        public static async Task InitializeAsync(Action<string> progressCallback = null)
        {
            var toolManager = ToolManager.Instance;

            // 系统工具（与第三方软件并列）
            progressCallback?.Invoke("正在初始化系统工具...");
            InitializeWindowsSystemTools(toolManager);

            // 实用工具（与第三方软件并列）
            progressCallback?.Invoke("正在初始化实用工具...");
            InitializeUtilityTools(toolManager);

            // 异步加载第三方工具
            progressCallback?.Invoke("正在加载第三方工具配置...");
            // The third-party loader catches its own exceptions and reports them through
            // progressCallback, so this await does not throw for load failures and the favourites
            // check below still runs.
            await InitializeThirdPartyToolsAsync(toolManager, progressCallback);
            
            // 验证并清理无效的收藏夹配置
            progressCallback?.Invoke("正在验证收藏夹...");
            var favoriteManager = FavoriteCollectionManager.Instance;
            // By now third-party tools are registered or their load has failed; on success the
            // loader has already refreshed favourites once itself.
            favoriteManager.RefreshCollections();
            
            progressCallback?.Invoke("初始化完成");
        }
        
        /// <summary>
        /// 初始化所有工具（异步不阻塞启动）
        /// </summary>
        public static void Initialize()
        {
            // The one-argument call to InitializeThirdPartyToolsAsync binds to the void overload,
            // which starts the load on a thread-pool task and returns at once; the fixed
            // categories are in ToolManager when this method returns, the third-party ones usually
            // are not.
            var toolManager = ToolManager.Instance;

            // 初始化系统工具
            InitializeWindowsSystemTools(toolManager);

            // 同步初始化实用工具（轻量级，无网络请求）
            InitializeUtilityTools(toolManager);

            // 异步加载第三方工具（不阻塞启动）
            InitializeThirdPartyToolsAsync(toolManager);
            
            // 验证并清理无效的收藏夹配置
            var favoriteManager = FavoriteCollectionManager.Instance;
            // This refresh runs before the background load finishes, so it sees only the fixed
            // tools; the loader refreshes favourites again after registering third-party tools.
            favoriteManager.RefreshCollections();
        }
        
        /// <summary>
        /// 异步加载第三方工具（完全后台执行）
        /// </summary>
        private static async Task InitializeThirdPartyToolsAsync(ToolManager toolManager, Action<string> progressCallback = null)
        {
            try
            {
                // One try covers every step, so a failure anywhere is logged and reported as text
                // instead of thrown; categories already attached by then stay in place.
                var config = AppConfig.Instance;
                
                // 获取运行模式
                string mode = config.GetString("ThirdPartyTools", "Mode", "Cloud");
                
                // 步骤1：先创建并显示"第三方软件"分类（不依赖网络加载）
                progressCallback?.Invoke("正在创建第三方软件分类...");
                
                // 根据模式显示不同的描述
                string categoryDescription;
                // Mode matching is exact and case-sensitive: only "Diy" and "Local" choose those
                // paths, and any other value, including the default "Cloud", takes the network
                // path.
                if (mode == "Diy")
                {
                    categoryDescription = "DIY自定义的第三方实用工具";
                }
                else if (mode == "Local")
                {
                    categoryDescription = "从本地缓存的第三方实用工具";
                }
                else
                {
                    categoryDescription = "从网络加载的第三方实用工具";
                }
                
                // The root is added to ToolManager empty and the tree reloaded at once, so the
                // node is visible before any file or network loading; subcategories are attached
                // to this same object later.
                var thirdPartyCategory = new Category("third-party", "第三方软件", categoryDescription);
                toolManager.AddRootCategory(thirdPartyCategory);

                // 刷新主窗体分类树（第三方软件分类已显示）
                RefreshCategoryTreeView();
                
                // 获取分类列表地址
                string categoriesUrl = config.GetString("ThirdPartyTools", "CloudSourceUrl", 
                    "https://config.example/cloud/yuan/fenlei.txt");
                
                // 步骤2：根据模式加载分类配置
                List<ThirdPartyCategory> categories;
                
                // The category list comes from the DIY directory, the local cache, or the URL read
                // above; in Local mode a missing cache falls back to that URL with forceRefresh
                // set.
                if (mode == "Diy")
                {
                    // DIY模式：从指定DIY目录加载
                    progressCallback?.Invoke("正在从DIY目录加载配置...");
                    LogManager.LogInfo("使用DIY模式加载第三方工具配置");
                    categories = DiyModeManager.LoadCategoriesFromDiy();
                }
                else if (mode == "Local")
                {
                    // 本地模式：直接从本地文件加载，不访问网络
                    progressCallback?.Invoke("正在从本地缓存加载配置...");
                    if (LocalModeManager.IsLocalModeAvailable())
                    {
                        LogManager.LogInfo("使用本地模式加载第三方工具配置");
                        categories = LocalModeManager.LoadCategoriesFromLocal();
                    }
                    else
                    {
                        LogManager.LogWarning("本地模式文件不存在，回退到云端模式");
                        progressCallback?.Invoke("本地缓存不存在，正在从云端加载...");
                        categories = await RemoteConfigLoader.LoadCategoriesAsync(categoriesUrl, forceRefresh: true);
                    }
                }
                else
                {
                    // 云端模式：检查启动器更新
                    progressCallback?.Invoke("正在检查配置更新...");
                    
                    // EnableVersionCache maps straight onto forceRefresh: a missing key gives
                    // true, so the call becomes LoadCategoriesAsync(url, forceRefresh: true);
                    // false passes forceRefresh: false.
                    bool enableVersionCache = config.GetBool("ThirdPartyTools", "EnableVersionCache", true);
                    
                    if (enableVersionCache)
                    {
                        categories = await RemoteConfigLoader.LoadCategoriesAsync(categoriesUrl, forceRefresh: true);
                    }
                    else
                    {
                        progressCallback?.Invoke("正在从云端加载配置...");
                        categories = await RemoteConfigLoader.LoadCategoriesAsync(categoriesUrl, forceRefresh: false);
                    }
                    
                    LogManager.LogInfo($"使用云端模式加载第三方工具配置，源：{categoriesUrl}");
                }

                // A null or empty list stops here: the third-party root stays in the tree without
                // subcategories, nothing is registered, and favourites are not refreshed again.
                if (categories == null || categories.Count == 0)
                {
                    LogManager.LogWarning("未能加载第三方软件分类列表");
                    progressCallback?.Invoke("未找到第三方工具配置");
                    return;
                }
                
                // 步骤3：为每个分类加载软件列表
                progressCallback?.Invoke($"正在加载 {categories.Count} 个分类的软件列表...");

                // One-based counter for progress text; with 5 categories the first message reads
                // 1/5.
                int categoryIndex = 0;
                foreach (var categoryInfo in categories)
                {
                    categoryIndex++;
                    progressCallback?.Invoke($"正在加载分类 {categoryIndex}/{categories.Count}: {categoryInfo.Name}");

                    // The subcategory takes the configured id, and a null description becomes an
                    // empty string.
                    var subCategory = new Category(categoryInfo.Id, categoryInfo.Name, categoryInfo.Description ?? "");
                    
                    // The source choice is repeated per category and the Local check is made
                    // again, so when the cache was missing above, each list is fetched from its
                    // SoftwareListUrl. Categories load one after another, each awaited before the
                    // next.
                    List<ThirdPartySoftware> softwareList;
                    
                    // 根据模式加载软件列表
                    if (mode == "Diy")
                    {
                        // DIY模式：从DIY目录加载
                        softwareList = DiyModeManager.LoadSoftwareListFromDiy(categoryInfo);
                    }
                    else if (mode == "Local" && LocalModeManager.IsLocalModeAvailable())
                    {
                        // 本地模式：直接从本地文件加载
                        softwareList = LocalModeManager.LoadSoftwareListFromLocal(categoryInfo.Id);
                    }
                    else
                    {
                        // 云端模式：从网络加载
                        softwareList = await RemoteConfigLoader.LoadSoftwareListAsync(categoryInfo.SoftwareListUrl);
                    }
                    
                    // A null or empty list adds no tools, but the subcategory is still attached
                    // below and shows up empty.
                    if (softwareList != null && softwareList.Count > 0)
                    {
                        // Each entry's CategoryId is overwritten with the owning category's id
                        // before it is wrapped in a ThirdPartyTool.
                        foreach (var software in softwareList)
                        {
                            // 设置每个软件的分类ID
                            software.CategoryId = categoryInfo.Id;

                            // 创建第三方工具
                            var tool = new ThirdPartyTool(software);
                            subCategory.AddTool(tool);
                        }
                    }
                    
                    // 添加子分类到"第三方软件"分类
                    thirdPartyCategory.AddSubCategory(subCategory);
                }

                // 步骤4：批量注册所有第三方工具
                progressCallback?.Invoke("正在注册第三方工具...");
                // Registration with ToolManager happens once, over the whole third-party tree,
                // after every subcategory has been attached.
                RegisterThirdPartyTools(toolManager, thirdPartyCategory);
                
                // 步骤5：刷新并验证收藏夹
                var favoriteManager = FavoriteCollectionManager.Instance;
                // RefreshCollections runs after registration and NotifyCollectionsRefreshed
                // announces it afterwards; keep both after step 4.
                favoriteManager.RefreshCollections();
                favoriteManager.NotifyCollectionsRefreshed();

                // 步骤6：通知主窗体刷新分类树，包含第三方工具
                RefreshCategoryTreeView();

                // Display name for the log: "Diy" gives DIY, "Local" gives 本地, any other value
                // gives 云端.
                string modeName = mode == "Diy" ? "DIY" : mode == "Local" ? "本地" : "云端";
                LogManager.LogInfo($"成功加载第三方软件分类，共 {categories.Count} 个分类（模式：{modeName}）");
            }
            catch (Exception ex)
            {
                LogManager.LogError("初始化第三方软件分类失败", ex);
                // Only the exception message reaches the callback; the full exception goes to the
                // log.
                progressCallback?.Invoke($"加载失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 异步加载第三方工具（不阻塞启动）- 兼容旧版本
        /// </summary>
        private static void InitializeThirdPartyToolsAsync(ToolManager toolManager)
        {
            // 使用Task.Run在后台线程执行异步加载
            _ = Task.Run(async () =>
            {
                // The task returned by Task.Run is discarded, so nothing waits for it or observes
                // its result; the inner method already catches its own errors, so this catch only
                // sees what escapes it.
                try
                {
                    // 调用新的异步初始化方法
                    await InitializeThirdPartyToolsAsync(toolManager, null);
                }
                catch (Exception ex)
                {
                    LogManager.LogError("异步初始化第三方工具失败", ex);
                }
            });
        }

        /// <summary>
        /// 刷新主窗体的分类树视图（优化版 - 缓存反射 + 优化逻辑）
        /// </summary>
        private static void RefreshCategoryTreeView()
        {
            // Any failure here, from reflection or from Invoke, is logged as a warning and does
            // not stop the load that called it.
            try
            {
                // 【性能优化】直接通过MainFormManager获取主窗体实例
                Form mainForm = MainFormManager.GetMainForm();
                // Without a main form there is nothing to reload; a later call tries again.
                if (mainForm == null)
                {
                    return;
                }

                // 【性能优化】直接获取treeView控件字段，使用缓存
                var formType = mainForm.GetType();
                
                // 缓存字段信息（仅首次反射）
                if (_cachedTreeViewField == null || _cachedFormType != formType)
                {
                    // The control is read from a non-public instance field named
                    // categoryTreeView1; if no such field exists GetField returns null and the
                    // reload is skipped without error.
                    _cachedTreeViewField = formType.GetField("categoryTreeView1", 
                        BindingFlags.NonPublic | BindingFlags.Instance);
                    _cachedFormType = formType;
                }
                
                if (_cachedTreeViewField != null)
                {
                    // The as cast yields null when the field holds something other than a
                    // CategoryTreeView, which also skips the reload.
                    var treeView = _cachedTreeViewField.GetValue(mainForm) as CategoryTreeView;
                    
                    if (treeView != null)
                    {
                        // 【性能优化】合并为一次Invoke调用
                        if (mainForm.InvokeRequired)
                        {
                            // This method is reached from the background load, so the reload is
                            // sent to the UI thread; Invoke waits until LoadCategories has
                            // finished there.
                            mainForm.Invoke(new Action(() => 
                            {
                                // 重新加载分类树
                                treeView.LoadCategories();
                            }));
                        }
                        else
                        {
                            // 已在UI线程，直接刷新
                            treeView.LoadCategories();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogWarning("刷新分类树视图失败", ex);
            }
        }
        
        /// <summary>
        /// Builds the whole Windows tree in memory and hands it to ToolManager in one
        /// AddRootCategory call at the end; subcategories are attached in the order listed below.
        /// </summary>
        private static void InitializeWindowsSystemTools(ToolManager toolManager)
        {
            var windowsCategory = new Category("windows-system", "Windows 系统工具", "Windows 系统相关的工具和快捷方式");

            // 系统管理
            var systemManagementCategory = new Category("system-management", "系统管理", "系统管理和配置工具");
            systemManagementCategory.AddTool(new ComputerManagementTool());
            systemManagementCategory.AddTool(new DeviceManagerTool());
            systemManagementCategory.AddTool(new DiskManagementTool());
            systemManagementCategory.AddTool(new EventViewerTool());
            systemManagementCategory.AddTool(new ServicesManagementTool());
            systemManagementCategory.AddTool(new SystemConfigurationTool());
            systemManagementCategory.AddTool(new TaskSchedulerTool());

            // 系统监控
            var systemMonitorCategory = new Category("system-monitor", "系统监控", "系统性能和资源监控工具");
            systemMonitorCategory.AddTool(new TaskManagerTool());
            systemMonitorCategory.AddTool(new ResourceMonitorTool());
            systemMonitorCategory.AddTool(new SystemInformationTool());
            systemMonitorCategory.AddTool(new PerformanceMonitorTool());
            systemMonitorCategory.AddTool(new ReliabilityMonitorTool());
            systemMonitorCategory.AddTool(new SystemMonitorTool());
            systemMonitorCategory.AddTool(new EventTraceTool());

            // 控制面板
            var controlPanelCategory = new Category("control-panel", "控制面板", "Windows控制面板工具");
            controlPanelCategory.AddTool(new ControlPanelTool());
            controlPanelCategory.AddTool(new ProgramsAndFeaturesTool());
            controlPanelCategory.AddTool(new SystemPropertiesTool());
            controlPanelCategory.AddTool(new UserAccountsTool());
            controlPanelCategory.AddTool(new ODBCDataSourceTool());
            controlPanelCategory.AddTool(new StartupManagerTool());

            // 网络和连接
            var networkCategory = new Category("network-connectivity", "网络和连接", "网络配置和连接管理工具");
            networkCategory.AddTool(new NetworkAndSharingCenterTool());
            networkCategory.AddTool(new NetworkConnectionsTool());
            networkCategory.AddTool(new WindowsFirewallTool());
            networkCategory.AddTool(new FirewallRulesTool());
            networkCategory.AddTool(new InternetOptionsTool());
            networkCategory.AddTool(new NetworkDiagnosticTool());
            networkCategory.AddTool(new RemoteDesktopTool());
            networkCategory.AddTool(new TelnetClientTool());
            networkCategory.AddTool(new NetworkCommandsTool());

            // 硬件和声音
            var hardwareCategory = new Category("hardware-sound", "硬件和声音", "硬件设备和音频设置");
            hardwareCategory.AddTool(new SoundSettingsTool());
            hardwareCategory.AddTool(new DisplaySettingsTool());

            // 系统和安全
            var securityCategory = new Category("system-security", "系统和安全", "系统安全和维护工具");
            securityCategory.AddTool(new RegistryEditorTool());
            securityCategory.AddTool(new LocalSecurityPolicyTool());
            securityCategory.AddTool(new GroupPolicyTool());
            securityCategory.AddTool(new CertificateManagerTool());
            securityCategory.AddTool(new UACSettingsTool());
            securityCategory.AddTool(new WindowsDefenderTool());
            securityCategory.AddTool(new CredentialManagerTool());

            // 时钟、语言和区域
            var clockLanguageCategory = new Category("clock-language-region", "时钟、语言和区域", "时间、语言和区域设置");
            clockLanguageCategory.AddTool(new DateTimeTool());
            clockLanguageCategory.AddTool(new RegionalSettingsTool());

            // 电源选项
            var powerCategory = new Category("power-options", "电源选项", "电源管理和节能设置");
            powerCategory.AddTool(new PowerOptionsTool());

            // 开发者工具
            var devToolsCategory = new Category("developer-tools", "开发者工具", "开发和管理工具");
            devToolsCategory.AddTool(new CommandPromptTool());
            devToolsCategory.AddTool(new PowerShellTool());
            devToolsCategory.AddTool(new PowerShellISETool());
            devToolsCategory.AddTool(new WindowsScriptHostTool());
            devToolsCategory.AddTool(new ComponentServicesTool());
            devToolsCategory.AddTool(new WMIControlTool());

            // 系统维护
            var maintenanceCategory = new Category("system-maintenance", "系统维护", "系统清理、优化和修复工具");
            maintenanceCategory.AddTool(new DiskCleanupTool());
            maintenanceCategory.AddTool(new DefragmentTool());
            maintenanceCategory.AddTool(new DiskCheckTool());
            maintenanceCategory.AddTool(new SystemFileCheckerTool());
            maintenanceCategory.AddTool(new MemoryDiagnosticTool());
            maintenanceCategory.AddTool(new SystemRestoreTool());
            maintenanceCategory.AddTool(new BackupAndRestoreTool());

            // 高级工具
            var advancedCategory = new Category("advanced-tools", "高级工具", "高级系统管理工具");
            // Some of these tools also appear under system-security; each category gets its own
            // new instance rather than a shared one.
            advancedCategory.AddTool(new RegistryEditorTool());
            advancedCategory.AddTool(new GroupPolicyEditorTool());
            advancedCategory.AddTool(new LocalSecurityPolicyTool());
            advancedCategory.AddTool(new LocalUsersAndGroupsTool());
            advancedCategory.AddTool(new CertificateManagerTool());
            advancedCategory.AddTool(new SharedFoldersTool());
            advancedCategory.AddTool(new PrintManagementTool());
            advancedCategory.AddTool(new DiskDefragmenterTool());

            // 系统工具
            var systemUtilityCategory = new Category("system-utility-tools", "系统工具", "常用的系统实用工具");
            systemUtilityCategory.AddTool(new CalculatorTool());
            systemUtilityCategory.AddTool(new NotepadTool());
            systemUtilityCategory.AddTool(new PaintTool());
            systemUtilityCategory.AddTool(new CharacterMapTool());
            systemUtilityCategory.AddTool(new ClipboardViewerTool());
            systemUtilityCategory.AddTool(new SnippingTool());
            systemUtilityCategory.AddTool(new MagnifierTool());
            systemUtilityCategory.AddTool(new OnScreenKeyboardTool());
            systemUtilityCategory.AddTool(new SpeechRecognitionTool());

            // 故障排除
            var troubleshootingCategory = new Category("troubleshooting-tools", "故障排除", "系统诊断和故障排除工具");
            troubleshootingCategory.AddTool(new WindowsTroubleshooterTool());
            troubleshootingCategory.AddTool(new DirectXDiagnosticTool());
            troubleshootingCategory.AddTool(new ProblemStepsRecorderTool());

            // 专业工具
            var professionalCategory = new Category("professional-tools", "专业工具", "专业级系统管理工具");
            professionalCategory.AddTool(new HyperVManagerTool());
            professionalCategory.AddTool(new IISManagerTool());
            professionalCategory.AddTool(new SQLServerConfigurationTool());
            professionalCategory.AddTool(new WindowsFeaturesTool());
            professionalCategory.AddTool(new WindowsUpdateTool());

            // 补充Windows系统工具
            professionalCategory.AddTool(new AdvancedSystemSettingsTool());
            professionalCategory.AddTool(new EnvironmentVariablesTool());
            professionalCategory.AddTool(new StartupAndRecoveryTool());
            professionalCategory.AddTool(new SystemProtectionTool());
            professionalCategory.AddTool(new RemoteSettingsTool());

            windowsCategory.AddSubCategory(systemManagementCategory);
            windowsCategory.AddSubCategory(systemMonitorCategory);
            windowsCategory.AddSubCategory(controlPanelCategory);
            windowsCategory.AddSubCategory(networkCategory);
            windowsCategory.AddSubCategory(hardwareCategory);
            windowsCategory.AddSubCategory(securityCategory);
            windowsCategory.AddSubCategory(clockLanguageCategory);
            windowsCategory.AddSubCategory(powerCategory);
            windowsCategory.AddSubCategory(devToolsCategory);
            windowsCategory.AddSubCategory(maintenanceCategory);
            windowsCategory.AddSubCategory(advancedCategory);
            windowsCategory.AddSubCategory(systemUtilityCategory);
            windowsCategory.AddSubCategory(troubleshootingCategory);
            windowsCategory.AddSubCategory(professionalCategory);

            toolManager.AddRootCategory(windowsCategory);
        }

        /// <summary>
        /// In this file only the third-party tree goes through RegisterCategoryTools; the fixed
        /// categories are passed only to AddRootCategory.
        /// </summary>
        private static void RegisterThirdPartyTools(ToolManager toolManager, ICategory category)
        {
            // 注册当前分类下的所有工具到ToolManager
            toolManager.RegisterCategoryTools(category);
        }
        
        private static void InitializeUtilityTools(ToolManager toolManager)
        {
            // A single flat category with no subcategories; it reaches ToolManager only after all
            // its tools have been added, in the order they are listed.
            var utilityCategory = new Category("utility-tools", "实用工具", "自定义开发的实用小工具集合");

            // 添加实用工具
            utilityCategory.AddTool(new AutoShutdownTool());
            utilityCategory.AddTool(new HotkeyTool());
            utilityCategory.AddTool(new PortPingTool());
            utilityCategory.AddTool(new InactivityTool());
            utilityCategory.AddTool(new PasswordGeneratorTool());
            utilityCategory.AddTool(new TimestampConverterTool());
            utilityCategory.AddTool(new HardwareInfoTool());
            utilityCategory.AddTool(new QuickCopyTool());
            utilityCategory.AddTool(new TimeSyncTool());
            
            // AI 助手工具
            utilityCategory.AddTool(new AiAssistantTool());

            // 生成二维码工具（放在最后）
            utilityCategory.AddTool(new QRCodeTool());

            toolManager.AddRootCategory(utilityCategory);
        }

    }
}
