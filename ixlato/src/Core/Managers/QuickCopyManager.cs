/*
 * Keeps a set of text snippets and snippet groups, each bound to keyboard shortcuts, stores them
 * in an XML file in the app data directory, and acts on global key presses. A single, lazily
 * created instance owns a global keyboard hook whose KeyPressed event is handled by OnKeyPressed,
 * and the IsEnabled setter installs or removes that hook. Each add or update first checks the new
 * shortcuts against enabled ones, then SaveData rewrites the whole file. A copy shortcut sends
 * Ctrl+C and stores the resulting clipboard text in the item. A paste shortcut puts the snippet on
 * the clipboard, sends Ctrl+V, then puts the earlier clipboard text back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;
using System.IO;
using _ixlato.Core.Configuration;
using _ixlato.Core.Models;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 快捷复制管理器
    /// </summary>
    public class QuickCopyManager : IDisposable
    {
        #region 字段和属性
        
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the private constructor at most once,
        /// on the first read of Instance, so the data file is loaded at that moment.
        /// </summary>
        private static readonly Lazy<QuickCopyManager> _instance = new Lazy<QuickCopyManager>(() => new QuickCopyManager());
        public static QuickCopyManager Instance => _instance.Value;
        
        /// <summary>
        /// The Items and Groups getters return new lists holding these same objects, so editing a
        /// returned item changes live state without saving it.
        /// </summary>
        private readonly List<QuickCopyItem> _items;
        private readonly List<QuickCopyGroup> _groups;
        /// <summary>
        /// Created here but not installed until IsEnabled changes to true.
        /// </summary>
        private readonly GlobalKeyboardHook _keyboardHook;
        /// <summary>
        /// Fixed at construction, so every later load and save uses the same file.
        /// </summary>
        private readonly string _dataFilePath;
        /// <summary>
        /// Starts false even when the loaded file has shortcuts, so no key is handled until
        /// something sets IsEnabled to true.
        /// </summary>
        private bool _isEnabled = false;
        /// <summary>
        /// Guards Dispose so the hook is disposed at most once.
        /// </summary>
        private bool _disposed = false;
        
        #endregion
        
        #region 构造函数和初始化
        
        private QuickCopyManager()
        {
            _items = new List<QuickCopyItem>();
            _groups = new List<QuickCopyGroup>();
            _keyboardHook = new GlobalKeyboardHook();
            _dataFilePath = Path.Combine(AppPaths.DataDirectory, "QuickCopyData.xml");
            
            // The handler is subscribed before any InstallHook call, so it is already attached
            // when the hook first starts delivering keys.
            _keyboardHook.KeyPressed += OnKeyPressed;
            // The directory must exist before LoadData reads the file or SaveData creates it.
            AppPaths.EnsureDataDirectoryExists();
            // LoadData catches its own exceptions, so a missing or unreadable file leaves both
            // lists empty instead of failing the singleton's creation.
            LoadData();
        }
        
        #endregion
        
        #region 公共属性
        
        /// <summary>
        /// 是否启用快捷复制功能
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // Because of this comparison, setting the current value again does nothing, and
                // InstallHook or UninstallHook runs only on a real change.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    
                    // 根据状态安装或卸载钩子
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
        /// 获取所有快捷复制项
        /// </summary>
        public List<QuickCopyItem> Items => new List<QuickCopyItem>(_items);
        
        /// <summary>
        /// 获取所有快捷复制分组
        /// </summary>
        public List<QuickCopyGroup> Groups => new List<QuickCopyGroup>(_groups);
        
        #endregion
        
        #region 项管理方法
        
        /// <summary>
        /// 添加快捷复制项
        /// </summary>
        /// <param name="item">要添加的项</param>
        /// <returns>是否添加成功</returns>
        public bool AddItem(QuickCopyItem item)
        {
            // A null argument returns false instead of throwing, as in the other public mutators.
            if (item == null) return false;
            
            // 检查快捷键冲突
            if (item.CopyKeyCode != 0 && HasKeyConflict(item.CopyKeyCode, item.CopyModifiers, item.Id))
                return false;
            // A key code of 0 means no shortcut and skips the check. For example, a new copy
            // shortcut Ctrl+1 that matches an enabled item's paste shortcut makes the method
            // return false, and nothing is added or saved.
            if (item.PasteKeyCode != 0 && HasKeyConflict(item.PasteKeyCode, item.PasteModifiers, item.Id))
                return false;
            
            // The item is in the list before SyncGroupMembership and SaveData run, so both see it.
            _items.Add(item);
            item.LastModifiedTime = DateTime.Now;
            // Adds the item's Id to the group whose Id equals GroupId and removes it from every
            // other group's ItemIds.
            SyncGroupMembership(item);
            // Each mutation rewrites the whole file, not just the changed entry.
            SaveData();
            
            // 如果是第一个启用的项，启用快捷复制功能
            if (!IsEnabled && (item.CopyKeyCode != 0 || item.PasteKeyCode != 0))
            {
                // Turns the hook on whenever the new item has any shortcut, whatever the value of
                // the item's own IsEnabled.
                IsEnabled = true;
            }
            
            return true;
        }
        
        /// <summary>
        /// 更新快捷复制项
        /// </summary>
        /// <param name="item">要更新的项</param>
        /// <returns>是否更新成功</returns>
        public bool UpdateItem(QuickCopyItem item)
        {
            if (item == null) return false;
            
            // The stored object is updated field by field rather than replaced, so references
            // already handed out see the new values.
            var existingItem = _items.FirstOrDefault(i => i.Id == item.Id);
            if (existingItem == null) return false;
            
            // 检查快捷键冲突
            if (item.CopyKeyCode != 0 && HasKeyConflict(item.CopyKeyCode, item.CopyModifiers, item.Id))
                return false;
            // Passing the item's own Id excludes it from the check, so saving an item with its
            // current shortcut unchanged is not a conflict.
            if (item.PasteKeyCode != 0 && HasKeyConflict(item.PasteKeyCode, item.PasteModifiers, item.Id))
                return false;
            
            existingItem.Name = item.Name;
            existingItem.Content = item.Content;
            // A null ContentType falls back to "Text".
            existingItem.ContentType = item.ContentType ?? "Text";
            existingItem.CopyKeyCode = item.CopyKeyCode;
            existingItem.CopyModifiers = item.CopyModifiers;
            existingItem.PasteKeyCode = item.PasteKeyCode;
            existingItem.PasteModifiers = item.PasteModifiers;
            existingItem.GroupId = item.GroupId;
            existingItem.IsEnabled = item.IsEnabled;
            existingItem.LastModifiedTime = DateTime.Now;
            // If GroupId changed, the Id leaves the old group's ItemIds and joins the new group's
            // list.
            SyncGroupMembership(existingItem);
            
            // The manager's IsEnabled is left as it is here, unlike in AddItem and SetItemEnabled.
            SaveData();
            return true;
        }
        
        /// <summary>
        /// 删除快捷复制项
        /// </summary>
        /// <param name="itemId">项ID</param>
        /// <returns>是否删除成功</returns>
        public bool DeleteItem(string itemId)
        {
            // Ids are compared with ==, so a null itemId matches only an item whose Id is null.
            var item = _items.FirstOrDefault(i => i.Id == itemId);
            if (item == null) return false;
            
            // Only the item list changes. PasteGroup looks Ids up in _items, so any group Id left
            // without a matching item is skipped.
            _items.Remove(item);
            SaveData();
            return true;
        }
        
        /// <summary>
        /// 获取指定ID的项
        /// </summary>
        /// <param name="itemId">项ID</param>
        /// <returns>快捷复制项</returns>
        public QuickCopyItem GetItem(string itemId)
        {
            // Returns the live object, or null when no Id matches.
            return _items.FirstOrDefault(i => i.Id == itemId);
        }
        
        /// <summary>
        /// 设置项的启用状态
        /// </summary>
        /// <param name="itemId">项ID</param>
        /// <param name="enabled">是否启用</param>
        /// <returns>是否设置成功</returns>
        public bool SetItemEnabled(string itemId, bool enabled)
        {
            var item = _items.FirstOrDefault(i => i.Id == itemId);
            if (item == null) return false;
            
            // Disabling hides the item from key handling and conflict checks but keeps it in the
            // file.
            item.IsEnabled = enabled;
            item.LastModifiedTime = DateTime.Now;
            SaveData();
            
            // 如果启用项，确保快捷复制功能是启用的
            if (enabled && !IsEnabled)
            {
                // Enabling any item turns the hook on, even if that item has no shortcut.
                IsEnabled = true;
            }
            // 如果禁用项且没有任何启用的项，禁用快捷复制功能
            else if (!enabled && !_items.Any(i => i.IsEnabled) && !_groups.Any(g => g.IsEnabled))
            {
                // The hook stays on while any item or group is still enabled. For example,
                // disabling the last enabled item while one group is still enabled keeps IsEnabled
                // true.
                IsEnabled = false;
            }
            
            return true;
        }
        
        /// <summary>
        /// 使分组的ItemIds与项的GroupId保持一致
        /// </summary>
        private void SyncGroupMembership(QuickCopyItem item)
        {
            // Every group is visited, so one call both adds the Id to the matching group and
            // removes it from all others.
            foreach (var group in _groups)
            {
                // The Contains check keeps an Id from appearing twice in the same group.
                if (group.Id == item.GroupId && !group.ItemIds.Contains(item.Id))
                    group.ItemIds.Add(item.Id);
                else if (group.Id != item.GroupId)
                    group.ItemIds.Remove(item.Id);
            }
        }
        
        #endregion
        
        #region 分组管理方法
        
        /// <summary>
        /// 添加快捷复制分组
        /// </summary>
        /// <param name="group">要添加的分组</param>
        /// <returns>是否添加成功</returns>
        public bool AddGroup(QuickCopyGroup group)
        {
            // Only the group's paste shortcut is checked, because groups have no copy shortcut.
            if (group == null) return false;
            
            // 检查快捷键冲突
            if (group.PasteKeyCode != 0 && HasKeyConflict(group.PasteKeyCode, group.PasteModifiers, group.Id))
                return false;
            
            // The group's ItemIds are stored as given. Items' GroupId fields are not changed here.
            _groups.Add(group);
            group.LastModifiedTime = DateTime.Now;
            SaveData();
            
            // 如果是第一个启用的分组，启用快捷复制功能
            if (!IsEnabled && group.PasteKeyCode != 0)
            {
                // Turns the hook on whenever the new group has a paste shortcut, even if the group
                // itself is disabled.
                IsEnabled = true;
            }
            
            return true;
        }
        
        /// <summary>
        /// 更新快捷复制分组
        /// </summary>
        /// <param name="group">要更新的分组</param>
        /// <returns>是否更新成功</returns>
        public bool UpdateGroup(QuickCopyGroup group)
        {
            if (group == null) return false;
            
            var existingGroup = _groups.FirstOrDefault(g => g.Id == group.Id);
            if (existingGroup == null) return false;
            
            // 检查快捷键冲突
            if (group.PasteKeyCode != 0 && HasKeyConflict(group.PasteKeyCode, group.PasteModifiers, group.Id))
                return false;
            
            existingGroup.Name = group.Name;
            existingGroup.Description = group.Description;
            existingGroup.PasteKeyCode = group.PasteKeyCode;
            existingGroup.PasteModifiers = group.PasteModifiers;
            // Copying the list means later changes to the caller's list do not alter the stored
            // group.
            existingGroup.ItemIds = new List<string>(group.ItemIds);
            existingGroup.IsEnabled = group.IsEnabled;
            existingGroup.LastModifiedTime = DateTime.Now;
            
            SaveData();
            return true;
        }
        
        /// <summary>
        /// 删除快捷复制分组
        /// </summary>
        /// <param name="groupId">分组ID</param>
        /// <returns>是否删除成功</returns>
        public bool DeleteGroup(string groupId)
        {
            // Deleting a group also deletes its items, as the next steps show.
            var group = _groups.FirstOrDefault(g => g.Id == groupId);
            if (group == null) return false;
            
            // 删除分组内的所有项
            var itemsToRemove = _items.Where(i => i.GroupId == groupId).ToList();
            // ToList takes a snapshot first, because removing from _items while a lazy Where still
            // enumerates it would throw InvalidOperationException.
            foreach (var item in itemsToRemove)
            {
                // Items are chosen by their own GroupId, not by the group's ItemIds list.
                _items.Remove(item);
            }
            
            _groups.Remove(group);
            // The group and its items are written out in a single save.
            SaveData();
            return true;
        }
        
        /// <summary>
        /// 获取指定ID的分组
        /// </summary>
        /// <param name="groupId">分组ID</param>
        /// <returns>快捷复制分组</returns>
        public QuickCopyGroup GetGroup(string groupId)
        {
            return _groups.FirstOrDefault(g => g.Id == groupId);
        }
        
        /// <summary>
        /// 设置分组的启用状态
        /// </summary>
        /// <param name="groupId">分组ID</param>
        /// <param name="enabled">是否启用</param>
        /// <returns>是否设置成功</returns>
        public bool SetGroupEnabled(string groupId, bool enabled)
        {
            var group = _groups.FirstOrDefault(g => g.Id == groupId);
            if (group == null) return false;
            
            // Disabling a group also removes its paste shortcut from conflict checks.
            group.IsEnabled = enabled;
            group.LastModifiedTime = DateTime.Now;
            SaveData();
            
            // 如果启用分组，确保快捷复制功能是启用的
            if (enabled && !IsEnabled)
            {
                // Enabling a group turns the hook on, even if the group has no shortcut.
                IsEnabled = true;
            }
            // 如果禁用分组且没有任何启用的项或分组，禁用快捷复制功能
            else if (!enabled && !_items.Any(i => i.IsEnabled) && !_groups.Any(g => g.IsEnabled))
            {
                // Reached only when nothing at all is still enabled. For example, with every item
                // disabled, disabling the last enabled group uninstalls the hook.
                IsEnabled = false;
            }
            
            return true;
        }
        
        #endregion
        
        #region 快捷键冲突检测
        
        /// <summary>
        /// 检查快捷键是否冲突
        /// </summary>
        /// <param name="keyCode">键码</param>
        /// <param name="modifiers">修饰键</param>
        /// <param name="excludeId">排除的ID（用于编辑时检查）</param>
        /// <returns>是否冲突</returns>
        private bool HasKeyConflict(int keyCode, int modifiers, string excludeId = null)
        {
            // 检查项目的复制快捷键
            if (_items.Any(i => i.Id != excludeId && i.IsEnabled && 
                i.CopyKeyCode == keyCode && i.CopyModifiers == modifiers))
                return true;
            
            // 检查项目的粘贴快捷键
            if (_items.Any(i => i.Id != excludeId && i.IsEnabled && 
                i.PasteKeyCode == keyCode && i.PasteModifiers == modifiers))
                return true;
            
            // 检查分组的粘贴快捷键
            if (_groups.Any(g => g.Id != excludeId && g.IsEnabled && 
                g.PasteKeyCode == keyCode && g.PasteModifiers == modifiers))
                return true;
            
            // Reaching this line means no enabled item's copy or paste pair and no enabled group's
            // paste pair equals (keyCode, modifiers). Disabled entries never count. For example,
            // Ctrl+Q held only by a disabled item is free to reuse.
            return false;
        }
        
        #endregion
        
        #region 事件处理
        
        /// <summary>
        /// 处理按键按下事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">按键事件参数</param>
        private void OnKeyPressed(object sender, KeyPressedEventArgs e)
        {
            // Even while the hook is installed, events are ignored when the flag is false.
            if (!_isEnabled) return;
            
            // 检查是否是复制键
            var copyItem = _items.FirstOrDefault(i => i.IsEnabled && 
                i.CopyKeyCode == e.KeyCode && i.CopyModifiers == e.Modifiers);
            
            // Copy shortcuts are checked first, then item paste shortcuts, then group paste
            // shortcuts. Within each kind the first match in list order wins.
            if (copyItem != null)
            {
                try
                {
                    // 先模拟Ctrl+C
                    _keyboardHook.SimulateKeyPress((int)System.Windows.Forms.Keys.C, 2);
                    
                    // 等待剪贴板更新
                    Thread.Sleep(150);
                    
                    // 从剪贴板获取实际复制的内容并保存
                    // 只支持纯文本
                    if (System.Windows.Forms.Clipboard.ContainsText())
                    {
                        // Read after Ctrl+C (modifier value 2) and a 150 ms wait, giving the
                        // foreground app time to put its selection on the clipboard. Text already
                        // on the clipboard is read the same way.
                        string text = System.Windows.Forms.Clipboard.GetText();
                        if (!string.IsNullOrEmpty(text))
                        {
                            // Overwrites the item's stored snippet with the captured text, so the
                            // next paste shortcut for this item pastes it.
                            copyItem.Content = text;
                            copyItem.ContentType = "Text";
                            copyItem.LastModifiedTime = DateTime.Now;
                            SaveData();
                            LogManager.LogInfo($"快捷复制：已保存文本到 '{copyItem.Name}'");
                        }
                        else
                        {
                            // An empty string leaves the previous snippet unchanged.
                            LogManager.LogWarning($"快捷复制：剪贴板文本为空，未保存到 '{copyItem.Name}'");
                        }
                    }
                    else
                    {
                        LogManager.LogWarning($"快捷复制：剪贴板不包含文本，未保存到 '{copyItem.Name}'");
                    }
                }
                catch (Exception ex)
                {
                    // Clipboard access can throw, for example while another process holds the
                    // clipboard open. The error is logged and the item is left unchanged.
                    LogManager.LogError("快捷复制：复制并保存文本失败", ex);
                }
                
                // The event is marked handled whether or not the text was saved.
                e.Handled = true;
                return;
            }
            
            // 检查是否是项粘贴键
            var pasteItem = _items.FirstOrDefault(i => i.IsEnabled && 
                i.PasteKeyCode == e.KeyCode && i.PasteModifiers == e.Modifiers);
            
            if (pasteItem != null)
            {
                // 粘贴项目内容(纯文本)
                PasteFromClipboard(pasteItem.Content);
                // The item's Content is pasted as plain text. A null Content is pasted as an empty
                // string.
                e.Handled = true;
                return;
            }
            
            // 检查是否是分组粘贴键
            var pasteGroup = _groups.FirstOrDefault(g => g.IsEnabled && 
                g.PasteKeyCode == e.KeyCode && g.PasteModifiers == e.Modifiers);
            
            if (pasteGroup != null)
            {
                // 粘贴分组内容
                PasteGroup(pasteGroup);
                // Marks the event handled after a group match, the last kind of shortcut checked.
                e.Handled = true;
                return;
            }
        }
        
        #endregion
        
        #region 剪贴板操作
        
        /// <summary>
        /// 复制文本到剪贴板
        /// </summary>
        /// <param name="text">要复制的文本</param>
        private void CopyToClipboard(string text)
        {
            try
            {
                System.Windows.Forms.Clipboard.SetText(text);
                LogManager.LogInfo("快捷复制：已复制到剪贴板");
            }
            catch (Exception ex)
            {
                LogManager.LogError("复制到剪贴板失败", ex);
            }
        }
        
        /// <summary>
        /// 从剪贴板粘贴文本
        /// 
        /// 流程：
        /// 1. 保存原始剪贴板（文本）
        /// 2. 设置目标文本并模拟 Ctrl+V
        /// 3. 等待目标应用读取剪贴板
        /// 4. 恢复原始剪贴板（文本）
        /// </summary>
        /// <param name="text">要粘贴的文本</param>
        private void PasteFromClipboard(string text)
        {
            try
            {
                // 步骤1: 保存原始剪贴板状态（文本）
                string originalText = null;
                
                // The read has its own try, so a clipboard that cannot be read just means nothing
                // is restored later.
                try
                {
                    if (System.Windows.Forms.Clipboard.ContainsText())
                    {
                        // Only text is captured. Images or file lists on the clipboard are not
                        // saved.
                        originalText = System.Windows.Forms.Clipboard.GetText();
                    }
                }
                catch { }
                
                // 步骤2: 设置目标文本并模拟 Ctrl+V
                System.Windows.Forms.Clipboard.SetText(text ?? "");
                
                // 短暂延迟确保剪贴板更新
                Thread.Sleep(100);
                
                // Sends Ctrl+V (modifier value 2 is Ctrl) to the foreground window after the
                // clipboard holds the snippet text.
                _keyboardHook.SimulateKeyPress((int)System.Windows.Forms.Keys.V, 2);
                
                // 步骤3: 等待目标应用读取剪贴板
                Thread.Sleep(150);
                
                // 步骤4: 恢复原始剪贴板
                try
                {
                    // If the clipboard held no text, originalText stays null and the snippet
                    // remains on the clipboard after the paste.
                    if (originalText != null)
                    {
                        System.Windows.Forms.Clipboard.SetText(originalText);
                    }
                }
                catch { }
            }
            catch (Exception ex)
            {
                // Failures of SetText or the simulated Ctrl+V are logged here, so no exception
                // reaches OnKeyPressed.
                LogManager.LogError("从剪贴板粘贴失败", ex);
            }
        }
        
        /// <summary>
        /// 粘贴分组内容
        /// </summary>
        /// <param name="group">要粘贴的分组</param>
        private void PasteGroup(QuickCopyGroup group)
        {
            // Uses the same paste path as a single item, with the group's enabled items joined
            // into one text.
            try
            {
                // 获取分组内的所有项
                var groupItems = _items.Where(i => group.ItemIds.Contains(i.Id) && i.IsEnabled).ToList();
                
                // Items are taken in _items order, not ItemIds order, and disabled ones are
                // skipped. For example, ItemIds ["a","b","c"] with "b" disabled pastes a's
                // content, a newline, then c's content.
                if (groupItems.Count == 0)
                {
                    LogManager.LogWarning($"分组 '{group.Name}' 中没有可用的项");
                    // With no enabled items, nothing is put on the clipboard and no keys are sent.
                    return;
                }
                
                // 分组粘贴只支持纯文本，合并所有文本内容
                // 使用换行符连接多个文本项
                string textContent = string.Join(Environment.NewLine, 
                    groupItems.Select(i => i.Content ?? ""));
                
                // 粘贴文本内容
                PasteFromClipboard(textContent);
                // The logged count is the number of items joined, and it is logged even though
                // PasteFromClipboard logs its own failures and does not report them.
                LogManager.LogInfo($"分组粘贴：已粘贴分组 '{group.Name}' 中的 {groupItems.Count} 项文本内容");
            }
            catch (Exception ex)
            {
                // Logs a failure while collecting or joining the group's items.
                LogManager.LogError($"粘贴分组 '{group.Name}' 失败", ex);
            }
        }
        
        /// <summary>
        /// 将图片转换为Base64字符串
        /// </summary>
        /// <param name="image">要转换的图片</param>
        /// <returns>Base64字符串</returns>
        private string ImageToBase64(System.Drawing.Image image)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    byte[] imageBytes = ms.ToArray();
                    return Convert.ToBase64String(imageBytes);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("将图片转换为Base64字符串失败", ex);
                return null;
            }
        }
        
        /// <summary>
        /// 将Base64字符串转换为图片
        /// </summary>
        /// <param name="base64String">Base64字符串</param>
        /// <returns>图片</returns>
        private System.Drawing.Image Base64ToImage(string base64String)
        {
            try
            {
                byte[] imageBytes = Convert.FromBase64String(base64String);
                using (var ms = new MemoryStream(imageBytes))
                {
                    var image = System.Drawing.Image.FromStream(ms);
                    // 创建图片副本，避免流关闭后图片不可用
                    return new System.Drawing.Bitmap(image);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("将Base64字符串转换为图片失败", ex);
                return null;
            }
        }
        
        #endregion
        
        #region 数据持久化
        
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            // Any read or parse error is logged, and whatever is already in memory is kept.
            try
            {
                // A missing file is normal on first run and leaves both lists empty.
                if (!File.Exists(_dataFilePath)) return;
                
                var serializer = new XmlSerializer(typeof(QuickCopyData));
                using (var reader = new StreamReader(_dataFilePath))
                {
                    // The cast matches the serializer's type. Invalid XML throws and is handled by
                    // the catch below.
                    var data = (QuickCopyData)serializer.Deserialize(reader);
                    
                    // Both lists are replaced only after a successful parse, so a bad file never
                    // clears the current data.
                    if (data != null)
                    {
                        _items.Clear();
                        // The ?? guard covers an explicit null list, turning it into an empty one.
                        _items.AddRange(data.Items ?? new List<QuickCopyItem>());
                        
                        _groups.Clear();
                        _groups.AddRange(data.Groups ?? new List<QuickCopyGroup>());
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed load is only logged, and the next SaveData overwrites the file with the
                // in-memory lists.
                LogManager.LogError("加载快捷复制数据失败", ex);
            }
        }
        
        /// <summary>
        /// 保存数据
        /// </summary>
        private void SaveData()
        {
            try
            {
                // The live lists are serialized directly, with no copy made.
                var data = new QuickCopyData
                {
                    Items = _items,
                    Groups = _groups
                };
                
                var serializer = new XmlSerializer(typeof(QuickCopyData));
                // This StreamWriter constructor overwrites the file rather than appending, so the
                // file always holds the full current state.
                using (var writer = new StreamWriter(_dataFilePath))
                {
                    serializer.Serialize(writer, data);
                }
            }
            catch (Exception ex)
            {
                // A failed save is only logged. The in-memory change stays, and the file keeps its
                // older contents until a later save succeeds.
                LogManager.LogError("保存快捷复制数据失败", ex);
            }
        }
        
        #endregion
        
        #region 资源管理
        
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Disposes the hook through the shared Dispose(bool) path.
            Dispose(true);
            // Tells the runtime no finalizer needs to run for this instance.
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing">是否释放托管资源</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second call finds _disposed true and does nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        // The hook is disposed only on the explicit Dispose path (disposing true),
                        // and any error is logged instead of thrown.
                        _keyboardHook?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError("释放快捷复制管理器资源失败", ex);
                    }
                }
                
                // Set even if disposing the hook threw, so no retry happens.
                _disposed = true;
            }
        }
        
        #endregion
    }
    
    /// <summary>
    /// 快捷复制数据
    /// </summary>
    [Serializable]
    [XmlRoot("QuickCopyData")]
    public class QuickCopyData
    {
        /// <summary>
        /// 项列表
        /// </summary>
        [XmlArray("Items")]
        [XmlArrayItem("Item")]
        public List<QuickCopyItem> Items { get; set; }
        
        /// <summary>
        /// 分组列表
        /// </summary>
        [XmlArray("Groups")]
        [XmlArrayItem("Group")]
        public List<QuickCopyGroup> Groups { get; set; }
        
        /// <summary>
        /// XmlSerializer requires this public parameterless constructor.
        /// </summary>
        public QuickCopyData()
        {
            // Starting with empty lists means XML without an Items or Groups element still yields
            // empty lists, not null.
            Items = new List<QuickCopyItem>();
            Groups = new List<QuickCopyGroup>();
        }
    }
}
