using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.UI.Forms;
using Xunit;

namespace ixlato.Tests
{
    public class QuickCopyTests
    {
        /// <summary>点在控件中间时，父控件上最上面的是不是它</summary>
        private static bool OnTop(Control control) =>
            control.Parent.GetChildAtPoint(new System.Drawing.Point(control.Left + control.Width / 2, control.Top + control.Height / 2)) == control;

        /// <summary>另一个界面线程中的文本框（代表别的程序），获得 X 输入焦点</summary>
        private sealed class Receiver : IDisposable
        {
            private TextBox _box;

            public Receiver()
            {
                // A separate STA thread with its own message loop stands in for another program
                // receiving the paste.
                var thread = new Thread(() =>
                {
                    var form = new Form { Text = "receiver" };
                    form.Controls.Add(new TextBox { Dock = DockStyle.Fill, Multiline = true });
                    // The box is assigned in Load, so a non-null _box means the form has been
                    // created.
                    form.Load += (s, e) => _box = (TextBox)form.Controls[0];
                    Application.Run(form);
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                Assert.True(StubEnvironment.WaitFor(() => _box != null, 5000));
                // 等到窗口显示出来并真正拿到 X 输入焦点
                using (var p = Process.Start("xdotool", "search --sync --onlyvisible --name receiver windowfocus --sync")) p.WaitForExit();
            }

            /// <summary>
            /// The box belongs to the receiver thread, so it is read through Invoke.
            /// </summary>
            public string Text => (string)_box.Invoke(new Func<string>(() => _box.Text));

            /// <summary>
            /// Closing the form ends Application.Run, and the background thread exits.
            /// </summary>
            public void Dispose() => _box.Invoke(new Action(() => _box.FindForm().Close()));
        }

        [Fact]
        public void CopyKeyStoresTheClipboardAndPasteKeyPastesIt()
        {
            var item = new QuickCopyItem { Name = "片段", CopyKeyCode = 0x31, CopyModifiers = 3, PasteKeyCode = 0x32, PasteModifiers = 3 };
            UiThread.Run(() => Assert.True(QuickCopyManager.Instance.AddItem(item)));
            try
            {
                UiThread.Run(() => Clipboard.SetText("选中的文字"));
                HotkeyTests.PressKeys("ctrl+alt+1");
                // The copy key stores the current clipboard text as the item's content.
                Assert.True(StubEnvironment.WaitFor(() => QuickCopyManager.Instance.GetItem(item.Id).Content == "选中的文字", 5000));

                using (var receiver = new Receiver())
                {
                    // The clipboard is changed before pasting, so the check after the paste can
                    // tell whether it was restored.
                    UiThread.Run(() => Clipboard.SetText("原来的剪贴板"));
                    HotkeyTests.PressKeys("ctrl+alt+2");
                    Assert.True(StubEnvironment.WaitFor(() => receiver.Text == "选中的文字", 5000));
                }
                // After pasting, the clipboard must hold what it held before the paste.
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => Clipboard.GetText()) == "原来的剪贴板", 5000));
            }
            finally
            {
                UiThread.Run(() => QuickCopyManager.Instance.DeleteItem(item.Id));
            }
        }

        [Fact]
        public void GroupKeyPastesTheItemsPutInTheGroupJoined()
        {
            var group = new QuickCopyGroup { Name = "组", PasteKeyCode = 0x33, PasteModifiers = 3 };
            var first = new QuickCopyItem { Name = "一", Content = "first", GroupId = group.Id };
            var second = new QuickCopyItem { Name = "二", Content = "second", GroupId = group.Id };
            UiThread.Run(() =>
            {
                Assert.True(QuickCopyManager.Instance.AddGroup(group));
                Assert.True(QuickCopyManager.Instance.AddItem(first));
                Assert.True(QuickCopyManager.Instance.AddItem(second));
            });
            try
            {
                // Items that name the group in GroupId are added to its ItemIds in the order they
                // were added.
                Assert.Equal(new[] { first.Id, second.Id }, QuickCopyManager.Instance.GetGroup(group.Id).ItemIds);
                using (var receiver = new Receiver())
                {
                    HotkeyTests.PressKeys("ctrl+alt+3");
                    // Group items are joined with Environment.NewLine.
                    Assert.True(StubEnvironment.WaitFor(() => receiver.Text == "first" + Environment.NewLine + "second", 5000));
                }
            }
            finally
            {
                UiThread.Run(() => QuickCopyManager.Instance.DeleteGroup(group.Id));
            }
        }

        [Fact]
        public void ItemAndGroupDialogsStayOpenOnInvalidInputListGroupsByNameAndKeepCapturedContent()
        {
            var manager = QuickCopyManager.Instance;
            var group = new QuickCopyGroup { Name = "分组甲" };
            UiThread.Run(() => Assert.True(manager.AddGroup(group)));
            try
            {
                var driver = new DialogDriver<QuickCopyItemEditDialog>(() => new QuickCopyItemEditDialog(null, manager));
                var groups = driver.Field<ComboBox>("_groupComboBox");
                // "（无）" comes first, followed by the groups by name.
                Assert.Equal(new[] { "（无）", "分组甲" }, UiThread.Run(() => groups.Items.Cast<object>().Select(groups.GetItemText).ToArray()));
                driver.Click("_okButton");
                Assert.True(DialogDriver<QuickCopyItemEditDialog>.CloseWindow("验证失败"));
                Assert.True(UiThread.Run(() => driver.Dialog.Visible));
                // 清除按钮不被快捷键标签盖住，点在它上面的是它自己
                foreach (var clear in new[] { "_clearCopyKeyButton", "_clearPasteKeyButton" })
                    Assert.True(UiThread.Run(() => OnTop(driver.Field<Button>(clear))), clear);
                driver.Close();

                var groupDriver = new DialogDriver<QuickCopyGroupEditDialog>(() => new QuickCopyGroupEditDialog(null, manager));
                // The group name stays empty, so validation fails. The description typed in must
                // survive the failure.
                UiThread.Run(() => groupDriver.Field<TextBox>("_descriptionTextBox").Text = "说明");
                groupDriver.Click("_okButton");
                Assert.True(DialogDriver<QuickCopyGroupEditDialog>.CloseWindow("验证失败"));
                Assert.True(UiThread.Run(() => groupDriver.Dialog.Visible));
                Assert.Equal("说明", UiThread.Run(() => groupDriver.Field<TextBox>("_descriptionTextBox").Text));
                Assert.True(UiThread.Run(() => OnTop(groupDriver.Field<Button>("_clearPasteKeyButton"))));
                groupDriver.Close();

                // 管理窗口两页的列表都只占按钮面板上面的地方，最后几行不被盖住
                var window = new DialogDriver<QuickCopyManagerForm>(() => new QuickCopyManagerForm());
                foreach (var (page, list) in new[] { ("_itemsTabPage", "_itemsListView"), ("_groupsTabPage", "_groupsListView") })
                    UiThread.Run(() =>
                    {
                        var tab = window.Field<TabPage>(page);
                        ((TabControl)tab.Parent).SelectedTab = tab;
                        // The list ends at or above the top of the page's single button panel.
                        Assert.True(window.Field<ListView>(list).Bottom <= tab.Controls.OfType<Panel>().Single().Top, list);
                    });
                window.Close();
            }
            finally
            {
                UiThread.Run(() => manager.DeleteGroup(group.Id));
            }

            var item = new QuickCopyItem { Name = "已捕获", Content = "捕获的内容" };
            UiThread.Run(() => Assert.True(manager.AddItem(item)));
            try
            {
                var edit = new DialogDriver<QuickCopyItemEditDialog>(() => new QuickCopyItemEditDialog(item, manager));
                // Confirming without changes must keep the content captured earlier.
                edit.Click("_okButton");
                Assert.Equal(DialogResult.OK, edit.WaitClosed());
                UiThread.Run(() => Assert.True(manager.UpdateItem(edit.Dialog.QuickCopyItem)));
                Assert.Equal("捕获的内容", manager.GetItem(item.Id).Content);
            }
            finally
            {
                UiThread.Run(() => manager.DeleteItem(item.Id));
            }
        }
    }
}
