using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using _ixlato.UI.Forms;
using System.IO;
using System.Linq;
using _ixlato.Core.Configuration;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.Tools.UtilityTools;
using Xunit;

namespace ixlato.Tests
{
    public class HotkeyTests
    {
        /// <summary>在 X 显示上按键（xdotool）</summary>
        internal static void PressKeys(string keys)
        {
            // Keys are sent 30 ms apart. Waiting for exit ensures they have all been sent before
            // this returns.
            using (var p = Process.Start(new ProcessStartInfo("xdotool", "key --delay 30 " + keys) { UseShellExecute = false }))
                p.WaitForExit();
        }

        /// <summary>窗体收到一个按键（像 KeyPreview 的窗体一样先经过窗体的 KeyDown）</summary>
        private static void KeyDown(Form form, Keys keys) =>
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyEventArgs(keys) });


        [Fact]
        public void TextBindingTypesItsTextOnItsTriggerOnly()
        {
            var binding = new HotkeyBinding { Name = "问候", TriggerKeyCode = 0x54, Modifiers = 2 | 1, BindingType = HotkeyBinding.BindingTypes.TextBinding, TextContent = "hello" };
            UiThread.Run(() => Assert.True(GlobalHotkeyManager.Instance.AddHotkeyBinding(binding)));
            try
            {
                Assert.Contains("hello", File.ReadAllText(AppPaths.HotkeyBindingsFile));
                var typed = StubEnvironment.CommandsDuring(() =>
                {
                    // ctrl+t lacks a modifier of the binding and must type nothing. Only
                    // ctrl+alt+t may type.
                    PressKeys("ctrl+t");
                    PressKeys("ctrl+alt+t");
                    StubEnvironment.WaitFor(() => StubEnvironment.Commands().LastOrDefault()?.StartsWith("SendInput") == true, 5000);
                });
                // A single entry shows that the first key press triggered nothing.
                Assert.Equal(new[] { "SendInput hello" }, typed);

                // 后台模式下关闭快捷键窗口，快捷键仍然有效
                ToolExecutionResult result = null;
                // Execute blocks until the tool window closes, so it is posted.
                UiThread.Post(() => result = new HotkeyTool().Execute());
                HotkeyManagerForm window = null;
                Assert.True(StubEnvironment.WaitFor(() => (window = UiThread.Run(() => Application.OpenForms.OfType<HotkeyManagerForm>().FirstOrDefault())) != null));
                UiThread.Run(() =>
                {
                    // Background mode is checked before the close, so closing leaves the hotkeys
                    // registered.
                    PrivateField.Get<CheckBox>(window, "_enableBackgroundCheckBox").Checked = true;
                    window.Close();
                });
                Assert.True(StubEnvironment.WaitFor(() => result != null));
                typed = StubEnvironment.CommandsDuring(() =>
                {
                    PressKeys("ctrl+alt+t");
                    StubEnvironment.WaitFor(() => StubEnvironment.Commands().LastOrDefault()?.StartsWith("SendInput") == true, 5000);
                });
                Assert.Equal(new[] { "SendInput hello" }, typed);

                // 全部禁用后管理器停用；更新时启用的绑定让它重新启用
                var manager = GlobalHotkeyManager.Instance;
                // Disabling the only binding leaves nothing enabled, which turns the whole manager
                // off.
                UiThread.Run(() => manager.SetHotkeyBindingEnabled(binding.Id, false));
                Assert.False(manager.IsEnabled);
                // A fresh object with the same Id replaces the disabled binding.
                var enabled = new HotkeyBinding { Id = binding.Id, Name = binding.Name, TriggerKeyCode = 0x54, Modifiers = 2 | 1, BindingType = HotkeyBinding.BindingTypes.TextBinding, TextContent = "hello" };
                Assert.True(UiThread.Run(() => manager.UpdateHotkeyBinding(enabled)));
                Assert.True(manager.IsEnabled);

                // 保存失败时（数据文件的位置被目录占着）报告失败
                File.Delete(AppPaths.HotkeyBindingsFile);
                // A directory at the data file's path makes the save fail.
                Directory.CreateDirectory(AppPaths.HotkeyBindingsFile);
                try
                {
                    Assert.False(UiThread.Run(() => manager.UpdateHotkeyBinding(enabled)));
                }
                finally
                {
                    // Removed so that later saves can write the file again.
                    Directory.Delete(AppPaths.HotkeyBindingsFile);
                }
            }
            finally
            {
                UiThread.Run(() => GlobalHotkeyManager.Instance.RemoveHotkeyBinding(binding.Id));
                // The tool window saved the background setting, which would otherwise carry into
                // later tests.
                File.Delete(AppPaths.HotkeySettingsFile);
            }
        }
    
        [Fact]
        public void ConflictsNameExistingBindingsSystemCombinationsAndMenuShortcuts()
        {
            var existing = new HotkeyBinding { Name = "已有", TriggerKeyCode = 0x54, Modifiers = 3 };
            var result = HotkeyConflictDetector.CheckConflict(0x54, 3, null, new List<HotkeyBinding> { existing });
            Assert.Equal(HotkeyConflictType.ExistingBinding, Assert.Single(result.Conflicts).Type);
            // The binding being edited is passed as the one to ignore, so matching itself is no
            // conflict.
            Assert.False(HotkeyConflictDetector.CheckConflict(0x54, 3, existing, new List<HotkeyBinding> { existing }).HasConflict);

            // Modifier 8 with 0x4C is the lock-screen system combination.
            var system = Assert.Single(HotkeyConflictDetector.CheckConflict(0x4C, 8, null, new List<HotkeyBinding>()).Conflicts);
            Assert.Equal(HotkeyConflictType.System, system.Type);
            Assert.Equal("锁定屏幕", system.Name);
            Assert.False(HotkeyConflictDetector.CheckConflict(0x43, 2, null, new List<HotkeyBinding>()).HasConflict);

            // 主窗口菜单的快捷键（关于：F1）
            var main = UiThread.Run(() => { var form = new _ixlato.Form1(); form.Show(); return form; });
            try
            {
                // The cache is cleared so the detector reads the menus of the main form just
                // shown.
                MainFormManager.ClearCache();
                var menu = Assert.Single(UiThread.Run(() => HotkeyConflictDetector.CheckConflict(0x70, 0, null, new List<HotkeyBinding>())).Conflicts);
                Assert.Equal((HotkeyConflictType.ApplicationMenu, "关于(A)..."), (menu.Type, menu.Name));
            }
            finally
            {
                UiThread.Run(main.Dispose);
                // Cleared again so later checks do not look at the disposed form.
                MainFormManager.ClearCache();
            }
        }

        [Fact]
        public void EditDialogStaysOpenOnInvalidInputAndKeepsAPresetTarget()
        {
            var driver = new DialogDriver<HotkeyEditDialog>(() => new HotkeyEditDialog());
            // A new dialog with nothing entered must be rejected.
            driver.Click("_okButton");
            Assert.True(DialogDriver<HotkeyEditDialog>.CloseWindow("输入错误"));
            Assert.True(UiThread.Run(() => driver.Dialog.Visible));
            driver.Close();

            var binding = new HotkeyBinding { Name = "复制", TriggerKeyCode = 0x70, Modifiers = 0, TargetKeyCode = 0x43, TargetModifiers = 2 };
            var edit = new DialogDriver<HotkeyEditDialog>(() => new HotkeyEditDialog(binding));
            edit.Click("_okButton");
            Assert.Equal(DialogResult.OK, edit.WaitClosed());
            Assert.Equal(0x43, edit.Dialog.HotkeyBinding.TargetKeyCode);
            // Confirming an existing binding keeps its Id and its preset target.
            Assert.Equal(binding.Id, edit.Dialog.HotkeyBinding.Id);

            // 选了预设、切到手动捕获另一个键、再切回预设：目标是下拉框中的预设
            var mixed = new DialogDriver<HotkeyEditDialog>(() => new HotkeyEditDialog());
            var preset = UiThread.Run(() =>
            {
                mixed.Field<TextBox>("_nameTextBox").Text = "切换";
                // Capture mode is entered first, so the KeyDown below becomes the trigger,
                // Ctrl+F8.
                mixed.Field<Button>("_captureTriggerButton").PerformClick();
                KeyDown(mixed.Dialog, Keys.Control | Keys.F8);
                mixed.Field<RadioButton>("_presetTargetRadioButton").Checked = true;
                var combo = mixed.Field<ComboBox>("_presetTargetComboBox");
                combo.SelectedIndex = 1;
                mixed.Field<RadioButton>("_manualTargetRadioButton").Checked = true;
                mixed.Field<Button>("_captureTargetButton").PerformClick();
                // Ctrl+Q is captured as a manual target. Switching back to the preset must discard
                // it.
                KeyDown(mixed.Dialog, Keys.Control | Keys.Q);
                mixed.Field<RadioButton>("_presetTargetRadioButton").Checked = true;
                return (PresetHotkeys.PresetHotkeyItem)combo.SelectedItem;
            });
            mixed.Click("_okButton");
            Assert.Equal(DialogResult.OK, mixed.WaitClosed());
            Assert.Equal((preset.KeyCode, preset.Modifiers), (mixed.Dialog.HotkeyBinding.TargetKeyCode, mixed.Dialog.HotkeyBinding.TargetModifiers));
        }
    }
}
