/*
 * Keeps the inactivity settings in one process-wide instance that is backed by an XML file in the
 * application data directory. The first read of Instance runs the constructor, which loads the
 * file; if the file is missing or unreadable, it writes a new one from the current property
 * values. The properties are plain in-memory values. Edits reach the disk only when
 * SaveConfiguration copies them into the retained XmlDocument and writes it, and
 * ReloadConfiguration reads the file back over them. ValidateConfiguration checks value ranges
 * without changing anything and collects its messages in a ConfigValidationResult.
 */
using System;
using System.IO;
using System.Xml;
using _ixlato.Core.Managers;

namespace _ixlato.Core.Configuration
{
    /// <summary>
    /// 无活动配置类
    /// </summary>
    public class InactivityConfig
    {
        /// <summary>
        /// The file holds a Settings element under the root, with one Setting child per key, for
        /// example &lt;Setting key="TimeoutMinutes" value="30" /&gt;.
        /// </summary>
        private const string CONFIG_FILE_NAME = "InactivityConfig.xml";
        private const string ROOT_ELEMENT = "InactivityConfig";
        private const string SETTINGS_ELEMENT = "Settings";
        private const string KEY_TIMEOUT_MINUTES = "TimeoutMinutes";
        private const string KEY_ACTION_TYPE = "ActionType";
        private const string KEY_FORCE_ACTION = "ForceAction";
        private const string KEY_CHECK_INTERVAL_SECONDS = "CheckIntervalSeconds";
        private const string KEY_SHOW_NOTIFICATION = "ShowNotification";
        private const string KEY_NOTIFICATION_MINUTES = "NotificationMinutes";
        private const string KEY_BACKGROUND_MODE = "BackgroundMode";

        /// <summary>
        /// _lock guards both the lazy creation of the instance and every load, save and reset.
        /// Monitor locks are reentrant on the same thread, so nested calls do not deadlock: the
        /// constructor saves while Instance holds the lock, and ResetToDefault calls
        /// SaveConfiguration.
        /// </summary>
        private static InactivityConfig _instance;
        private static readonly object _lock = new object();
        private readonly string _configFilePath;
        /// <summary>
        /// This is the in-memory copy of the file. Saves edit it in place, so Setting elements with
        /// keys this class does not know survive a save.
        /// </summary>
        private XmlDocument _configDocument;

        /// <summary>
        /// 获取单例实例
        /// </summary>
        public static InactivityConfig Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating an
                // instance.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new InactivityConfig();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 超时时间（分钟）
        /// </summary>
        public int TimeoutMinutes { get; set; } = 30;

        /// <summary>
        /// 动作类型
        /// </summary>
        public InactivityActionExecutor.InactivityActionType ActionType { get; set; } = InactivityActionExecutor.InactivityActionType.LockScreen;

        /// <summary>
        /// 强制执行（跳过确认）
        /// </summary>
        public bool ForceAction { get; set; } = false;

        /// <summary>
        /// 检查间隔（秒）
        /// </summary>
        public int CheckIntervalSeconds { get; set; } = 5;

        /// <summary>
        /// 显示倒计时通知
        /// </summary>
        public bool ShowNotification { get; set; } = true;

        /// <summary>
        /// 通知提前时间（分钟）
        /// </summary>
        public int NotificationMinutes { get; set; } = 60;

        /// <summary>
        /// 后台模式（最小化到托盘并在后台运行）
        /// </summary>
        public bool BackgroundMode { get; set; } = false;

        /// <summary>
        /// The property initializers have already run at this point, so the defaults are in place
        /// before loading overwrites them.
        /// </summary>
        private InactivityConfig()
        {
            _configFilePath = Path.Combine(AppPaths.DataDirectory, CONFIG_FILE_NAME);
            LoadConfiguration();
        }

        /// <summary>
        /// 保存配置
        /// </summary>
        public void SaveConfiguration()
        {
            try
            {
                lock (_lock)
                {
                    EnsureConfigDocument();
                    // The property values, not the XML, are the source of truth between saves;
                    // this copies them into the document before writing.
                    UpdateConfigValues();
                    _configDocument.Save(_configFilePath);
                    LogManager.LogInfo("无活动配置已保存");
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the method returns normally either way.
                LogManager.LogError("保存无活动配置失败", ex);
            }
        }

        /// <summary>
        /// 重新加载配置
        /// </summary>
        public void ReloadConfiguration()
        {
            try
            {
                lock (_lock)
                {
                    // Keys that are missing or cannot be parsed fall back to their defaults. If
                    // the Settings node itself is missing, the properties keep their current
                    // values.
                    LoadConfiguration();
                    LogManager.LogInfo("无活动配置已重新加载");
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("重新加载无活动配置失败", ex);
            }
        }

        /// <summary>
        /// 重置为默认配置
        /// </summary>
        public void ResetToDefault()
        {
            try
            {
                lock (_lock)
                {
                    // These literals repeat the property initializers and the defaults passed in
                    // LoadConfigValues. Keep all three in step when changing a default.
                    TimeoutMinutes = 30;
                    ActionType = InactivityActionExecutor.InactivityActionType.LockScreen;
                    ForceAction = false;
                    CheckIntervalSeconds = 5;
                    ShowNotification = true;
                    NotificationMinutes = 60;
                    BackgroundMode = false;
                    // The reset is saved immediately, so it survives a restart without a separate
                    // save.
                    SaveConfiguration();
                    LogManager.LogInfo("无活动配置已重置为默认值");
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("重置无活动配置失败", ex);
            }
        }

        /// <summary>
        /// 验证配置的有效性
        /// </summary>
        /// <returns>验证结果</returns>
        public ConfigValidationResult ValidateConfiguration()
        {
            var result = new ConfigValidationResult();

            try
            {
                // 验证超时时间
                if (TimeoutMinutes < 1 || TimeoutMinutes > 1440) // 1分钟到24小时
                {
                    result.AddError("超时时间必须在1-1440分钟之间");
                }

                // 验证检查间隔
                if (CheckIntervalSeconds < 1 || CheckIntervalSeconds > 300) // 1秒到5分钟
                {
                    result.AddError("检查间隔必须在1-300秒之间");
                }

                // 验证通知时间
                if (ShowNotification && (NotificationMinutes < 1 || NotificationMinutes >= TimeoutMinutes * 60))
                {
                    result.AddError("通知时间必须小于超时时间且大于0");
                }

                // 验证动作类型
                if (!Enum.IsDefined(typeof(InactivityActionExecutor.InactivityActionType), ActionType))
                {
                    result.AddError("无效的动作类型");
                }
        
            
                // The result is valid exactly when the error list is empty.
                result.IsValid = result.Errors.Count == 0;
            }
            catch (Exception ex)
            {
                // An unexpected exception becomes one more error, so the caller receives an
                // invalid result instead of a thrown exception.
                result.AddError($"配置验证失败：{ex.Message}");
                LogManager.LogError("配置验证失败", ex);
            }

            return result;
        }

        #region 私有方法

        private void LoadConfiguration()
        {
            try
            {
                // A fresh document is created on every load, so reloading discards unsaved edits
                // held in the previous document.
                _configDocument = new XmlDocument();
                
                if (File.Exists(_configFilePath))
                {
                    _configDocument.Load(_configFilePath);
                    LoadConfigValues();
                }
                else
                {
                    CreateDefaultConfiguration();
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("加载无活动配置失败", ex);
                // A file that cannot be parsed is overwritten with a default document built from
                // the current property values. On first construction these are the initializer
                // defaults; on a reload they are whatever is in memory.
                CreateDefaultConfiguration();
            }
        }

        private void CreateDefaultConfiguration()
        {
            try
            {
                _configDocument = new XmlDocument();
                
                // 创建XML声明
                var declaration = _configDocument.CreateXmlDeclaration("1.0", "utf-8", null);
                _configDocument.AppendChild(declaration);

                // 创建根元素
                var root = _configDocument.CreateElement(ROOT_ELEMENT);
                _configDocument.AppendChild(root);

                // 创建设置部分
                var settings = _configDocument.CreateElement(SETTINGS_ELEMENT);
                root.AppendChild(settings);

                // 添加默认设置
                AddSetting(settings, KEY_TIMEOUT_MINUTES, TimeoutMinutes.ToString());
                // ActionType is stored as its integer value, which is the form LoadConfigValues
                // parses back.
                AddSetting(settings, KEY_ACTION_TYPE, ((int)ActionType).ToString());
                AddSetting(settings, KEY_FORCE_ACTION, ForceAction.ToString());
                AddSetting(settings, KEY_CHECK_INTERVAL_SECONDS, CheckIntervalSeconds.ToString());
                AddSetting(settings, KEY_SHOW_NOTIFICATION, ShowNotification.ToString());
                AddSetting(settings, KEY_NOTIFICATION_MINUTES, NotificationMinutes.ToString());
                AddSetting(settings, KEY_BACKGROUND_MODE, BackgroundMode.ToString());

                // The new document is written at once. SaveConfiguration finds the document
                // already set, rewrites the same values into it and saves it.
                SaveConfiguration();
                LogManager.LogInfo("已创建默认无活动配置");
            }
            catch (Exception ex)
            {
                LogManager.LogError("创建默认无活动配置失败", ex);
            }
        }

        private void LoadConfigValues()
        {
            try
            {
                // The path is absolute from the document root, so a file whose root element has a
                // different name yields null, and no values are read.
                var settingsNode = _configDocument.SelectSingleNode($"/{ROOT_ELEMENT}/{SETTINGS_ELEMENT}");
                if (settingsNode != null)
                {
                    TimeoutMinutes = GetIntValue(settingsNode, KEY_TIMEOUT_MINUTES, 30);
                    // The integer is cast without a range check; ValidateConfiguration reports an
                    // undefined action.
                    ActionType = (InactivityActionExecutor.InactivityActionType)GetIntValue(settingsNode, KEY_ACTION_TYPE, (int)InactivityActionExecutor.InactivityActionType.LockScreen);
                    ForceAction = GetBoolValue(settingsNode, KEY_FORCE_ACTION, false);
                    CheckIntervalSeconds = GetIntValue(settingsNode, KEY_CHECK_INTERVAL_SECONDS, 5);
                    ShowNotification = GetBoolValue(settingsNode, KEY_SHOW_NOTIFICATION, true);
                    NotificationMinutes = GetIntValue(settingsNode, KEY_NOTIFICATION_MINUTES, 60);
                    BackgroundMode = GetBoolValue(settingsNode, KEY_BACKGROUND_MODE, false);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("加载配置值失败", ex);
            }
        }

        private void UpdateConfigValues()
        {
            try
            {
                // If the document has no Settings node, nothing is updated, and the file is saved
                // with its old content.
                var settingsNode = _configDocument.SelectSingleNode($"/{ROOT_ELEMENT}/{SETTINGS_ELEMENT}");
                if (settingsNode != null)
                {
                    SetValue(settingsNode, KEY_TIMEOUT_MINUTES, TimeoutMinutes.ToString());
                    SetValue(settingsNode, KEY_ACTION_TYPE, ((int)ActionType).ToString());
                    SetValue(settingsNode, KEY_FORCE_ACTION, ForceAction.ToString());
                    SetValue(settingsNode, KEY_CHECK_INTERVAL_SECONDS, CheckIntervalSeconds.ToString());
                    SetValue(settingsNode, KEY_SHOW_NOTIFICATION, ShowNotification.ToString());
                    SetValue(settingsNode, KEY_NOTIFICATION_MINUTES, NotificationMinutes.ToString());
                    SetValue(settingsNode, KEY_BACKGROUND_MODE, BackgroundMode.ToString());
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("更新配置值失败", ex);
            }
        }

        private void EnsureConfigDocument()
        {
            // Only a null document triggers the defaults; a loaded document that lacks a Settings
            // node is not rebuilt.
            if (_configDocument == null)
            {
                CreateDefaultConfiguration();
            }
        }

        private void AddSetting(XmlElement parent, string key, string value)
        {
            // The new element is appended after any existing Setting elements. Lookups take the
            // first match in document order, so a duplicated key resolves to the earliest element.
            var element = _configDocument.CreateElement("Setting");
            element.SetAttribute("key", key);
            element.SetAttribute("value", value);
            parent.AppendChild(element);
        }

        private bool GetBoolValue(XmlNode parent, string key, bool defaultValue)
        {
            // This relative path matches a Setting child whose key attribute equals key. Every
            // caller passes one of the class constants.
            var node = parent.SelectSingleNode($"Setting[@key='{key}']");
            if (node?.Attributes["value"]?.Value != null)
            {
                // bool.TryParse ignores case, so both "True" (as written by ToString) and "true"
                // load. Any other text, such as "yes", returns defaultValue.
                return bool.TryParse(node.Attributes["value"].Value, out bool result) ? result : defaultValue;
            }
            return defaultValue;
        }

        private int GetIntValue(XmlNode parent, string key, int defaultValue)
        {
            var node = parent.SelectSingleNode($"Setting[@key='{key}']");
            if (node?.Attributes["value"]?.Value != null)
            {
                // Example: "45" gives 45, while "45.5", "abc" or a number beyond the int range
                // gives defaultValue. A missing element or value attribute also gives
                // defaultValue.
                return int.TryParse(node.Attributes["value"].Value, out int result) ? result : defaultValue;
            }
            return defaultValue;
        }

        private void SetValue(XmlNode parent, string key, string value)
        {
            var node = parent.SelectSingleNode($"Setting[@key='{key}']");
            // An existing key is updated in place; otherwise a new Setting is appended, which
            // needs parent to be an element.
            if (node != null)
            {
                node.Attributes["value"].Value = value;
            }
            else
            {
                AddSetting((XmlElement)parent, key, value);
            }
        }

        #endregion
    }

    /// <summary>
    /// 配置验证结果
    /// </summary>
    public class ConfigValidationResult
    {
        /// <summary>
        /// 是否验证通过
        /// </summary>
        public bool IsValid { get; set; } = true;

        /// <summary>
        /// 错误信息列表
        /// </summary>
        public System.Collections.Generic.List<string> Errors { get; } = new System.Collections.Generic.List<string>();

        /// <summary>
        /// 添加错误信息
        /// </summary>
        /// <param name="error">错误信息</param>
        public void AddError(string error)
        {
            Errors.Add(error);
            // Any single error makes the result invalid.
            IsValid = false;
        }

        /// <summary>
        /// 获取所有错误信息
        /// </summary>
        /// <returns>错误信息字符串</returns>
        public string GetErrorMessage()
        {
            // Messages are joined with "; ", so two errors A and B give "A; B".
            return string.Join("; ", Errors);
        }
    }
}
