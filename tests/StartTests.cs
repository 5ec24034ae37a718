using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using _ixlato;
using _ixlato.Core.Configuration;
using _ixlato.Core.Initializers;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Managers;
using _ixlato.UI.Controls;
using _ixlato.UI.Forms;
using Xunit;

namespace ixlato.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Reads a private field by its declared name, so these strings must match the field names
        /// in the forms and controls.
        /// </summary>
        private static T Field<T>(object owner, string name) => PrivateField.Get<T>(owner, name);

        /// <summary>像 Program.StartAsync 一样：先加载工具，再创建主窗口</summary>
        private static Form1 StartMainWindow()
        {
            // Cloud mode and the stub catalog URL are set before loading, so the third-party tree
            // is built from the stub server.
            AppConfig.Instance.SetString("ThirdPartyTools", "Mode", "Cloud");
            AppConfig.Instance.SetString("ThirdPartyTools", "CloudSourceUrl", StubEnvironment.ServerUrl + "/catalog/fenlei.txt");
            // The third-party root is removed first so that InitializeAsync rebuilds it from the
            // catalog on every start.
            ToolManager.Instance.RemoveRootCategory("third-party");
            ToolInitializer.InitializeAsync().Wait();
            // The form is created and shown on the UI thread because WinForms controls belong to
            // the thread that creates them.
            return UiThread.Run(() =>
            {
                var form = new Form1();
                form.Show();
                return form;
            });
        }

        private static void Exit(Form1 form) => UiThread.Run(() =>
        {
            ((ToolStripMenuItem)((ToolStripMenuItem)form.MainMenuStrip.Items[0]).DropDownItems[2]).PerformClick();
            // Disposing after the menu click means no window from one test is still open when the
            // next test starts.
            form.Dispose();
        });

        private static string[] NodeTexts(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

        [Fact]
        public void StartShowsTheFourRootsAndSelectingAToolShowsItsDetails()
        {
            var form = StartMainWindow();
            try
            {
                var tree = Field<CategoryTreeView>(form, "categoryTreeView1");
                UiThread.Run(() =>
                {
                    Assert.Equal(new[] { "收藏夹", "Windows 系统工具", "实用工具", "第三方软件" }, NodeTexts(tree.Nodes));
                    // These counts are the built-in subcategories under the system tools and
                    // utility roots. They change whenever a subcategory is added or removed.
                    Assert.Equal(14, tree.Nodes[1].Nodes.Count);
                    Assert.Equal(11, tree.Nodes[2].Nodes.Count);
                    // These children come from the stub catalog, not from built-in tools.
                    Assert.Equal(new[] { "办公软件", "网络工具" }, NodeTexts(tree.Nodes[3].Nodes));
                    Assert.Equal(new[] { "小网络工具" }, NodeTexts(tree.Nodes[3].Nodes[1].Nodes));

                    // The tool sits one level deeper, under the first subcategory of the system
                    // tools root.
                    var node = tree.Nodes[1].Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "计算机管理");
                    // Setting SelectedNode fills the detail panel before the next line runs, so
                    // the labels can be read straight away.
                    tree.SelectedNode = node;
                    var panel = Field<ToolDetailPanel>(form, "toolDetailPanel1");
                    Assert.Equal("计算机管理", Field<Label>(panel, "_titleLabel").Text);
                    Assert.Equal("当前系统: Windows 10 (兼容)", Field<Label>(panel, "_compatibilityLabel").Text);
                    Assert.True(Field<Button>(panel, "_executeButton").Enabled);
                });
            }
            finally
            {
                Exit(form);
            }
        }

        [Fact]
        public void SearchListsMatchesRestoresTheTreeAndSaysWhenNothingMatches()
        {
            var form = StartMainWindow();
            try
            {
                var tree = Field<CategoryTreeView>(form, "categoryTreeView1");
                var search = Field<TextBox>(form, "searchTextBox1");
                UiThread.Run(() =>
                {
                    // Changing Text filters the tree at once, and all matches collapse under a
                    // single results root.
                    search.Text = "时间";
                    var results = tree.Nodes.Cast<TreeNode>().Single();
                    // The number in the root title must equal its child count. For example, 2
                    // matches give "搜索结果 (2 个)".
                    Assert.Equal($"搜索结果 ({results.Nodes.Count} 个)", results.Text);
                    Assert.Contains("时间戳转换器", NodeTexts(results.Nodes));
                    Assert.Contains("时间同步工具", NodeTexts(results.Nodes));

                    search.Text = "没有这样的工具";
                    Assert.Equal(new[] { "未找到匹配的工具" }, NodeTexts(tree.Nodes));

                    // Clearing the text must bring back all four roots.
                    search.Text = "";
                    Assert.Equal(4, tree.Nodes.Count);
                });
            }
            finally
            {
                Exit(form);
            }
        }

        [Fact]
        public void FavouriteAddedToTheDefaultCollectionShowsAndSurvivesAReload()
        {
            var form = StartMainWindow();
            var favourites = FavoriteCollectionManager.Instance;
            var tool = ToolManager.Instance.GetTool("计算器");
            try
            {
                var tree = Field<CategoryTreeView>(form, "categoryTreeView1");
                // The tool is added through the manager, not the tree, so the node title "(1)"
                // shows that the tree follows manager changes.
                UiThread.Run(() => favourites.AddToolToCollection(favourites.DefaultCollection.Id, tool));
                Assert.Equal("默认收藏夹 [默认] (1)", UiThread.Run(() => tree.Nodes[0].Nodes[0].Text));

                // Reloading from storage and rebuilding the tree proves that the favourite was
                // saved, not only kept in memory.
                favourites.LoadCollections();
                UiThread.Run(() => tree.LoadCategories());
                Assert.Equal("默认收藏夹 [默认] (1)", UiThread.Run(() => tree.Nodes[0].Nodes[0].Text));
                Assert.Equal(new[] { "计算器" }, UiThread.Run(() => NodeTexts(tree.Nodes[0].Nodes[0].Nodes)));

                // 另一个收藏夹设为默认、删除内置的默认收藏夹；下次启动只有它，是唯一的默认，修改时间是保存的时间
                var before = (FavoriteCollectionManager)Activator.CreateInstance(typeof(FavoriteCollectionManager), true);
                // This instance is created separately from Instance, so its changes reach "after"
                // only through what it saves.
                var team = before.CreateCollection("Work Team");
                before.AddToolToCollection(team.Id, tool);
                before.SetDefaultCollection(team.Id);
                // The built-in default can only be removed here because another collection has
                // already been made the default.
                before.DeleteCollection("default-favorites");
                var after = (FavoriteCollectionManager)Activator.CreateInstance(typeof(FavoriteCollectionManager), true);
                Assert.Equal(new[] { "Work Team" }, after.Collections.Select(c => c.Name));
                Assert.Same(after.DefaultCollection, after.Collections.Single(c => c.IsDefault));
                var saved = team.LastModifiedTime;
                // The saved time comes back at whole-second precision. For example, 10,000,000
                // ticks per second means 123,456,789 ticks reload as 120,000,000.
                Assert.Equal(saved.AddTicks(-saved.Ticks % TimeSpan.TicksPerSecond), after.DefaultCollection.LastModifiedTime);

                // 名称超过50个字符时提示，对话框不关闭
                var edit = new DialogDriver<FavoriteCollectionEditDialog>(() => new FavoriteCollectionEditDialog(new string('名', 51), ""));
                edit.Click("_okButton");
                // CloseWindow is true only if a window with that title was found and closed.
                Assert.True(DialogDriver<Form>.CloseWindow("提示"));
                Assert.True(UiThread.Run(() => edit.Dialog.Visible));
                edit.Close();
                Assert.Equal(DialogResult.Cancel, edit.Result);
            }
            finally
            {
                // The calculator is removed from the shared singleton so that later tests see an
                // empty default collection.
                UiThread.Run(() => favourites.RemoveToolFromCollection(favourites.DefaultCollection.Id, tool.Name));
                Exit(form);
            }
        }

        [Fact]
        public void WindowTreeStateAndSelectionComeBackAtTheNextStart()
        {
            var form = StartMainWindow();
            var tree = Field<CategoryTreeView>(form, "categoryTreeView1");
            UiThread.Run(() =>
            {
                form.Size = new Size(1000, 640);
                tree.Nodes[2].Expand();
                // The calculator is added so the default collection has a child and its expansion
                // can be saved and restored.
                FavoriteCollectionManager.Instance.AddToolToCollection("default-favorites", ToolManager.Instance.GetTool("计算器"));
                tree.Nodes[0].Nodes[0].Expand();
                tree.SelectedNode = tree.Nodes[2].Nodes.Cast<TreeNode>().First(n => n.Text == "密码生成器");
                // The selection is saved explicitly. Size and expansion are expected to be saved
                // by the exit below.
                UIStateManager.SaveSelectedState(tree);
            });
            Exit(form);

            form = StartMainWindow();
            try
            {
                tree = Field<CategoryTreeView>(form, "categoryTreeView1");
                UiThread.Run(() =>
                {
                    Assert.Equal(new Size(1000, 640), form.Size);
                    Assert.True(tree.Nodes[2].IsExpanded);
                    // This root was never expanded, which shows that expansion is restored per
                    // node rather than for all nodes.
                    Assert.False(tree.Nodes[1].IsExpanded);
                    Assert.True(tree.Nodes[0].Nodes[0].IsExpanded);
                    Assert.Equal("密码生成器", tree.SelectedNode.Text);
                    Assert.Equal("密码生成器", Field<Label>(Field<ToolDetailPanel>(form, "toolDetailPanel1"), "_titleLabel").Text);
                });
            }
            finally
            {
                UiThread.Run(() => FavoriteCollectionManager.Instance.RemoveToolFromCollection("default-favorites", "计算器"));
                Exit(form);
            }
        }

        [Fact]
        public void ClosingHidesToTheTrayUnlessTurnedOff()
        {
            var form = StartMainWindow();
            try
            {
                // When CloseToTray is on, Close hides the form and shows the tray icon instead of
                // disposing the form.
                UiThread.Run(() => form.Close());
                Assert.False(UiThread.Run(() => form.IsDisposed || form.Visible));
                Assert.True(UiThread.Run(() => Field<NotifyIcon>(form, "notifyIcon1").Visible));

                AppConfig.Instance.SetBool("AppSettings", "CloseToTray", false);
                // The hidden form is shown again first. With the setting off, Close now disposes
                // it.
                UiThread.Run(() => { form.Show(); form.Close(); });
                Assert.True(UiThread.Run(() => form.IsDisposed));
            }
            finally
            {
                // The setting is put back, and the form is disposed here because in the tray case
                // it was only hidden.
                AppConfig.Instance.SetBool("AppSettings", "CloseToTray", true);
                UiThread.Run(() => form.Dispose());
            }
        }

        [Fact]
        public void SettingsSaveStartupTrayAndModeAndStayOpenWhenSavingFails()
        {
            // 本地模式的同步失败（云端地址无法访问）时保存失败，对话框不关闭
            AppConfig.Instance.SetString("ThirdPartyTools", "CloudSourceUrl", "http://127.0.0.1:1/fenlei.txt");
            var dialog = new DialogDriver<SoftwareSettingsDialog>(() => new SoftwareSettingsDialog());
            UiThread.Run(() =>
            {
                dialog.Field<CheckBox>("_startupCheckBox").Checked = true;
                dialog.Field<CheckBox>("_minimizeToTrayCheckBox").Checked = false;
            });
            // Post is used because checking this radio button opens modal boxes that the next
            // lines must answer.
            UiThread.Post(() => dialog.Field<RadioButton>("_localModeRadioButton").Checked = true);
            Assert.True(DialogDriver<Form>.AnswerWindow("提示", DialogResult.Yes));
            Assert.True(DialogDriver<Form>.CloseWindow("同步失败"));
            // With the unreachable URL the first save fails, so the dialog must stay open.
            dialog.Click("_okButton");
            Assert.True(DialogDriver<Form>.CloseWindow("错误"));
            Assert.True(UiThread.Run(() => dialog.Dialog.Visible));

            UiThread.Run(() => dialog.Field<RadioButton>("_diyModeRadioButton").Checked = true);
            dialog.Click("_okButton");
            Assert.True(DialogDriver<Form>.CloseWindow("成功"));
            Assert.Equal(DialogResult.OK, dialog.WaitClosed());
            try
            {
                using (var run = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                    Assert.Equal($"\"{Application.ExecutablePath}\"", (string)run.GetValue("ixlato"));
                Assert.False(AppConfig.Instance.GetBool("AppSettings", "CloseToTray", true));
                Assert.Equal("Diy", AppConfig.Instance.GetString("ThirdPartyTools", "Mode"));
            }
            finally
            {
                // The second argument opens the key writable. DeleteValue with false does not
                // throw when the value is already gone.
                using (var run = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                    run.DeleteValue("ixlato", false);
                AppConfig.Instance.SetBool("AppSettings", "CloseToTray", true);
                AppConfig.Instance.SetString("ThirdPartyTools", "Mode", "Cloud");
            }
        }

        [Fact]
        public void DesktopShortcutIsCreatedOnceAndCanBeDeleted()
        {
            Assert.True(DesktopShortcutManager.ShouldCreateDesktopShortcut());
            Assert.True(DesktopShortcutManager.CreateDesktopShortcut());
            // The shortcut is a .url file on the current user's desktop.
            Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ixlato.url")));
            Assert.False(DesktopShortcutManager.ShouldCreateDesktopShortcut());
            Assert.True(DesktopShortcutManager.DeleteDesktopShortcut());
            Assert.False(DesktopShortcutManager.DesktopShortcutExists());
            // A second delete reports false because there is nothing left to delete.
            Assert.False(DesktopShortcutManager.DeleteDesktopShortcut());
        }

        [Fact]
        public void AboutShowsTheVersionAndContactCopiesTheNumber()
        {
            var about = new DialogDriver<AboutDialog>(() => new AboutDialog());
            Assert.Equal("版本：1.0.0.0", UiThread.Run(() => about.Field<Label>("_versionLabel").Text));
            about.Close();

            var contact = new DialogDriver<ContactUsDialog>(() => new ContactUsDialog());
            try
            {
                // The clipboard is seeded with other text so that the wait below only succeeds
                // once the copy has happened.
                UiThread.Run(() => Clipboard.SetText("之前的内容"));
                contact.Click("_qqCopyButton");
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => Clipboard.GetText()) == "123456789", 5000));
            }
            finally
            {
                DialogDriver<Form>.CloseWindow("复制成功");
                contact.Close();
            }
        }
    }
}
