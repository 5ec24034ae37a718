using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 快捷键冲突
    /// </summary>
    public class HotkeyConflict
    {
        public HotkeyConflictType Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// 快捷键冲突检测结果
    /// </summary>
    public class HotkeyConflictResult
    {
        public List<HotkeyConflict> Conflicts { get; } = new List<HotkeyConflict>();
        public bool HasConflict => Conflicts.Count > 0;
    }

    /// <summary>
    /// 快捷键冲突检测器
    /// </summary>
    public static class HotkeyConflictDetector
    {
        // 系统保留的组合键所在的预设分类
        private static readonly string[] SystemCategories = { "系统操作", "Windows组合键" };

        /// <summary>
        /// 检查触发键与现有绑定、系统快捷键和主窗口菜单快捷键的冲突
        /// </summary>
        /// <param name="originalBinding">正在编辑的绑定（新建时为null），不与自身冲突</param>
        public static HotkeyConflictResult CheckConflict(int keyCode, int modifiers, HotkeyBinding originalBinding, List<HotkeyBinding> existing)
        {
            var result = new HotkeyConflictResult();
            if (keyCode == 0)
                return result;

            foreach (var binding in existing ?? new List<HotkeyBinding>())
            {
                if (binding.Id != originalBinding?.Id && binding.TriggerKeyCode == keyCode && binding.Modifiers == modifiers)
                    result.Conflicts.Add(new HotkeyConflict { Type = HotkeyConflictType.ExistingBinding, Name = binding.Name, Description = binding.TriggerKeyDisplayText });
            }

            foreach (var preset in PresetHotkeys.GetAllPresetHotkeys())
            {
                if (SystemCategories.Contains(preset.Category) && preset.KeyCode == keyCode && preset.Modifiers == modifiers)
                    result.Conflicts.Add(new HotkeyConflict { Type = HotkeyConflictType.System, Name = preset.DisplayName, Description = preset.Description });
            }

            var menu = MainFormManager.GetMainForm()?.MainMenuStrip;
            if (menu != null)
            {
                foreach (var item in AllMenuItems(menu.Items))
                {
                    if (item.ShortcutKeys != Keys.None && ToKeyCode(item.ShortcutKeys) == keyCode && ToModifiers(item.ShortcutKeys) == modifiers)
                        result.Conflicts.Add(new HotkeyConflict { Type = HotkeyConflictType.ApplicationMenu, Name = item.Text.Replace("&", ""), Description = HotkeyDisplayHelper.GetKeyDisplayText(keyCode, modifiers) });
                }
            }

            return result;
        }

        private static IEnumerable<ToolStripMenuItem> AllMenuItems(ToolStripItemCollection items)
        {
            foreach (var item in items.OfType<ToolStripMenuItem>())
            {
                yield return item;
                foreach (var child in AllMenuItems(item.DropDownItems))
                    yield return child;
            }
        }

        private static int ToKeyCode(Keys keys)
        {
            return (int)(keys & Keys.KeyCode);
        }

        private static int ToModifiers(Keys keys)
        {
            return ((keys & Keys.Alt) != 0 ? 1 : 0) | ((keys & Keys.Control) != 0 ? 2 : 0) | ((keys & Keys.Shift) != 0 ? 4 : 0);
        }
    }
}
