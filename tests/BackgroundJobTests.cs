using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using _ixlato.Core.Configuration;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Managers;
using _ixlato.Core.Models;
using _ixlato.Tools.UtilityTools;
using _ixlato.UI.Forms;
using Xunit;

namespace ixlato.Tests
{
    /// <summary>
    /// These tests share singletons, one-time stub state and the UI thread, so each test restores
    /// the settings it changes before it returns.
    /// </summary>
    public class BackgroundJobTests
    {
        /// <summary>
        /// InactivityConfig.Instance is shared, so every test sets all the fields it depends on
        /// again. It does not count on defaults or on what an earlier test left behind.
        /// </summary>
        private static InactivityConfig ConfigureInactivity(InactivityActionExecutor.InactivityActionType action, bool force)
        {
            var config = InactivityConfig.Instance;
            // With a 1-minute timeout, the 90000 ms of idle time set below (90 s) is past it.
            config.TimeoutMinutes = 1;
            config.ActionType = action;
            config.ForceAction = force;
            // A 1-second check interval lets the monitor react well within the waits of a few
            // seconds used below.
            config.CheckIntervalSeconds = 1;
            // Without a notification, the forced action runs with no window that has to be closed
            // first.
            config.ShowNotification = false;
            return config;
        }

        [Fact]
        public void InactivityPastTheTimeoutRunsTheForcedActionAndReportsIt()
        {
            ConfigureInactivity(InactivityActionExecutor.InactivityActionType.Shutdown, true);
            var manager = UiThread.Run(() => new InactivityManager());
            InactivityActionExecutedEventArgs executed = null;
            manager.ActionExecuted += (s, e) => executed = e;
            try
            {
                UiThread.Run(() => Assert.True(manager.StartMonitoring().IsSuccess));
                // The monitor now sees 90 s of idle time, which is 30 s past the 60-second
                // timeout. The duration check below relies on this value.
                Environment.SetEnvironmentVariable("USER32_STUB_IDLE_MS", "90000");
                Assert.True(StubEnvironment.WaitFor(() => executed != null, 10000));
                Assert.Equal(InactivityActionExecutor.InactivityActionType.Shutdown, executed.ActionType);
                Assert.True(executed.Result.IsSuccess);
                // The action is reported before its command is known to be recorded, so the
                // command gets its own wait.
                Assert.True(StubEnvironment.WaitFor(() => StubEnvironment.Commands().Contains("shutdown.exe /s /t 0 /f"), 5000));
                Assert.True(manager.GetStatusInfo().InactivityDuration >= TimeSpan.FromSeconds(90));
            }
            finally
            {
                // Cleared in finally so that later tests do not start out idle.
                Environment.SetEnvironmentVariable("USER32_STUB_IDLE_MS", null);
                UiThread.Run(() => { manager.Dispose(); NotificationManager.Dispose(); });
            }
        }

        [Fact]
        public void InactivityWithoutForceAsksFirstAndDoesNothingWhenRefused()
        {
            // 通知时间不小于超时时间的配置被拒绝：只显示验证错误，不说已保存
            ConfigureInactivity(InactivityActionExecutor.InactivityActionType.LockScreen, false);
            var form = new DialogDriver<InactivityManagerForm>(() => new InactivityManagerForm());
            UiThread.Run(() =>
            {
                form.Field<CheckBox>("_showNotificationCheckBox").Checked = true;
                // 60 notification minutes against a 1-minute timeout is not less than the timeout,
                // so saving must be refused.
                form.Field<NumericUpDown>("_notificationMinutesNumericUpDown").Value = 60;
            });
            form.Click("_saveButton");
            Assert.True(DialogDriver<Form>.CloseWindow("错误"));
            // WaitFor gives up after 1000 ms. A false result means no "成功" window appeared in that
            // time.
            Assert.False(StubEnvironment.WaitFor(() => UiThread.Run(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == "成功")), 1000));
            form.Close();

            // The form's save attempt may have touched the shared config, so it is set again
            // before the monitor is built.
            ConfigureInactivity(InactivityActionExecutor.InactivityActionType.LockScreen, false);
            var manager = UiThread.Run(() => new InactivityManager());
            bool executed = false;
            manager.ActionExecuted += (s, e) => executed = true;
            try
            {
                UiThread.Run(() => manager.StartMonitoring());
                var commands = StubEnvironment.CommandsDuring(() =>
                {
                    Environment.SetEnvironmentVariable("USER32_STUB_IDLE_MS", "90000");
                    // Without force, a "无活动超时" prompt appears. CloseWindow answers it with Cancel,
                    // which counts as refusing the action.
                    Assert.True(DialogDriver<Form>.CloseWindow("无活动超时"));
                });
                Assert.False(executed);
                Assert.DoesNotContain("LockWorkStation", commands);
            }
            finally
            {
                Environment.SetEnvironmentVariable("USER32_STUB_IDLE_MS", null);
                UiThread.Run(() => { manager.Dispose(); NotificationManager.Dispose(); });
            }

            // 后台模式：工具窗口中开始监控后关闭窗口，监控继续
            ConfigureInactivity(InactivityActionExecutor.InactivityActionType.LockScreen, false);
            ToolExecutionResult result = null;
            // Execute does not return while the tool window is open, so it is posted and result
            // stays null until the window closes.
            UiThread.Post(() => result = new InactivityTool().Execute());
            InactivityManagerForm window = null;
            Assert.True(StubEnvironment.WaitFor(() => (window = UiThread.Run(() => Application.OpenForms.OfType<InactivityManagerForm>().FirstOrDefault())) != null));
            // The monitor is read before the window closes, so it can still be checked and
            // disposed after the window is gone.
            var monitor = PrivateField.Get<InactivityManager>(window, "_inactivityManager");
            try
            {
                UiThread.Run(() => PrivateField.Get<CheckBox>(window, "_backgroundModeCheckBox").Checked = true);
                // Posted because the click shows a "成功" message box, and a synchronous call would
                // block on it.
                UiThread.Post(PrivateField.Get<Button>(window, "_startButton").PerformClick);
                Assert.True(DialogDriver<Form>.CloseWindow("成功"));
                UiThread.Run(() => window.Close());
                Assert.True(StubEnvironment.WaitFor(() => result != null));
                Assert.True(UiThread.Run(() => window.IsDisposed));
                // With background mode on, closing and disposing the window leaves the monitor
                // running.
                Assert.True(monitor.IsRunning);
            }
            finally
            {
                UiThread.Run(() => { monitor.Dispose(); NotificationManager.Dispose(); });
                // BackgroundMode lives on the shared config and would otherwise carry into later
                // tests.
                InactivityConfig.Instance.BackgroundMode = false;
            }
        }

        [Fact]
        public void AutoShutdownSetsADelayRefusesAPastTimeAndCancels()
        {
            var driver = new DialogDriver<AutoShutdownDialog>(() => new AutoShutdownDialog());
            try
            {
                var commands = StubEnvironment.CommandsDuring(() =>
                {
                    UiThread.Run(() => driver.Field<NumericUpDown>("_delayMinutesUpDown").Value = 10);
                    driver.Click("_delayExecuteButton");
                    Assert.True(DialogDriver<Form>.CloseWindow("设置成功"));
                });
                // 10 minutes becomes a delay of 10 × 60 = 600 seconds.
                Assert.Equal(new[] { "shutdown.exe /s /t 600" }, commands);

                commands = StubEnvironment.CommandsDuring(() =>
                {
                    UiThread.Run(() =>
                    {
                        driver.Field<TabControl>("_tabControl").SelectedIndex = 1;
                        // Yesterday at 12:00 is in the past whatever the current time is, so no
                        // command may be issued.
                        driver.Field<DateTimePicker>("_scheduledDatePicker").Value = DateTime.Today.AddDays(-1);
                        driver.Field<DateTimePicker>("_scheduledTimePicker").Value = DateTime.Today.AddHours(12);
                    });
                    driver.Click("_scheduledExecuteButton");
                    Assert.True(DialogDriver<Form>.CloseWindow("错误"));
                });
                Assert.Empty(commands);
                Assert.Equal("设定的关机时间必须晚于当前时间", UiThread.Run(() => driver.Field<Label>("_statusLabel").Text));

                // 有23:00的每日任务时，其他时间的每日任务也按前缀删除
                Assert.True(new ShutdownAutorunTask(new TimeSpan(23, 0, 0), false).Execute());
                commands = StubEnvironment.CommandsDuring(() =>
                {
                    driver.Click("_cancelTaskButton");
                    Assert.True(DialogDriver<Form>.CloseWindow("取消成功"));
                });
                // The pending shutdown is aborted before any scheduled task is deleted.
                Assert.Equal("shutdown.exe /a", commands[0]);
                Assert.Contains("schtasks.exe /Delete /TN AutoShutdown_关机_2300 /F", commands);
                Assert.Contains(commands, c => c.StartsWith("powershell.exe") && c.Contains("AutoShutdown_*"));
            }
            finally
            {
                driver.Close();
            }
        }

        [Fact]
        public void DailyShutdownTaskIsSavedScheduledRescheduledAndUnscheduled()
        {
            var manager = AutorunTaskManager.Instance;
            var task = new ShutdownAutorunTask(new TimeSpan(23, 0, 0), false);
            var commands = StubEnvironment.CommandsDuring(() => manager.AddTask(task));
            // The task name ends in the time as HHmm, so 23:00 gives "2300". A shutdown task runs
            // "shutdown /s /t 0" daily.
            Assert.Contains(commands, c => c.StartsWith("schtasks.exe /Create /TN AutoShutdown_关机_2300 /TR \"shutdown /s /t 0\" /SC DAILY /ST 23:00"));
            string saved = File.ReadAllText(AppPaths.AutorunTasksFile);
            Assert.Contains("23:00:00", saved);

            task.ExecutionTime = new TimeSpan(22, 30, 0);
            task.IsRestart = true;
            // Changing the time and kind deletes the task under its old name and creates one under
            // the new name (重启_2230).
            commands = StubEnvironment.CommandsDuring(() => manager.UpdateTask(task));
            Assert.Contains("schtasks.exe /Delete /TN AutoShutdown_关机_2300 /F", commands);
            Assert.Contains(commands, c => c.StartsWith("schtasks.exe /Create /TN AutoShutdown_重启_2230"));

            commands = StubEnvironment.CommandsDuring(() => manager.SetTaskEnabled(task.Id, false));
            // Disabling deletes only the scheduled task and creates nothing.
            Assert.Equal(new[] { "schtasks.exe /Delete /TN AutoShutdown_重启_2230 /F" }, commands);
            // The stub's schtasks.txt being empty shows that no task stays registered.
            Assert.Empty(File.ReadAllLines(Path.Combine(StubEnvironment.StateDirectory, "schtasks.txt")));

            manager.RemoveTask(task.Id);
            // After removal, the name can be used again.
            Assert.False(manager.IsTaskNameDuplicate(task.Name, null));
        }
    
        [Fact]
        public void TaskEditDialogStaysOpenOnInvalidInputAndBuildsTheTask()
        {
            var driver = new DialogDriver<AutorunTaskEditDialog>(() => new AutorunTaskEditDialog());
            try
            {
                // An empty name is rejected, and the dialog stays open.
                UiThread.Run(() => driver.Field<TextBox>("_nameTextBox").Text = "");
                driver.Click("_okButton");
                Assert.True(DialogDriver<Form>.CloseWindow("输入错误"));
                Assert.True(UiThread.Run(() => driver.Dialog.Visible));

                UiThread.Run(() =>
                {
                    driver.Field<DateTimePicker>("_timePicker").Value = DateTime.Today.AddHours(22).AddMinutes(15);
                    driver.Field<RadioButton>("_restartRadio").Checked = true;
                });
                driver.Click("_okButton");
                Assert.Equal(DialogResult.OK, driver.WaitClosed());
                var task = Assert.IsType<ShutdownAutorunTask>(driver.Dialog.Task);
                // The name is built from the picked time and the restart choice.
                Assert.Equal(("每日22:15重启", new TimeSpan(22, 15, 0), true), (task.Name, task.ExecutionTime, task.IsRestart));
            }
            finally
            {
                driver.Close();
            }
        }

        [Fact]
        public void BackgroundServicesStartAtInitializeWhenTheirSettingsSaySo()
        {
            var binding = new HotkeyBinding { Name = "后台", TriggerKeyCode = 0x77, Modifiers = 2, BindingType = 1, TextContent = "x" };
            var item = new QuickCopyItem { Name = "后台", PasteKeyCode = 0x78, PasteModifiers = 2 };
            var task = new ShutdownAutorunTask(new TimeSpan(21, 15, 0), false);
            UiThread.Run(() =>
            {
                GlobalHotkeyManager.Instance.AddHotkeyBinding(binding);
                // Both managers are turned off here, so only their background-mode settings can
                // start them in Initialize.
                GlobalHotkeyManager.Instance.IsEnabled = false;
                QuickCopyManager.Instance.AddItem(item);
                QuickCopyManager.Instance.IsEnabled = false;
            });
            AutorunTaskManager.Instance.AddTask(task);
            // The setting is written directly to the file that Initialize reads.
            File.WriteAllText(AppPaths.HotkeySettingsFile, "<Settings><BackgroundMode>true</BackgroundMode></Settings>");
            AppConfig.Instance.SetBool("AppSettings", "QuickCopyBackgroundMode", true);
            var timeSync = TimeSyncManager.Instance.GetSettings();
            timeSync.EnableScheduledSync = timeSync.EnableBackgroundSync = true;
            TimeSyncManager.Instance.SaveSettings(timeSync);
            ConfigureInactivity(InactivityActionExecutor.InactivityActionType.LockScreen, false).BackgroundMode = true;
            var services = BackgroundServiceManager.Instance;
            try
            {
                var commands = StubEnvironment.CommandsDuring(() => UiThread.Run(services.Initialize));
                foreach (var name in new[] { "快捷键绑定", "快捷复制粘贴", "无动作时", "自动化任务", "时间同步服务" })
                    Assert.True(services.IsServiceRunning(name), name);
                // Initialize registers the saved 21:15 task under the name ending in "2115".
                Assert.Contains(commands, c => c.StartsWith("schtasks.exe /Create /TN AutoShutdown_关机_2115"));

                // 再次启动无动作服务时，原来的监控先停止
                var inactivity = services.GetService("无动作时");
                var first = PrivateField.Get<InactivityManager>(inactivity, "_inactivityManager");
                // Starting the service again must stop the monitor it already holds rather than
                // leave two running.
                Assert.True(UiThread.Run(() => services.StartService("无动作时")).IsSuccess);
                Assert.False(first.IsRunning);
            }
            finally
            {
                UiThread.Run(() =>
                {
                    // Services are stopped before their bindings and items are removed.
                    services.StopAll();
                    NotificationManager.Dispose();
                    GlobalHotkeyManager.Instance.RemoveHotkeyBinding(binding.Id);
                    QuickCopyManager.Instance.DeleteItem(item.Id);
                });
                AutorunTaskManager.Instance.RemoveTask(task.Id);
                File.Delete(AppPaths.HotkeySettingsFile);
                AppConfig.Instance.SetBool("AppSettings", "QuickCopyBackgroundMode", false);
                timeSync.EnableScheduledSync = timeSync.EnableBackgroundSync = false;
                TimeSyncManager.Instance.SaveSettings(timeSync);
                InactivityConfig.Instance.BackgroundMode = false;
            }
        }
    }
}
