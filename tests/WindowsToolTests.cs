using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using _ixlato.Core.Initializers;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.Tools.WindowsTools;
using _ixlato.UI.Forms;
using Xunit;

namespace ixlato.Tests
{
    /// <summary>
    /// Checks which commands the Windows tools launch, as recorded by the stub environment, plus
    /// the version, fallback and admin branches.
    /// </summary>
    public class WindowsToolTests
    {
        /// <summary>每个 Windows 工具启动的命令（程序名和参数），来自各工具类的代码</summary>
        private static readonly Dictionary<string, string> ExpectedCommands = new Dictionary<string, string>
        {
            { "ComputerManagementTool", "compmgmt.msc" },
            { "DeviceManagerTool", "devmgmt.msc" },
            { "DiskManagementTool", "diskmgmt.msc" },
            { "EventViewerTool", "eventvwr.msc" },
            { "ServicesManagementTool", "services.msc" },
            { "SystemConfigurationTool", "msconfig.exe" },
            { "TaskSchedulerTool", "taskschd.msc" },
            { "TaskManagerTool", "taskmgr.exe" },
            { "ResourceMonitorTool", "resmon.exe" },
            { "SystemInformationTool", "msinfo32.exe" },
            { "PerformanceMonitorTool", "perfmon.exe" },
            { "ReliabilityMonitorTool", "perfmon.exe /rel" },
            { "SystemMonitorTool", "perfmon.exe /sys" },
            { "EventTraceTool", "eventvwr.msc /c:Microsoft-Windows-Kernel-General/Operational" },
            { "ControlPanelTool", "control.exe" },
            { "ProgramsAndFeaturesTool", "control.exe appwiz.cpl" },
            { "SystemPropertiesTool", "sysdm.cpl" },
            { "UserAccountsTool", "netplwiz.exe" },
            { "ODBCDataSourceTool", "control.exe odbccp32.cpl" },
            { "StartupManagerTool", "ms-settings:startupapps" },
            { "NetworkAndSharingCenterTool", "ms-settings:network" },
            { "NetworkConnectionsTool", "control.exe ncpa.cpl" },
            { "WindowsFirewallTool", "control.exe firewall.cpl" },
            { "FirewallRulesTool", "wf.msc" },
            { "InternetOptionsTool", "control.exe inetcpl.cpl" },
            { "NetworkDiagnosticTool", "msdt.exe -id NetworkDiagnosticsDA" },
            { "RemoteDesktopTool", "mstsc.exe" },
            { "TelnetClientTool", "cmd.exe /k telnet" },
            { "NetworkCommandsTool", "cmd.exe /k echo 网络诊断命令: ipconfig, ping, nslookup, tracert, netstat" },
            { "SoundSettingsTool", "control.exe mmsys.cpl" },
            { "DisplaySettingsTool", "ms-settings:display" },
            { "RegistryEditorTool", "regedit.exe" },
            { "LocalSecurityPolicyTool", "secpol.msc" },
            { "GroupPolicyTool", "gpedit.msc" },
            { "CertificateManagerTool", "certmgr.msc" },
            { "UACSettingsTool", "UserAccountControlSettings.exe" },
            { "WindowsDefenderTool", "ms-settings:windowsdefender" },
            { "CredentialManagerTool", "control.exe /name Microsoft.CredentialManager" },
            { "DateTimeTool", "control.exe timedate.cpl" },
            { "RegionalSettingsTool", "control.exe intl.cpl" },
            { "PowerOptionsTool", "control.exe powercfg.cpl" },
            { "CommandPromptTool", "cmd.exe" },
            { "PowerShellTool", "powershell.exe" },
            { "PowerShellISETool", "powershell_ise.exe" },
            { "WindowsScriptHostTool", "wscript.exe //H:CScript //S" },
            { "ComponentServicesTool", "dcomcnfg.exe" },
            { "WMIControlTool", "wmimgmt.msc" },
            { "DiskCleanupTool", "cleanmgr.exe" },
            { "DefragmentTool", "dfrgui.exe" },
            { "DiskCheckTool", "cmd.exe /k echo 使用 chkdsk 命令检查磁盘，例如: chkdsk C: /f" },
            { "SystemFileCheckerTool", "cmd.exe /k sfc /scannow" },
            { "MemoryDiagnosticTool", "MdSched.exe" },
            { "SystemRestoreTool", "rstrui.exe" },
            { "BackupAndRestoreTool", "ms-settings:backup" },
            { "GroupPolicyEditorTool", "gpedit.msc" },
            { "LocalUsersAndGroupsTool", "lusrmgr.msc" },
            { "SharedFoldersTool", "fsmgmt.msc" },
            { "PrintManagementTool", "printmanagement.msc" },
            { "DiskDefragmenterTool", "dfrgui.exe" },
            { "CalculatorTool", "calc.exe" },
            { "NotepadTool", "notepad.exe" },
            { "PaintTool", "mspaint.exe" },
            { "CharacterMapTool", "charmap.exe" },
            { "ClipboardViewerTool", "ms-settings:clipboard" },
            { "SnippingTool", "ms-screenclip:" },
            { "MagnifierTool", "magnify.exe" },
            { "OnScreenKeyboardTool", "osk.exe" },
            { "SpeechRecognitionTool", "control.exe sapi.cpl" },
            { "WindowsTroubleshooterTool", "ms-settings:troubleshoot" },
            { "DirectXDiagnosticTool", "dxdiag.exe" },
            { "ProblemStepsRecorderTool", "psr.exe" },
            { "HyperVManagerTool", "virtmgmt.msc" },
            { "IISManagerTool", "inetmgr.exe" },
            { "SQLServerConfigurationTool", "SQLServerManager15.msc" },
            { "WindowsFeaturesTool", "optionalfeatures.exe" },
            { "WindowsUpdateTool", "ms-settings:windowsupdate" },
            { "AdvancedSystemSettingsTool", "SystemPropertiesAdvanced.exe" },
            { "EnvironmentVariablesTool", "SystemPropertiesAdvanced.exe" },
            { "StartupAndRecoveryTool", "SystemPropertiesAdvanced.exe" },
            { "SystemProtectionTool", "SystemPropertiesProtection.exe" },
            { "RemoteSettingsTool", "SystemPropertiesRemote.exe" },        };

        /// <summary>
        /// Blocks on tool initialization before looking up the "windows-system" category, so each
        /// test starts from a fully built tree.
        /// </summary>
        private static ICategory WindowsCategory()
        {
            ToolInitializer.InitializeAsync().Wait();
            return ToolManager.Instance.FindCategory("windows-system");
        }

        [Fact]
        public void EveryWindowsToolLaunchesTheCommandItNames()
        {
            var category = WindowsCategory();
            Assert.Equal(14, category.SubCategories.Count);
            // One tool type can sit in several subcategories. Keeping one instance per type makes
            // the count match the dictionary and tests each command once.
            var tools = category.SubCategories.SelectMany(c => c.Tools).GroupBy(t => t.GetType()).Select(g => g.First()).ToList();
            Assert.Equal(ExpectedCommands.Count, tools.Count);
            foreach (var tool in tools)
            {
                ToolExecutionResult result = null;
                int before = StubEnvironment.Commands().Length;
                var commands = StubEnvironment.CommandsDuring(() =>
                {
                    result = tool.Execute();
                    // A launch may be recorded after Execute returns, so this waits up to 3 s for
                    // a new command.
                    StubEnvironment.WaitFor(() => StubEnvironment.Commands().Length > before, 3000);
                });
                Assert.True(result.Success, tool.Name + ": " + result.Message);
                // Exactly one command per tool. A tool type missing from the dictionary throws
                // KeyNotFoundException and fails the test.
                Assert.Equal(new[] { ExpectedCommands[tool.GetType().Name] }, commands);
            }
        }

        [Fact]
        public void OlderWindowsTakesTheOlderBranchAndAMissingProgramItsFallback()
        {
            // Reports version 6.1, build 7601, so WindowsUpdateTool must take its older branch and
            // launch wuapp.exe.
            const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            Registry.SetValue(key, "CurrentMajorVersionNumber", 6, RegistryValueKind.DWord);
            Registry.SetValue(key, "CurrentMinorVersionNumber", 1, RegistryValueKind.DWord);
            Registry.SetValue(key, "CurrentBuildNumber", "7601");
            try
            {
                Assert.True(new WindowsUpdateTool().Execute().Success);
                Assert.True(StubEnvironment.WaitFor(() => StubEnvironment.Commands().LastOrDefault() == "wuapp.exe"));
            }
            finally
            {
                // Runs in finally so a failed assert cannot leave the older version for later
                // tests.
                Registry.SetValue(key, "CurrentMajorVersionNumber", 10, RegistryValueKind.DWord);
                Registry.SetValue(key, "CurrentMinorVersionNumber", 0, RegistryValueKind.DWord);
                Registry.SetValue(key, "CurrentBuildNumber", "19045");
            }

            // Renaming the winbin entry for ms-settings:network makes that target unavailable, so
            // the tool must fall back to control.exe ncpa.cpl.
            string settingsPage = Path.Combine(StubEnvironment.StateDirectory, "winbin", "ms-settings:network");
            File.Move(settingsPage, settingsPage + ".off");
            try
            {
                Assert.True(new NetworkAndSharingCenterTool().Execute().Success);
                Assert.True(StubEnvironment.WaitFor(() => StubEnvironment.Commands().LastOrDefault() == "control.exe ncpa.cpl"));
            }
            finally
            {
                File.Move(settingsPage + ".off", settingsPage);
            }
        }

        [Fact]
        public void AdminOnlyToolsRefuseANonAdministrator()
        {
            // 以 nobody 用户运行同一个工具（Mono 中只有 root 是管理员）
            foreach (var tool in new[] { "GroupPolicyTool", "SystemFileCheckerTool" })
            {
                // setpriv runs the csharp script host as uid and gid 65534 with no extra groups.
                // The snippet loads ixlato.exe and prints the tool's Message.
                var start = new ProcessStartInfo("setpriv", "--reuid=65534 --regid=65534 --clear-groups csharp "
                    + $"-r:{Path.Combine(StubEnvironment.AppDirectory, "ixlato.exe")} "
                    + $"-e 'print(new _ixlato.Tools.WindowsTools.{tool}().Execute().Message);'")
                { UseShellExecute = false, RedirectStandardOutput = true };
                // nobody 读不到本次运行的状态目录
                start.EnvironmentVariables.Remove("MONO_CONFIG");
                start.EnvironmentVariables.Remove("MONO_REGISTRY_PATH");
                // HOME is set to /tmp so the child process gets a home directory it can reach.
                start.EnvironmentVariables["HOME"] = "/tmp";
                using (var process = Process.Start(start))
                {
                    // Output is read to the end before WaitForExit, so a full pipe cannot stall
                    // the child while the parent waits.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Assert.Contains("安全检查失败，可能需要管理员权限", output);
                }
            }
        }

        [Fact]
        public void PortManagerListsAddsAndDeletesFirewallRules()
        {
            var form = new DialogDriver<FirewallRuleManagerForm>(() => new FirewallRuleManagerForm());
            var list = form.Field<ListView>("_ruleListView");
            // Each row reads "name|direction|port", e.g. "测试端口|入站|8080".
            string[] Names() => UiThread.Run(() => list.Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text + "|" + i.SubItems[3].Text).ToArray());
            try
            {
                Assert.True(StubEnvironment.WaitFor(() => Names().Length >= 2, 10000));
                Assert.Contains(Names(), n => n.Contains("|入站|"));
                Assert.Contains(Names(), n => n.Contains("|出站|"));

                UiThread.Run(() =>
                {
                    form.Field<TextBox>("_nameTextBox").Text = "测试端口";
                    // 70000 is above the largest TCP port, 65535, so adding must be refused with
                    // an "输入错误" box.
                    form.Field<TextBox>("_portTextBox").Text = "70000";
                });
                form.Click("_addButton");
                Assert.True(DialogDriver<Form>.CloseWindow("输入错误"));

                UiThread.Run(() => form.Field<TextBox>("_portTextBox").Text = "8080");
                form.Click("_addButton");
                Assert.True(StubEnvironment.WaitFor(() => Names().Contains("测试端口|入站|8080"), 10000));
                // The rule is added inbound, allow, TCP, with the name and port from the form.
                Assert.Contains("netsh.exe advfirewall firewall add rule name=测试端口 dir=in action=allow protocol=TCP localport=8080", StubEnvironment.Commands());

                UiThread.Run(() => list.Items.Cast<ListViewItem>().First(i => i.Text == "测试端口").Selected = true);
                form.Click("_deleteButton");
                Assert.True(DialogDriver<Form>.AnswerWindow("确认删除", DialogResult.Yes));
                Assert.True(StubEnvironment.WaitFor(() => !Names().Any(n => n.StartsWith("测试端口")), 10000));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ServicesQuickLaunchListsFiltersStopsAndStartsAService()
        {
            // 像详情面板的“快速启动”按钮一样，经服务工具的 ShowExtensions 打开窗口
            var parent = UiThread.Run(() => { var f = new Form(); f.Show(); return f; });
            // Post queues the call without waiting, so the test can go on to find the window in
            // Application.OpenForms.
            UiThread.Post(() => new ServicesManagementTool().ShowExtensions(parent));
            ServiceQuickLaunchForm window = null;
            ListView list = null;
            // Service state is read from column 4 of the tab-separated line in the
            // WINSTUB_SERVICES file, e.g. "Stopped".
            string State(string name) => File.ReadAllLines(Environment.GetEnvironmentVariable("WINSTUB_SERVICES")).First(l => l.StartsWith(name + "\t")).Split('\t')[3];
            void Select(string serviceName) => UiThread.Run(() => list.Items.Cast<ListViewItem>().First(i => i.Text == serviceName).Selected = true);
            // Clicks are posted because each opens a message box that would block a synchronous
            // call until it closed.
            void Click(string button) => UiThread.Post(PrivateField.Get<Button>(window, button).PerformClick);
            try
            {
                Assert.True(StubEnvironment.WaitFor(() => (window = UiThread.Run(() => Application.OpenForms.OfType<ServiceQuickLaunchForm>().FirstOrDefault(f => f.Visible))) != null, 10000));
                list = PrivateField.Get<ListView>(window, "_servicesListView");
                // This wait's result is ignored; the next line asserts so a failure reports the
                // actual count.
                StubEnvironment.WaitFor(() => UiThread.Run(() => list.Items.Count) == 10, 10000);
                Assert.Equal(10, UiThread.Run(() => list.Items.Count));
                UiThread.Run(() => PrivateField.Get<TextBox>(window, "_searchTextBox").Text = "Windows");
                // The search "Windows" must leave 4 of the 10 services.
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => list.Items.Count) == 4, 5000));

                Select("W32Time");
                // Stopping asks for confirmation, answered Yes, and then shows a success box. The
                // state file must then say Stopped.
                Click("_stopButton");
                Assert.True(DialogDriver<Form>.AnswerWindow("确认", DialogResult.Yes));
                Assert.True(DialogDriver<Form>.CloseWindow("成功"));
                Assert.Equal("Stopped", State("W32Time"));

                Select("W32Time");
                // 关闭消息框之后程序才刷新所选服务、启用启动按钮
                Assert.True(StubEnvironment.WaitFor(() => UiThread.Run(() => PrivateField.Get<Button>(window, "_startButton").Enabled), 5000));
                Click("_startButton");
                Assert.True(DialogDriver<Form>.CloseWindow("成功"));
                Assert.Equal("Running", State("W32Time"));
            }
            finally
            {
                UiThread.Run(() =>
                {
                    // window stays null if the form never appeared, or may already be disposed.
                    if (window != null && !window.IsDisposed) window.Close();
                    parent.Close();
                });
            }
        }
    }
}
