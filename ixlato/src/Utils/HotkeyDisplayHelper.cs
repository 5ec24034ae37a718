using System.Collections.Generic;
using System.Windows.Forms;

namespace _ixlato.Utils
{
    /// <summary>
    /// 快捷键显示工具类
    /// </summary>
    public static class HotkeyDisplayHelper
    {
        // 修饰键常量
        private const int MOD_CONTROL = 0x0002;
        /// <summary>
        /// These are the RegisterHotKey modifier bit flags, so several can be combined with OR in
        /// the modifiers argument.
        /// </summary>
        private const int MOD_ALT = 0x0001;
        private const int MOD_SHIFT = 0x0004;
        private const int MOD_WIN = 0x0008;

        /// <summary>
        /// 获取快捷键显示文本
        /// </summary>
        public static string GetKeyDisplayText(int keyCode, int modifiers)
        {
            // A key code of 0 means no hotkey is assigned; the modifiers are ignored in that case.
            if (keyCode == 0)
                return "未设置";

            var parts = new List<string>();

            // 添加修饰键
            if ((modifiers & MOD_CONTROL) != 0)
                parts.Add("Ctrl");
            // Modifiers are always listed in the order Ctrl, Alt, Shift, Win, whatever order their
            // bits were set in, e.g. "Ctrl + Shift + F5".
            if ((modifiers & MOD_ALT) != 0)
                parts.Add("Alt");
            if ((modifiers & MOD_SHIFT) != 0)
                parts.Add("Shift");
            if ((modifiers & MOD_WIN) != 0)
                parts.Add("Win");

            // 添加主键
            string keyName = GetKeyName(keyCode);
            parts.Add(keyName);

            return string.Join(" + ", parts.ToArray());
        }

        /// <summary>
        /// 获取按键名称
        /// </summary>
        public static string GetKeyName(int keyCode)
        {
            // 先检查特殊键码
            switch (keyCode)
            {
                case 0x08: return "Backspace";
                case 0x09: return "Tab";
                case 0x0D: return "Enter";
                case 0x10: return "Shift";
                case 0x11: return "Ctrl";
                case 0x12: return "Alt";
                case 0x13: return "Pause";
                case 0x14: return "Caps Lock";
                case 0x1B: return "Esc";
                case 0x20: return "Space";
                case 0x21: return "Page Up";
                case 0x22: return "Page Down";
                case 0x23: return "End";
                case 0x24: return "Home";
                case 0x25: return "Left";
                case 0x26: return "Up";
                case 0x27: return "Right";
                case 0x28: return "Down";
                case 0x2D: return "Insert";
                case 0x2E: return "Delete";
                // The left and right Windows keys both display as "Win".
                case 0x5B: return "Win";
                case 0x5C: return "Win";
                case 0x5D: return "Menu";
                case 0x70: return "F1";
                case 0x71: return "F2";
                case 0x72: return "F3";
                case 0x73: return "F4";
                case 0x74: return "F5";
                case 0x75: return "F6";
                case 0x76: return "F7";
                case 0x77: return "F8";
                case 0x78: return "F9";
                case 0x79: return "F10";
                case 0x7A: return "F11";
                // The explicit cases are checked before the ranges below; none of them overlaps
                // those ranges.
                case 0x7B: return "F12";
            }
            
            // 字母键（A-Z: 0x41-0x5A）
            if (keyCode >= (int)Keys.A && keyCode <= (int)Keys.Z)
                return ((char)keyCode).ToString();

            // 数字键（0-9: 0x30-0x39）
            if (keyCode >= (int)Keys.D0 && keyCode <= (int)Keys.D9)
                return ((char)keyCode).ToString();

            // 数字小键盘（0x60-0x69）
            if (keyCode >= 0x60 && keyCode <= 0x69)
                return "Num" + (keyCode - 0x60).ToString();

            // 默认返回十六进制
            return "Key" + keyCode.ToString("X2");
        }
    }
}
