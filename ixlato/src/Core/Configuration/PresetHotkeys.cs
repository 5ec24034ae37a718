/*
 * Supplies a fixed catalogue of common Windows keyboard shortcuts, each with a display name, a
 * description, a virtual-key code, modifier flags and a category label. GetAllPresetHotkeys builds
 * the catalogue. The category filter, the category list and the key lookup each rebuild it and
 * scan it in order, so their results follow the order of the list. Modifiers are bit flags
 * combined with OR; the inline key comments show Alt as 1, Ctrl as 2, Shift as 4 and Win as 8.
 */
using System.Collections.Generic;

namespace _ixlato.Core.Configuration
{
    /// <summary>
    /// 预设办公快捷键配置
    /// </summary>
    public static class PresetHotkeys
    {
        /// <summary>
        /// 获取所有预设办公快捷键
        /// </summary>
        public static List<PresetHotkeyItem> GetAllPresetHotkeys()
        {
            // Every call builds a new list with new items, so callers may reorder, filter or edit
            // the result without affecting later calls. Key codes are Windows virtual-key values,
            // where letters and digits use their uppercase ASCII codes, so 0x43 is C and 0x31 is
            // 1. Combined modifiers are unions of the flags: Ctrl+Shift is 2 | 4 = 6, Win+Shift is
            // 8 | 4 = 12 and Alt+Shift is 4 | 1 = 5. Display names repeat, so an entry is
            // identified by its key code and modifiers together, not by its name.
            List<PresetHotkeyItem> hotkeys = new List<PresetHotkeyItem>
            {
                // 基础编辑组合键
                new PresetHotkeyItem("复制", "复制选中的内容", 0x43, 2, "基础编辑"), // Ctrl+C
                new PresetHotkeyItem("粘贴", "粘贴剪贴板内容", 0x56, 2, "基础编辑"), // Ctrl+V
                new PresetHotkeyItem("剪切", "剪切选中的内容", 0x58, 2, "基础编辑"), // Ctrl+X
                new PresetHotkeyItem("撤销", "撤销上一步操作", 0x5A, 2, "基础编辑"), // Ctrl+Z
                new PresetHotkeyItem("重做", "重做撤销的操作", 0x59, 2, "基础编辑"), // Ctrl+Y
                new PresetHotkeyItem("全选", "选中所有内容", 0x41, 2, "基础编辑"), // Ctrl+A
                
                // 文件操作组合键
                new PresetHotkeyItem("保存", "保存当前文件", 0x53, 2, "文件操作"), // Ctrl+S
                new PresetHotkeyItem("打开", "打开文件", 0x4F, 2, "文件操作"), // Ctrl+O
                new PresetHotkeyItem("新建", "新建文件", 0x4E, 2, "文件操作"), // Ctrl+N
                new PresetHotkeyItem("打印", "打印当前内容", 0x50, 2, "文件操作"), // Ctrl+P
                
                // 查找与导航
                new PresetHotkeyItem("查找", "查找内容", 0x46, 2, "查找导航"), // Ctrl+F
                new PresetHotkeyItem("查找替换", "查找和替换", 0x48, 2, "查找导航"), // Ctrl+H
                new PresetHotkeyItem("刷新", "刷新当前页面", 0x52, 2, "查找导航"), // Ctrl+R
                
                // 窗口管理
                new PresetHotkeyItem("关闭窗口", "关闭当前窗口", 0x57, 2, "窗口管理"), // Ctrl+W
                new PresetHotkeyItem("新建标签页", "新建标签页", 0x54, 2, "窗口管理"), // Ctrl+T
                new PresetHotkeyItem("切换标签页", "切换到下一个标签页", 0x09, 2, "窗口管理"), // Ctrl+Tab
                new PresetHotkeyItem("反向切换标签页", "切换到上一个标签页", 0x09, 6, "窗口管理"), // Ctrl+Shift+Tab
                
                // 系统操作
                new PresetHotkeyItem("锁定屏幕", "锁定计算机屏幕", 0x4C, 8, "系统操作"), // Win+L
                new PresetHotkeyItem("显示桌面", "最小化所有窗口显示桌面", 0x44, 8, "系统操作"), // Win+D
                new PresetHotkeyItem("打开资源管理器", "打开文件资源管理器", 0x45, 8, "系统操作"), // Win+E
                new PresetHotkeyItem("打开运行对话框", "打开运行对话框", 0x52, 8, "系统操作"), // Win+R
                new PresetHotkeyItem("任务视图", "打开任务视图", 0x09, 8, "系统操作"), // Win+Tab
                new PresetHotkeyItem("区域截图", "选择屏幕区域进行截图", 0x53, 8 | 4, "系统操作"), // Win+Shift+S
                
                // 高级编辑
                new PresetHotkeyItem("复制格式", "复制文本格式", 0x43, 6, "高级编辑"), // Ctrl+Shift+C
                new PresetHotkeyItem("粘贴格式", "粘贴文本格式", 0x56, 6, "高级编辑"), // Ctrl+Shift+V
                new PresetHotkeyItem("重做操作", "重做撤销的操作", 0x5A, 6, "高级编辑"), // Ctrl+Shift+Z
                new PresetHotkeyItem("新建文件夹", "创建新文件夹", 0x4E, 6, "高级编辑"), // Ctrl+Shift+N
                new PresetHotkeyItem("另存为", "保存文件副本", 0x53, 6, "高级编辑"), // Ctrl+Shift+S
                new PresetHotkeyItem("恢复标签页", "重新打开关闭的标签页", 0x54, 6, "高级编辑"), // Ctrl+Shift+T
                new PresetHotkeyItem("打开检查器", "打开开发者工具", 0x49, 6, "高级编辑"), // Ctrl+Shift+I
                new PresetHotkeyItem("打开下载", "打开下载管理器", 0x4A, 6, "高级编辑"), // Ctrl+Shift+J
                new PresetHotkeyItem("打开控制台", "打开开发者控制台", 0x4B, 6, "高级编辑"), // Ctrl+Shift+K
                new PresetHotkeyItem("打开位置", "打开当前位置", 0x4C, 6, "高级编辑"), // Ctrl+Shift+L
                new PresetHotkeyItem("打开邮件", "打开邮件客户端", 0x4D, 6, "高级编辑"), // Ctrl+Shift+M
                new PresetHotkeyItem("打开书签", "打开书签管理器", 0x4F, 6, "高级编辑"), // Ctrl+Shift+O
                new PresetHotkeyItem("打开打印", "打开打印对话框", 0x50, 6, "高级编辑"), // Ctrl+Shift+P
                new PresetHotkeyItem("退出程序", "退出当前程序", 0x51, 6, "高级编辑"), // Ctrl+Shift+Q
                new PresetHotkeyItem("重新加载", "重新加载页面", 0x52, 6, "高级编辑"), // Ctrl+Shift+R
                new PresetHotkeyItem("查看源代码", "打开页面源代码", 0x55, 6, "高级编辑"), // Ctrl+Shift+U
                new PresetHotkeyItem("关闭窗口", "关闭当前窗口", 0x57, 6, "高级编辑"), // Ctrl+Shift+W
                new PresetHotkeyItem("剪切内容", "剪切选中内容", 0x58, 6, "高级编辑"), // Ctrl+Shift+X
                new PresetHotkeyItem("重做操作", "重做撤销的操作", 0x59, 6, "高级编辑"), // Ctrl+Shift+Y
                
                // Alt组合键
                new PresetHotkeyItem("关闭窗口", "关闭当前窗口", 0x73, 1, "Alt组合键"), // Alt+F4
                new PresetHotkeyItem("切换窗口", "在窗口间切换", 0x09, 1, "Alt组合键"), // Alt+Tab
                new PresetHotkeyItem("反向切换窗口", "反向切换窗口", 0x09, 4 | 1, "Alt组合键"), // Alt+Shift+Tab
                new PresetHotkeyItem("查看属性", "查看文件属性", 0x0D, 1, "Alt组合键"), // Alt+Enter
                new PresetHotkeyItem("窗口菜单", "打开窗口菜单", 0x20, 1, "Alt组合键"), // Alt+Space
                new PresetHotkeyItem("后退", "返回上一页", 0x25, 1, "Alt组合键"), // Alt+Left
                new PresetHotkeyItem("前进", "前进到下一页", 0x27, 1, "Alt组合键"), // Alt+Right
                new PresetHotkeyItem("向上一级", "返回上级目录", 0x26, 1, "Alt组合键"), // Alt+Up
                new PresetHotkeyItem("选择地址栏", "选择地址栏", 0x44, 1, "Alt组合键"), // Alt+D
                new PresetHotkeyItem("返回主页", "返回主页", 0x24, 1, "Alt组合键"), // Alt+Home
                
                // Shift组合键
                new PresetHotkeyItem("永久删除", "永久删除文件", 0x2E, 4, "Shift组合键"), // Shift+Delete
                new PresetHotkeyItem("右键菜单", "打开右键菜单", 0x79, 4, "Shift组合键"), // Shift+F10
                new PresetHotkeyItem("粘贴内容", "粘贴剪贴板内容", 0x2D, 4, "Shift组合键"), // Shift+Insert
                new PresetHotkeyItem("反向Tab", "反向Tab切换", 0x09, 4, "Shift组合键"), // Shift+Tab
                new PresetHotkeyItem("选择左侧", "选择左侧字符", 0x25, 4, "Shift组合键"), // Shift+Left
                new PresetHotkeyItem("选择右侧", "选择右侧字符", 0x27, 4, "Shift组合键"), // Shift+Right
                new PresetHotkeyItem("选择上一行", "选择上一行", 0x26, 4, "Shift组合键"), // Shift+Up
                new PresetHotkeyItem("选择下一行", "选择下一行", 0x28, 4, "Shift组合键"), // Shift+Down
                new PresetHotkeyItem("选择到行首", "选择到行首", 0x24, 4, "Shift组合键"), // Shift+Home
                new PresetHotkeyItem("选择到行尾", "选择到行尾", 0x23, 4, "Shift组合键"), // Shift+End
                
                // Windows组合键
                new PresetHotkeyItem("最小化所有窗口", "最小化所有窗口", 0x4D, 8, "Windows组合键"), // Win+M
                new PresetHotkeyItem("还原最小化窗口", "还原最小化的窗口", 0x4D, 8 | 4, "Windows组合键"), // Win+Shift+M
                new PresetHotkeyItem("创建虚拟桌面", "创建新的虚拟桌面", 0x44, 8 | 2, "Windows组合键"), // Win+Ctrl+D
                new PresetHotkeyItem("关闭虚拟桌面", "关闭当前虚拟桌面", 0x73, 8 | 2, "Windows组合键"), // Win+Ctrl+F4
                new PresetHotkeyItem("切换左侧桌面", "切换到左侧虚拟桌面", 0x25, 8 | 2, "Windows组合键"), // Win+Ctrl+Left
                new PresetHotkeyItem("切换右侧桌面", "切换到右侧虚拟桌面", 0x27, 8 | 2, "Windows组合键"), // Win+Ctrl+Right
                new PresetHotkeyItem("打开任务栏程序", "打开任务栏程序", 0x31, 8, "Windows组合键"), // Win+1-9
                new PresetHotkeyItem("管理员运行", "以管理员身份运行", 0x31, 8 | 4, "Windows组合键"), // Win+Shift+1-9
                new PresetHotkeyItem("切换程序窗口", "切换到程序最后窗口", 0x31, 8 | 2, "Windows组合键"), // Win+Ctrl+1-9
                new PresetHotkeyItem("打开跳转列表", "打开程序跳转列表", 0x31, 8 | 1, "Windows组合键"), // Win+Alt+1-9
                new PresetHotkeyItem("选择通知区域", "选择通知区域", 0x42, 8, "Windows组合键"), // Win+B
                new PresetHotkeyItem("打开Cortana", "打开Cortana助手", 0x43, 8, "Windows组合键"), // Win+C
                new PresetHotkeyItem("打开反馈中心", "打开反馈中心", 0x46, 8, "Windows组合键"), // Win+F
                new PresetHotkeyItem("打开游戏栏", "打开游戏栏", 0x47, 8, "Windows组合键"), // Win+G
                new PresetHotkeyItem("打开共享", "打开共享功能", 0x48, 8, "Windows组合键"), // Win+H
                new PresetHotkeyItem("打开设置", "打开系统设置", 0x49, 8, "Windows组合键"), // Win+I
                new PresetHotkeyItem("设置焦点提示", "设置焦点到提示", 0x4A, 8, "Windows组合键"), // Win+J
                new PresetHotkeyItem("打开连接", "打开连接功能", 0x4B, 8, "Windows组合键"), // Win+K
                new PresetHotkeyItem("锁定设备方向", "锁定设备方向", 0x4F, 8, "Windows组合键"), // Win+O
                new PresetHotkeyItem("选择显示模式", "选择演示显示模式", 0x50, 8, "Windows组合键"), // Win+P
                new PresetHotkeyItem("打开搜索", "打开搜索功能", 0x51, 8, "Windows组合键"), // Win+Q
                new PresetHotkeyItem("打开搜索", "打开搜索功能", 0x53, 8, "Windows组合键"), // Win+S
                new PresetHotkeyItem("循环任务栏", "循环浏览任务栏程序", 0x54, 8, "Windows组合键"), // Win+T
                new PresetHotkeyItem("轻松使用设置", "打开轻松使用设置", 0x55, 8, "Windows组合键"), // Win+U
                new PresetHotkeyItem("剪贴板历史", "打开剪贴板历史记录", 0x56, 8, "Windows组合键"), // Win+V
                new PresetHotkeyItem("Ink工作区", "打开Windows Ink工作区", 0x57, 8, "Windows组合键"), // Win+W
                new PresetHotkeyItem("快速链接菜单", "打开快速链接菜单", 0x58, 8, "Windows组合键"), // Win+X
                new PresetHotkeyItem("切换MR桌面", "在Windows Mixed Reality和桌面之间切换", 0x59, 8, "Windows组合键"), // Win+Y
                new PresetHotkeyItem("显示应用命令", "显示应用中的可用命令", 0x5A, 8, "Windows组合键"), // Win+Z
                new PresetHotkeyItem("临时查看桌面", "临时查看桌面", 0xBC, 8, "Windows组合键"), // Win+,
                new PresetHotkeyItem("表情符号面板", "打开表情符号面板", 0xBE, 8, "Windows组合键"), // Win+.
                new PresetHotkeyItem("IME重新转换", "开始IME重新转换", 0xBF, 8, "Windows组合键"), // Win+/
                new PresetHotkeyItem("放大镜放大", "放大镜放大", 0xBB, 8, "Windows组合键"), // Win++
                new PresetHotkeyItem("放大镜缩小", "放大镜缩小", 0xBD, 8, "Windows组合键"), // Win+-
                new PresetHotkeyItem("退出放大镜", "退出放大镜", 0x1B, 8, "Windows组合键") // Win+Esc
            };
            
            // Entries are grouped in category blocks, and GetAllCategories reports the categories
            // in the order these blocks appear.
            return hotkeys;
        }
        
        /// <summary>
        /// 按分类获取预设快捷键
        /// </summary>
        public static List<PresetHotkeyItem> GetPresetHotkeysByCategory(string category)
        {
            // Matching uses exact, case-sensitive string equality, so the argument must be one of
            // the Category labels used above. An unknown label or null gives an empty list, never
            // null.
            var allHotkeys = GetAllPresetHotkeys();
            var filteredHotkeys = new List<PresetHotkeyItem>();
            
            foreach (var hotkey in allHotkeys)
            {
                if (hotkey.Category == category)
                {
                    // Matching items keep their relative order from the full list.
                    filteredHotkeys.Add(hotkey);
                }
            }
            
            return filteredHotkeys;
        }
        
        /// <summary>
        /// 获取所有分类
        /// </summary>
        public static List<string> GetAllCategories()
        {
            // Builds a list of distinct labels in order of first appearance. For this catalogue
            // that is nine labels, starting with 基础编辑 and ending with Windows组合键.
            var allHotkeys = GetAllPresetHotkeys();
            var categories = new List<string>();
            
            foreach (var hotkey in allHotkeys)
            {
                // List.Contains scans the labels found so far, which keeps each label at the
                // position where it first appears.
                if (!categories.Contains(hotkey.Category))
                {
                    categories.Add(hotkey.Category);
                }
            }
            
            // The list is newly built on each call, so callers may sort or edit it freely.
            return categories;
        }
        
        /// <summary>
        /// 根据按键和修饰键查找预设快捷键
        /// </summary>
        public static PresetHotkeyItem FindPresetHotkey(int keyCode, int modifiers)
        {
            // Returns the first entry whose key code and modifier flags both match, or null when
            // none does, so callers must handle null.
            var allHotkeys = GetAllPresetHotkeys();
            
            foreach (var hotkey in allHotkeys)
            {
                // Modifiers are compared as a whole value, not as a subset. Searching for 0x09
                // with 6 finds the Ctrl+Shift+Tab entry, while 0x09 with 2 finds Ctrl+Tab, and
                // flags written in any other encoding find nothing.
                if (hotkey.KeyCode == keyCode && hotkey.Modifiers == modifiers)
                {
                    return hotkey;
                }
            }
            
            // Null means the combination is not in the catalogue; for example, key 0x41 with
            // modifiers 8 returns null.
            return null;
        }
        
        /// <summary>
        /// 预设快捷键项
        /// </summary>
        public class PresetHotkeyItem
        {
            /// <summary>
            /// 显示名称
            /// </summary>
            public string DisplayName { get; set; }
            
            /// <summary>
            /// 描述
            /// </summary>
            public string Description { get; set; }
            
            /// <summary>
            /// 按键代码
            /// </summary>
            public int KeyCode { get; set; }
            
            /// <summary>
            /// 修饰键
            /// </summary>
            public int Modifiers { get; set; }
            
            /// <summary>
            /// 分类
            /// </summary>
            public string Category { get; set; }
            
            /// <summary>
            /// Stores the five values unchanged, with no validation. The properties stay settable,
            /// so an item can be edited after construction; that affects only the list the caller
            /// received.
            /// </summary>
            public PresetHotkeyItem(string displayName, string description, int keyCode, int modifiers, string category)
            {
                DisplayName = displayName;
                Description = description;
                KeyCode = keyCode;
                Modifiers = modifiers;
                Category = category;
            }
        }
    }
}
