using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using _ixlato.UI.Forms;
using System.IO;
using System.Linq;
using _ixlato.Core.Configuration;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using Xunit;

namespace ixlato.Tests
{
    public class HotkeyTests
    {
        /// <summary>在 X 显示上按键（xdotool）</summary>
        internal static void PressKeys(string keys)
        {
            using (var p = Process.Start(new ProcessStartInfo("xdotool", "key --delay 30 " + keys) { UseShellExecute = false }))
                p.WaitForExit();
        }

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
                    PressKeys("ctrl+t");
                    PressKeys("ctrl+alt+t");
                    StubEnvironment.WaitFor(() => StubEnvironment.Commands().LastOrDefault()?.StartsWith("SendInput") == true, 5000);
                });
                Assert.Equal(new[] { "SendInput hello" }, typed);
            }
            finally
            {
                UiThread.Run(() => GlobalHotkeyManager.Instance.RemoveHotkeyBinding(binding.Id));
            }
        }
    
        [Fact]
        public void ConflictsNameExistingBindingsSystemCombinationsAndMenuShortcuts()
        {
            var existing = new HotkeyBinding { Name = "已有", TriggerKeyCode = 0x54, Modifiers = 3 };
            var result = HotkeyConflictDetector.CheckConflict(0x54, 3, null, new List<HotkeyBinding> { existing });
            Assert.Equal(HotkeyConflictType.ExistingBinding, Assert.Single(result.Conflicts).Type);
            Assert.False(HotkeyConflictDetector.CheckConflict(0x54, 3, existing, new List<HotkeyBinding> { existing }).HasConflict);

            var system = Assert.Single(HotkeyConflictDetector.CheckConflict(0x4C, 8, null, new List<HotkeyBinding>()).Conflicts);
            Assert.Equal(HotkeyConflictType.System, system.Type);
            Assert.Equal("锁定屏幕", system.Name);
            Assert.False(HotkeyConflictDetector.CheckConflict(0x43, 2, null, new List<HotkeyBinding>()).HasConflict);

            // 主窗口菜单的快捷键（关于：F1）
            var main = UiThread.Run(() => { var form = new _ixlato.Form1(); form.Show(); return form; });
            try
            {
                MainFormManager.ClearCache();
                var menu = Assert.Single(UiThread.Run(() => HotkeyConflictDetector.CheckConflict(0x70, 0, null, new List<HotkeyBinding>())).Conflicts);
                Assert.Equal((HotkeyConflictType.ApplicationMenu, "关于(A)..."), (menu.Type, menu.Name));
            }
            finally
            {
                UiThread.Run(main.Dispose);
                MainFormManager.ClearCache();
            }
        }

        [Fact]
        public void EditDialogStaysOpenOnInvalidInputAndKeepsAPresetTarget()
        {
            var driver = new DialogDriver<HotkeyEditDialog>(() => new HotkeyEditDialog());
            driver.Click("_okButton");
            Assert.True(DialogDriver<HotkeyEditDialog>.CloseWindow("输入错误"));
            Assert.True(UiThread.Run(() => driver.Dialog.Visible));
            driver.Close();

            var binding = new HotkeyBinding { Name = "复制", TriggerKeyCode = 0x70, Modifiers = 0, TargetKeyCode = 0x43, TargetModifiers = 2 };
            var edit = new DialogDriver<HotkeyEditDialog>(() => new HotkeyEditDialog(binding));
            edit.Click("_okButton");
            Assert.Equal(DialogResult.OK, edit.WaitClosed());
            Assert.Equal(0x43, edit.Dialog.HotkeyBinding.TargetKeyCode);
            Assert.Equal(binding.Id, edit.Dialog.HotkeyBinding.Id);
        }
    }
}
