using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using _ixlato.Core.Configuration;
using _ixlato.Core.Models;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 全局快捷键管理器
    /// </summary>
    public class GlobalHotkeyManager : IDisposable
    {
        /// <summary>
        /// 获取单例实例
        /// </summary>
        public static GlobalHotkeyManager Instance => _instance.Value;
        
        /// <summary>
        /// 快捷键绑定列表
        /// </summary>
        private readonly List<HotkeyBinding> _hotkeyBindings;
        
        /// <summary>
        /// 全局键盘钩子
        /// </summary>
        private readonly GlobalKeyboardHook _keyboardHook;
        
        /// <summary>
        /// 数据文件路径
        /// </summary>
        private readonly string _dataFilePath;
        
        /// <summary>
        /// 快捷键被按下事件
        /// </summary>
        public event EventHandler<HotkeyTriggeredEventArgs> HotkeyTriggered;
        
        /// <summary>
        /// 是否已启用
        /// </summary>
        private bool _isEnabled = false;
        
        /// <summary>
        /// 是否已释放资源
        /// </summary>
        private bool _disposed = false;
        
        /// <summary>
        /// 私有构造函数（单例模式）
        /// </summary>
        private GlobalHotkeyManager()
        {
            _hotkeyBindings = new List<HotkeyBinding>();
            _keyboardHook = new GlobalKeyboardHook();
            // The file lives under the application directory, e.g.
            // BaseDirectory\Data\HotkeyBindings.xml, so that directory must be writable for saves
            // to persist.
            _dataFilePath = AppPaths.HotkeyBindingsFile;
            
            // 订阅钩子事件
            _keyboardHook.KeyPressed += OnKeyPressed;
            
            // 确保目录存在
            string directory = Path.GetDirectoryName(_dataFilePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            
            // 加载保存的绑定
            LoadHotkeyBindings();
        }

        /// <summary>
        /// 是否已启用
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // Install and uninstall run only on a real state change, so repeated assignments
                // of the same value never install the hook twice.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    if (_isEnabled)
                    {
                        _keyboardHook.InstallHook();
                    }
                    else
                    {
                        _keyboardHook.UninstallHook();
                    }
                }
            }
        }
        
        /// <summary>
        /// 获取所有快捷键绑定
        /// </summary>
        public List<HotkeyBinding> HotkeyBindings => new List<HotkeyBinding>(_hotkeyBindings);
        
        /// <summary>
        /// 初始化并启用快捷键
        /// </summary>
        public void InitializeAndEnable()
        {
            // Only a non-empty list turns the hook on; with zero bindings the manager stays
            // disabled, even though some may later be added through AddHotkeyBinding, which
            // enables it itself.
            if (_hotkeyBindings.Count > 0)
            {
                IsEnabled = true;
            }
        }
        
        /// <summary>
        /// 添加快捷键绑定
        /// </summary>
        public bool AddHotkeyBinding(HotkeyBinding binding)
        {
            if (binding == null) return false;
            
            // 检查是否已存在相同的绑定
            if (!binding.ForceUse)
            {
                // A duplicate is the same trigger key plus exactly the same modifier set; the same
                // key with different modifiers counts as a distinct binding. ForceUse skips this
                // check and allows duplicates.
                bool exists = _hotkeyBindings.Any(h => 
                    h.TriggerKeyCode == binding.TriggerKeyCode && 
                    h.Modifiers == binding.Modifiers);
                    
                if (exists)
                {
                    return false;
                }
            }
            
            // 添加新绑定
            _hotkeyBindings.Add(binding);
            // The timestamp is set after the binding is added but before the save, so it is
            // persisted.
            binding.LastModifiedTime = DateTime.Now;
            
            // 保存更改
            bool saved = SaveHotkeyBindings();
            
            // 如果管理器未启用但有绑定，自动启用
            if (!IsEnabled)
            {
                IsEnabled = true;
            }
            
            return saved;
        }
        
        /// <summary>
        /// 更新快捷键绑定
        /// </summary>
        public bool UpdateHotkeyBinding(HotkeyBinding binding)
        {
            if (binding == null) return false;
            
            // Matching is by Id only; the passed object is copied field by field into the stored
            // one, so callers may pass a detached copy.
            var existingBinding = _hotkeyBindings.FirstOrDefault(h => h.Id == binding.Id);
            if (existingBinding == null) return false;
            
            // 检查是否与其他绑定冲突
            if (!binding.ForceUse)
            {
                // The binding being edited is excluded by Id, so saving it unchanged does not
                // count as a conflict with itself.
                var conflictBinding = _hotkeyBindings.FirstOrDefault(h => 
                    h.Id != binding.Id && 
                    h.TriggerKeyCode == binding.TriggerKeyCode && 
                    h.Modifiers == binding.Modifiers);
                    
                if (conflictBinding != null)
                {
                    return false;
                }
            }
            
            // 更新绑定
            existingBinding.Name = binding.Name;
            existingBinding.TriggerKeyCode = binding.TriggerKeyCode;
            existingBinding.Modifiers = binding.Modifiers;
            existingBinding.TargetKeyCode = binding.TargetKeyCode;
            existingBinding.TargetModifiers = binding.TargetModifiers;
            existingBinding.BindingType = binding.BindingType;
            existingBinding.TextContent = binding.TextContent;
            existingBinding.IsEnabled = binding.IsEnabled;
            existingBinding.ForceUse = binding.ForceUse;
            existingBinding.LastModifiedTime = DateTime.Now;
            
            // 保存更改
            bool saved = SaveHotkeyBindings();
            
            // 启用的绑定需要管理器启用
            if (existingBinding.IsEnabled && !IsEnabled)
            {
                IsEnabled = true;
            }
            
            return saved;
        }
        
        /// <summary>
        /// 移除快捷键绑定
        /// </summary>
        public bool RemoveHotkeyBinding(string id)
        {
            var binding = _hotkeyBindings.FirstOrDefault(h => h.Id == id);
            if (binding == null) return false;
            
            _hotkeyBindings.Remove(binding);
            
            // 保存更改
            bool saved = SaveHotkeyBindings();
            
            // 如果没有启用的绑定了，禁用管理器
            if (!_hotkeyBindings.Any(h => h.IsEnabled))
            {
                IsEnabled = false;
            }

            return saved;
        }
        
        /// <summary>
        /// 启用或禁用快捷键绑定
        /// </summary>
        public bool SetHotkeyBindingEnabled(string id, bool enabled)
        {
            var binding = _hotkeyBindings.FirstOrDefault(h => h.Id == id);
            if (binding == null) return false;
            
            binding.IsEnabled = enabled;
            binding.LastModifiedTime = DateTime.Now;
            
            // 保存更改
            bool saved = SaveHotkeyBindings();
            
            // 更新管理器状态
            if (enabled && !IsEnabled)
            {
                IsEnabled = true;
            }
            else if (!enabled && !_hotkeyBindings.Any(h => h.IsEnabled))
            {
                IsEnabled = false;
            }

            return saved;
        }
        
        /// <summary>
        /// 处理按键事件
        /// </summary>
        private void OnKeyPressed(object sender, KeyPressedEventArgs e)
        {
            // The hook can still raise events between a disable and its uninstall, so the
            // manager's own flag is checked first and nothing fires while disabled.
            if (!_isEnabled) return;
            
            // 查找匹配的快捷键绑定
            var binding = _hotkeyBindings.FirstOrDefault(h => 
                h.IsEnabled && 
                h.TriggerKeyCode == e.KeyCode && 
                h.Modifiers == e.Modifiers);
            
            if (binding != null)
            {
                // 触发事件
                var args = new HotkeyTriggeredEventArgs(binding);
                // Subscribers are notified before the target action runs, so a handler sees the
                // binding before its text or key is sent.
                HotkeyTriggered?.Invoke(this, args);
                
                // 执行目标操作
                if (binding.IsTextBinding)
                {
                    // 输入文本内容
                    if (!string.IsNullOrEmpty(binding.TextContent))
                    {
                        _keyboardHook.SimulateTextInput(binding.TextContent);
                    }
                }
                else
                {
                    // 模拟按键
                    _keyboardHook.SimulateKeyPress(binding.TargetKeyCode, binding.TargetModifiers);
                }
                
                // 阻止原始按键事件
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// 加载快捷键绑定
        /// </summary>
        private void LoadHotkeyBindings()
        {
            try
            {
                // A missing file leaves the list empty. Any read or parse error is only written to
                // debug output, and the manager starts with whatever the list already held.
                if (File.Exists(_dataFilePath))
                {
                    var serializer = new XmlSerializer(typeof(List<HotkeyBinding>));
                    
                    using (FileStream stream = new FileStream(_dataFilePath, FileMode.Open, FileAccess.Read))
                    {
                        var bindings = (List<HotkeyBinding>)serializer.Deserialize(stream);
                        // The current list is replaced only after a complete successful
                        // deserialization.
                        if (bindings != null)
                        {
                            _hotkeyBindings.Clear();
                            _hotkeyBindings.AddRange(bindings);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("加载快捷键绑定失败：" + ex.Message);
            }
        }
        
        /// <summary>
        /// 保存快捷键绑定，失败时返回false
        /// </summary>
        private bool SaveHotkeyBindings()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(List<HotkeyBinding>));
                
                // FileMode.Create truncates the existing file first. If serialization fails
                // partway, the file may be left incomplete, and the caller is told by false.
                using (FileStream stream = new FileStream(_dataFilePath, FileMode.Create))
                {
                    serializer.Serialize(stream, _hotkeyBindings);
                }
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("保存快捷键绑定失败：" + ex.Message);
                return false;
            }
        }
        
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// 释放资源（受保护方法）
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // 释放托管资源
                    try
                    {
                        // A failure while disposing the hook is logged and swallowed so that
                        // _disposed is still set and Dispose stays idempotent.
                        _keyboardHook?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError("释放全局快捷键管理器资源失败", ex);
                    }
                }
                
                _disposed = true;
            }
        }
        
        // 单例实现
        private static readonly Lazy<GlobalHotkeyManager> _instance = 
            new Lazy<GlobalHotkeyManager>(() => new GlobalHotkeyManager(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
    }
}
