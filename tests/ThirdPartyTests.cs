using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Initializers;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.Tools.UtilityTools;
using _ixlato.UI.Forms;
using Xunit;

namespace ixlato.Tests
{
    public class ThirdPartyTests
    {
        private static readonly string CatalogUrl = StubEnvironment.ServerUrl + "/catalog/fenlei.txt";

        /// <summary>
        /// xUnit creates a new instance for every test, so each test starts in Cloud mode with the
        /// stub catalog.
        /// </summary>
        public ThirdPartyTests()
        {
            AppConfig.Instance.SetString("ThirdPartyTools", "Mode", "Cloud");
            AppConfig.Instance.SetString("ThirdPartyTools", "CloudSourceUrl", CatalogUrl);
        }

        /// <summary>
        /// Result blocks until the list is loaded. Single throws if the id is missing or appears
        /// twice.
        /// </summary>
        private static ThirdPartySoftware CloudSoftware(string list, string id) =>
            RemoteConfigLoader.LoadSoftwareListAsync($"{StubEnvironment.ServerUrl}/catalog/{list}.json").Result.Single(s => s.Id == id);

        [Fact]
        public void ExecutingAnUninstalledToolInstallsStartsAndUninstallRemovesIt()
        {
            var tool = new ThirdPartyTool(CloudSoftware("network", "tiny-net"));
            string folder = Path.Combine(AppPaths.ToolsDirectory, "tiny-net");
            ToolExecutionResult result = null;
            // Post is used because Execute shows modal boxes. Run would block the test thread,
            // which has to answer them.
            UiThread.Post(() => result = tool.Execute());
            // The boxes come in this order: the install confirmation first, then the installing
            // notice.
            Assert.True(DialogDriver<Form>.AnswerWindow("第三方软件", DialogResult.Yes));
            Assert.True(DialogDriver<Form>.AnswerWindow("安装中", DialogResult.OK));
            Assert.True(StubEnvironment.WaitFor(() => result != null));

            Assert.True(result.Success, result.Message);
            Assert.True(File.Exists(Path.Combine(folder, "bin", "TinyNet.exe")));
            Assert.Contains("tiny-net", File.ReadAllText(Path.Combine(AppPaths.DataDirectory, "installed_software.json")));
            // The stub writes "started <path>" for every process the program launches.
            Assert.True(StubEnvironment.WaitFor(() => StubEnvironment.Commands().Any(c => c.StartsWith("started " + Path.Combine(folder, "bin", "TinyNet.exe")))));

            Assert.True(ThirdPartyToolManager.Instance.UninstallSoftware("tiny-net"));
            Assert.False(Directory.Exists(folder));
            Assert.DoesNotContain("tiny-net", File.ReadAllText(Path.Combine(AppPaths.DataDirectory, "installed_software.json")));

            // 第三方软件管理：子分类的 Id 只列出该分类的软件，空 Id 列出全部
            ToolManager.Instance.RemoveRootCategory("third-party");
            ToolInitializer.InitializeAsync().Wait();
            // Each form is created and disposed on the UI thread only to read its list.
            string[] Listed(string categoryId) => UiThread.Run(() =>
            {
                using (var form = new ThirdPartyManagerForm(categoryId))
                    return PrivateField.Get<ListView>(form, "_softwareListView").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            });
            Assert.Equal(new[] { "小网络工具" }, Listed("network"));
            // An empty id lists the software from every category.
            Assert.Equal(new[] { "小编辑器", "小网络工具" }, Listed(""));
        }

        [Fact]
        public void BadAddressesAndBrokenPackagesFailWithoutLeavingAnInstall()
        {
            // A missing catalog file and an unreachable address both give an empty list rather
            // than throwing.
            Assert.Empty(RemoteConfigLoader.LoadCategoriesAsync(StubEnvironment.ServerUrl + "/catalog/missing.txt").Result);
            Assert.Empty(RemoteConfigLoader.LoadSoftwareListAsync("http://127.0.0.1:1/none.json").Result);

            var broken = new ThirdPartySoftware { Id = "broken-tool", Name = "损坏", DownloadUrl = StubEnvironment.ServerUrl + "/packages/broken.zip" };
            Assert.False(ThirdPartyToolManager.Instance.InstallSoftwareAsync(broken).Result);
            // A failed install must leave neither a folder nor an installed record behind.
            Assert.False(Directory.Exists(Path.Combine(AppPaths.ToolsDirectory, "broken-tool")));
            Assert.False(ThirdPartyToolManager.Instance.IsInstalled("broken-tool"));
        }

        [Fact]
        public void CloudUpdateListsAnOlderInstallAndReinstallsTheNewVersion()
        {
            var manager = ThirdPartyToolManager.Instance;
            Assert.True(manager.InstallSoftwareAsync(CloudSoftware("office", "tiny-editor")).Result);
            try
            {
                // Lowering the recorded version makes the install look older than the catalog's
                // 1.2.0.
                manager.GetInstalledSoftware("tiny-editor").Version = "1.0.0";

                // 新版本的软件包下载失败时，旧版本的文件和记录都留下
                AppConfig.Instance.SetString("ThirdPartyTools", "CloudSourceUrl", StubEnvironment.ServerUrl + "/catalog/broken.txt");
                Assert.True(ThirdPartyToolManager.UpdateInstalledSoftwareAsync(new List<string> { "tiny-editor" }).Result);
                Assert.Equal("1.0.0", manager.GetInstalledSoftware("tiny-editor")?.Version);
                Assert.True(File.Exists(Path.Combine(AppPaths.ToolsDirectory, "tiny-editor", "TinyEditor.exe")));
                // The working catalog is restored before checking for updates.
                AppConfig.Instance.SetString("ThirdPartyTools", "CloudSourceUrl", CatalogUrl);

                var updates = ThirdPartyToolManager.CheckInstalledSoftwareUpdateAsync().Result;
                var detail = Assert.Single(updates.UpdateDetails);
                // For installed software, CategoryId holds the software id.
                Assert.Equal(("tiny-editor", "1.0.0", "1.2.0"), (detail.CategoryId, detail.LocalVersion, detail.CloudVersion));

                Assert.True(ThirdPartyToolManager.UpdateInstalledSoftwareAsync(updates.UpdatedCategories).Result);
                Assert.Equal("1.2.0", manager.GetInstalledSoftware("tiny-editor").Version);
                Assert.False(ThirdPartyToolManager.CheckInstalledSoftwareUpdateAsync().Result.HasUpdate);
            }
            finally
            {
                manager.UninstallSoftware("tiny-editor");
            }
        }

        [Fact]
        public void LocalCacheLoadsWithoutTheServerAndSyncsOnlyTickedCategories()
        {
            try
            {
                Assert.True(LocalModeManager.SyncAllToLocalAsync().Result);
                // The local cache is written encrypted.
                Assert.True(ConfigEncryption.IsEncryptedFile(LocalModeManager.LocalCategoriesFilePath));

                // An unreachable cloud URL proves that what follows is read from the local cache.
                AppConfig.Instance.SetString("ThirdPartyTools", "CloudSourceUrl", "http://127.0.0.1:1/fenlei.txt");
                Assert.Equal(new[] { "office", "network" }, LocalModeManager.LoadCategoriesFromLocal().Select(c => c.Id));
                // The executable path keeps the backslash exactly as stored in the catalog.
                Assert.Equal("bin\\TinyNet.exe", LocalModeManager.LoadSoftwareListFromLocal("network").Single().ExecutablePath);
                AppConfig.Instance.SetString("ThirdPartyTools", "CloudSourceUrl", CatalogUrl);

                // 本地缓存的分类版本变旧后，两个分类都有更新；只同步其中一个
                string old = ConfigEncryption.DecryptFile(LocalModeManager.LocalCategoriesFilePath)
                    .Replace("\"1.1.0\"", "\"1.0.0\"").Replace("\"2.0.0\"", "\"1.0.0\"");
                ConfigEncryption.EncryptFile(LocalModeManager.LocalCategoriesFilePath, old);
                var updates = LocalModeManager.CheckCloudUpdateAsync().Result;
                Assert.Equal(new[] { "office", "network" }, updates.UpdatedCategories);

                var ticked = new ConfigUpdateInfo { HasUpdate = true, UpdatedCategories = { "office" } };
                Assert.True(LocalModeManager.SyncUpdatesAsync(ticked).Result);
                // Only the unticked category is still reported as out of date.
                Assert.Equal(new[] { "network" }, LocalModeManager.CheckCloudUpdateAsync().Result.UpdatedCategories);
            }
            finally
            {
                foreach (var id in new[] { "tiny-editor", "tiny-net" })
                    ThirdPartyToolManager.Instance.UninstallSoftware(id);
                // The cache is deleted so that the next sync starts from nothing.
                File.Delete(LocalModeManager.LocalCategoriesFilePath);
            }
        }

        [Fact]
        public void ProgramUpdateReportsTheNewerVersionAndHandsOverToTheUpdater()
        {
            var updates = UpdateManager.Instance;
            AppConfig.Instance.SetString("AppSettings", "UpdateCheckUrl", "http://127.0.0.1:1/update.json");
            // An unreachable update address throws rather than reporting that there is no update.
            Assert.ThrowsAny<Exception>(() => updates.CheckForUpdates());

            AppConfig.Instance.SetString("AppSettings", "UpdateCheckUrl", StubEnvironment.ServerUrl + "/update/update.json");
            var info = updates.CheckForUpdates();
            Assert.True(info.HasUpdate);
            Assert.Equal(new Version(9, 9, 9), info.LatestVersion);
            Assert.Equal(new Version(1, 0, 0, 0), info.CurrentVersion);
            // FileSize must equal the length of the file the stub serves.
            Assert.Equal(new FileInfo(Environment.GetEnvironmentVariable("STUB_UPDATE_FILE")).Length, info.FileSize);

            // 用记录参数的小程序代替 Updater.exe，看它收到的三个参数
            string updater = Path.Combine(AppPaths.BaseDirectory, "Updater.exe");
            // The real updater is moved aside here and put back in the finally block.
            File.Move(updater, updater + ".real");
            try
            {
                File.Copy(Environment.GetEnvironmentVariable("STUB_UPDATE_FILE"), updater);
                Assert.True(updates.StartUpdater(info.DownloadUrl));
                string exe = System.Reflection.Assembly.GetEntryAssembly().Location;
                // The updater receives three arguments: the download URL, the entry assembly's
                // path and the name "ixlato".
                Assert.True(StubEnvironment.WaitFor(() => StubEnvironment.Commands().Contains($"started {updater} {info.DownloadUrl} {exe} ixlato")));
            }
            finally
            {
                File.Delete(updater);
                File.Move(updater + ".real", updater);
            }
        }
    
        [Fact]
        public void DiyEditorEntriesBecomeTheThirdPartyTreeInDiyMode()
        {
            var editor = new DialogDriver<DiyEditorForm>(() => new DiyEditorForm());
            var software = editor.Field<ListView>("_softwareListView");
            void AddSoftware(string id, string name, string path)
            {
                // The count is read before clicking, and the wait below is for exactly one more
                // item because saving may finish after the click returns.
                int count = UiThread.Run(() => software.Items.Count);
                editor.Click("_addSoftwareButton");
                UiThread.Run(() =>
                {
                    editor.Field<TextBox>("_softwareIdTextBox").Text = id;
                    editor.Field<TextBox>("_softwareNameTextBox").Text = name;
                    editor.Field<TextBox>("_softwareExecutablePathTextBox").Text = path;
                });
                editor.Click("softwareSaveButton");
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => software.Items.Count) == count + 1, 5000));
            }
            void DeleteSoftware(string name)
            {
                int count = UiThread.Run(() => software.Items.Count);
                UiThread.Run(() => software.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true);
                editor.Click("_deleteSoftwareButton");
                Assert.True(DialogDriver<Form>.AnswerWindow("确认删除", DialogResult.Yes));
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => software.Items.Count) == count - 1, 5000));
            }
            // The outside directory's name begins with the DIY directory's path, so a plain prefix
            // check on paths would wrongly treat it as inside.
            string shared = Path.Combine(AppPaths.DiyDirectory, "shared"), outside = AppPaths.DiyDirectory + "-outside";
            try
            {
                editor.Click("_addCategoryButton");
                UiThread.Run(() =>
                {
                    editor.Field<TextBox>("_categoryIdTextBox").Text = "mytools";
                    editor.Field<TextBox>("_categoryNameTextBox").Text = "我的工具";
                });
                editor.Click("categorySaveButton");
                var categories = editor.Field<ListView>("_categoryListView");
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => categories.Items.Count) == 1, 5000));
                UiThread.Run(() => categories.Items[0].Selected = true);
                AddSoftware("tiny-local", "本地小工具", "tiny.exe");
                Assert.True(File.Exists(Path.Combine(AppPaths.DiyDirectory, "mytools.json")));

                // 删除软件：与别的软件共用的子目录只删它自己的文件；DIY 目录外名称以它开头的目录不动
                Directory.CreateDirectory(shared);
                Directory.CreateDirectory(outside);
                foreach (var file in new[] { Path.Combine(shared, "a.exe"), Path.Combine(shared, "b.exe"), Path.Combine(outside, "x.exe") })
                    File.WriteAllText(file, "");
                AddSoftware("shared-a", "共用A", "shared/a.exe");
                AddSoftware("shared-b", "共用B", "shared/b.exe");
                AddSoftware("outside", "目录外", "../DIY-outside/x.exe");
                DeleteSoftware("共用A");
                Assert.False(File.Exists(Path.Combine(shared, "a.exe")));
                Assert.True(File.Exists(Path.Combine(shared, "b.exe")));
                DeleteSoftware("目录外");
                Assert.True(File.Exists(Path.Combine(outside, "x.exe")));
                DeleteSoftware("共用B");
                // Deleting the last file in the shared subdirectory also removes the directory.
                Assert.False(Directory.Exists(shared));
            }
            finally
            {
                editor.Close();
                if (Directory.Exists(outside)) Directory.Delete(outside, true);
            }

            // A real file is put at tiny.exe so that Execute has something to start.
            File.Copy(Environment.GetEnvironmentVariable("STUB_UPDATE_FILE"), Path.Combine(AppPaths.DiyDirectory, "tiny.exe"), true);
            AppConfig.Instance.SetString("ThirdPartyTools", "Mode", "Diy");
            try
            {
                // The third-party root is rebuilt in Diy mode, so its single subcategory comes
                // from the editor's JSON.
                ToolManager.Instance.RemoveRootCategory("third-party");
                _ixlato.Core.Initializers.ToolInitializer.InitializeAsync().Wait();
                var category = ToolManager.Instance.FindCategory("third-party").SubCategories.Single();
                Assert.Equal("我的工具", category.Name);
                var tool = category.Tools.Single();
                Assert.Equal("本地小工具", tool.Name);
                Assert.True(tool.Execute().Success);
                Assert.True(StubEnvironment.WaitFor(() => StubEnvironment.Commands().Any(c => c.StartsWith("started " + Path.Combine(AppPaths.DiyDirectory, "tiny.exe")))));
            }
            finally
            {
                AppConfig.Instance.SetString("ThirdPartyTools", "Mode", "Cloud");
                ToolManager.Instance.RemoveRootCategory("third-party");
                Directory.Delete(AppPaths.DiyDirectory, true);
            }
        }
    }
}
