/*
 * Keeps the application's settings in one XML document held in memory and written to a file under
 * the Data directory, reached through one lazily created shared instance. The first access to
 * Instance runs the constructor, which loads the file or builds a default document and writes it
 * out when the file is absent or fails to load. Each setting is a Setting element with key and
 * value attributes, placed under a section element beneath the Configuration root, and every
 * getter and setter finds it with an XPath built from the section and key. Setters change only the
 * in-memory document; nothing reaches disk until SaveConfiguration is called.
 */
using System;
using System.IO;
using System.Xml;
using _ixlato.Core.Managers;

namespace _ixlato.Core.Configuration
{
    /// <summary>
    /// 应用程序统一配置映射
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the private constructor at most once, even when
        /// several threads read Instance first, so the file is read once per process and every
        /// caller shares one document.
        /// </summary>
        private static readonly Lazy<AppConfig> _instance = new Lazy<AppConfig>(() => new AppConfig());
        public static AppConfig Instance => _instance.Value;
        
        /// <summary>
        /// Fixed at construction, so loading and every later save use the same path.
        /// </summary>
        private readonly string _configFilePath;
        private XmlDocument _configDocument;
        
        private AppConfig()
        {
            _configFilePath = AppPaths.AppConfigFile;
            LoadConfiguration();
        }
        
        /// <summary>
        /// 加载配置文件
        /// </summary>
        private void LoadConfiguration()
        {
            // Any failure in Load, such as XML that does not parse, is logged and answered by
            // building the defaults. Because CreateDefaultConfiguration saves, the file that
            // failed to load is then overwritten on disk by the default document.
            try
            {
                _configDocument = new XmlDocument();
                
                if (File.Exists(_configFilePath))
                {
                    _configDocument.Load(_configFilePath);
                }
                else
                {
                    // 创建默认配置
                    CreateDefaultConfiguration();
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("加载应用程序配置失败", ex);
                CreateDefaultConfiguration();
            }
        }
        
        /// <summary>
        /// 创建默认配置
        /// </summary>
        private void CreateDefaultConfiguration()
        {
            // A new document is created here so the defaults never mix with whatever a failed Load
            // left behind.
            _configDocument = new XmlDocument();
            XmlDeclaration xmldecl = _configDocument.CreateXmlDeclaration("1.0", "utf-8", null);
            _configDocument.AppendChild(xmldecl);
            
            XmlElement root = _configDocument.CreateElement("Configuration");
            _configDocument.AppendChild(root);
            
            // 应用程序设置
            XmlElement appSettings = _configDocument.CreateElement("AppSettings");
            root.AppendChild(appSettings);
            
            // Values are stored as text and read back through GetInt and GetBool, so "1200"
            // becomes 1200 and "true" becomes true.
            AddSetting(appSettings, "WindowWidth", "1200");
            AddSetting(appSettings, "WindowHeight", "700");
            AddSetting(appSettings, "WindowState", "Normal");
            AddSetting(appSettings, "SplitterDistance", "280");
            AddSetting(appSettings, "RememberWindowPosition", "true");
            AddSetting(appSettings, "ShowToolTips", "true");
            AddSetting(appSettings, "AutoRefreshTools", "false");
            AddSetting(appSettings, "ConfirmBeforeExecute", "false");
            AddSetting(appSettings, "LogCleanupSizeMB", "1");
            AddSetting(appSettings, "CheckUpdateOnStartup", "true");
            // Empty values are real entries. GetString returns "" for them rather than its
            // default, while GetInt and GetBool fall back to their default because "" does not
            // parse.
            AddSetting(appSettings, "UpdateCheckUrl", "");
            AddSetting(appSettings, "AiApiBaseUrl", "");
            
            // UI设置
            XmlElement uiSettings = _configDocument.CreateElement("UISettings");
            root.AppendChild(uiSettings);
            
            AddSetting(uiSettings, "Theme", "Default");
            AddSetting(uiSettings, "FontSize", "9");
            AddSetting(uiSettings, "ShowStatusBar", "true");
            AddSetting(uiSettings, "ShowMenuBar", "true");
            
            // UI状态设置
            XmlElement stateSettings = _configDocument.CreateElement("StateSettings");
            root.AppendChild(stateSettings);
            
            AddSetting(stateSettings, "SelectedCategoryId", ""); // 选中的分类
            AddSetting(stateSettings, "SelectedToolName", ""); // 选中的工具
            AddSetting(stateSettings, "ExpandedCategories", ""); // 展开的分类
            AddSetting(stateSettings, "RememberUIState", "true"); // 是否记住状态
            
            // 常用工具设置
            XmlElement thirdPartyToolsSettings = _configDocument.CreateElement("ThirdPartyTools");
            root.AppendChild(thirdPartyToolsSettings);
            
            // Section and key names here must match the strings callers pass to GetString and
            // SetString exactly, because XPath comparisons are case-sensitive.
            AddSetting(thirdPartyToolsSettings, "Mode", "Cloud");
            AddSetting(thirdPartyToolsSettings, "CloudSourceUrl", "https://www.toolnav.example/cloud/yuan/fenlei.txt");
            AddSetting(thirdPartyToolsSettings, "EnableVersionCache", "true");
            AddSetting(thirdPartyToolsSettings, "DontRemindUpdate", "false");

            // 时间校准设置
            XmlElement timeSyncSettings = _configDocument.CreateElement("TimeSync");
            root.AppendChild(timeSyncSettings);
            
            AddSetting(timeSyncSettings, "SelectedServerId", "windows");
            AddSetting(timeSyncSettings, "UseCustomServer", "false");
            AddSetting(timeSyncSettings, "CustomServerHost", "");
            AddSetting(timeSyncSettings, "EnableScheduledSync", "false");
            AddSetting(timeSyncSettings, "EnableBackgroundSync", "false");
            AddSetting(timeSyncSettings, "SyncIntervalSeconds", "3600");
            
            // Writing the defaults at once means the file exists on the next start, so
            // LoadConfiguration takes the Load branch. A failed save is only logged, and the
            // defaults still serve the current run.
            SaveConfiguration();
        }
        
        /// <summary>
        /// 添加配置项
        /// </summary>
        private void AddSetting(XmlElement parent, string key, string value)
        {
            // Every setting has this one shape, a Setting element with key and value attributes,
            // which is exactly what the XPath in GetString and SetString selects.
            XmlElement setting = _configDocument.CreateElement("Setting");
            setting.SetAttribute("key", key);
            setting.SetAttribute("value", value);
            parent.AppendChild(setting);
        }
        
        /// <summary>
        /// 保存配置文件
        /// </summary>
        public void SaveConfiguration()
        {
            try
            {
                // Writes the whole document, including every pending change made through SetString
                // and its wrappers. An error such as a missing Data directory is logged and
                // swallowed, so the caller gets no signal and the in-memory values remain.
                _configDocument.Save(_configFilePath);
            }
            catch (Exception ex)
            {
                LogManager.LogError("保存应用程序配置失败", ex);
            }
        }
        
        /// <summary>
        /// 获取配置值
        /// </summary>
        public string GetString(string section, string key, string defaultValue = "")
        {
            try
            {
                // For section "AppSettings" and key "WindowWidth" this becomes
                // /Configuration/AppSettings/Setting[@key='WindowWidth']. If a key appears twice,
                // only the first match is used.
                string xpath = $"/Configuration/{section}/Setting[@key='{key}']";
                XmlNode node = _configDocument.SelectSingleNode(xpath);
                // The default covers a missing Setting or a Setting without a value attribute; an
                // empty value is returned as it is.
                return node?.Attributes["value"]?.Value ?? defaultValue;
            }
            catch (Exception ex)
            {
                LogManager.LogError($"获取配置值失败: {section}.{key}", ex);
                return defaultValue;
            }
        }
        
        /// <summary>
        /// 获取整数配置值
        /// </summary>
        public int GetInt(string section, string key, int defaultValue = 0)
        {
            // The default is passed down as text so that a missing key round-trips. With
            // defaultValue 5, GetString returns "5" and TryParse gives 5; text that does not
            // parse, such as "abc" or "", also yields 5.
            string value = GetString(section, key, defaultValue.ToString());
            return int.TryParse(value, out int result) ? result : defaultValue;
        }
        
        /// <summary>
        /// 获取布尔配置值
        /// </summary>
        public bool GetBool(string section, string key, bool defaultValue = false)
        {
            string value = GetString(section, key, defaultValue.ToString());
            // bool.TryParse ignores case, so the lowercase defaults written by
            // CreateDefaultConfiguration and the "True"/"False" written by SetBool both read back
            // correctly.
            return bool.TryParse(value, out bool result) ? result : defaultValue;
        }
        
        /// <summary>
        /// 设置配置值
        /// </summary>
        public void SetString(string section, string key, string value)
        {
            try
            {
                // Updates the value in place when the Setting exists; otherwise it appends a new
                // Setting, creating the section element first if needed. For example, the first
                // write of WindowLocationX, which the defaults lack, adds a new Setting to
                // AppSettings.
                string xpath = $"/Configuration/{section}/Setting[@key='{key}']";
                XmlNode node = _configDocument.SelectSingleNode(xpath);
                
                if (node != null)
                {
                    node.Attributes["value"].Value = value;
                }
                else
                {
                    // 节点不存在，创建新节点
                    XmlNode sectionNode = _configDocument.SelectSingleNode($"/Configuration/{section}");
                    if (sectionNode == null)
                    {
                        sectionNode = _configDocument.CreateElement(section);
                        // When the root is Configuration, as in the default document, the new
                        // section lands where the XPath above will find it on the next lookup.
                        _configDocument.DocumentElement.AppendChild(sectionNode);
                    }
                    AddSetting((XmlElement)sectionNode, key, value);
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and the change is dropped; in either case nothing is saved
                // here.
                LogManager.LogError($"设置配置值失败: {section}.{key}", ex);
            }
        }
        
        /// <summary>
        /// 设置整数配置值
        /// </summary>
        public void SetInt(string section, string key, int value)
        {
            SetString(section, key, value.ToString());
        }
        
        /// <summary>
        /// 设置布尔配置值
        /// </summary>
        public void SetBool(string section, string key, bool value)
        {
            // Writes "True" or "False", which GetBool reads back regardless of case.
            SetString(section, key, value.ToString());
        }
    }
}
