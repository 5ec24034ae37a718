/*
 * Sets up and cancels Windows shutdowns and restarts by starting hidden command-line tools and
 * wrapping each outcome in a ToolExecutionResult, so exceptions are caught and returned instead of
 * thrown. ExecuteInternal only shows a modal dialog, and the public static methods do the actual
 * work. One-off delays and target times go to shutdown.exe as a relative /t timer, while daily
 * runs become schtasks.exe tasks named AutoShutdown_{action}_{HHmm}. CancelShutdown first aborts
 * any pending timer with shutdown /a. It then deletes daily tasks, first by a fixed list of names
 * and then by the AutoShutdown_ prefix through PowerShell. Apart from the scheduled tasks
 * themselves, the methods share no state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using _ixlato.Core.Abstract;
using _ixlato.Core.Configuration;
using _ixlato.Core.Models;
using _ixlato.Core.Managers;
using _ixlato.UI.Forms;

namespace _ixlato.Tools.UtilityTools
{
    /// <summary>
    /// 自动关机工具
    /// </summary>
    public class AutoShutdownTool : BaseSystemTool
    {
        public override string Name => "自动关机";
        
        public override string Description => "支持延时关机/重启和单次定时关机/重启功能";
        
        /// <summary>
        /// SystemIcons.Warning is converted to a new bitmap on every read of the property.
        /// </summary>
        public override Image Icon => SystemIcons.Warning.ToBitmap();

        public override Version MinimumWindowsVersion => new Version(5, 1); // Windows XP+

        /// <summary>
        /// Both outcomes return success, so a cancelled dialog is reported to the launcher as a
        /// completed run, not as an error; only an exception from opening the dialog yields a
        /// failure.
        /// </summary>
        protected override ToolExecutionResult ExecuteInternal()
        {
            try
            {
                // GetMainForm can return null here; the dialog is then shown without an owner
                // instead of failing.
                var mainForm = MainFormManager.GetMainForm();
                // Declared outside the using block so the result can still be checked after the
                // dialog has been disposed.
                DialogResult dialogResult;
                using (var shutdownForm = new AutoShutdownDialog())
                {
                    // 使用ShowDialog确保模态显示
                    dialogResult = mainForm != null 
                        ? shutdownForm.ShowDialog(mainForm)
                        : shutdownForm.ShowDialog();
                }
                
                // Any result other than OK, such as Cancel or closing the window, takes the second
                // branch.
                if (dialogResult == DialogResult.OK)
                {
                    return ToolExecutionResult.CreateSuccess("已成功设置自动关机任务");
                }
                else
                {
                    return ToolExecutionResult.CreateSuccess("用户取消了关机设置");
                }
            }
            catch (Exception ex)
            {
                // The exception is passed along with its message so the caller keeps the full
                // details.
                return ToolExecutionResult.CreateFailure("打开自动关机设置失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 执行延时关机命令
        /// </summary>
        public static ToolExecutionResult ExecuteDelayShutdown(int delayMinutes, bool isRestart, bool force)
        {
            try
            {
                // No range check is made here: zero gives "/t 0", an immediate action, and a large
                // minute count can overflow int before shutdown.exe sees it.
                int seconds = delayMinutes * 60;
                // /r restarts and /s shuts down; e.g. a 30-minute forced restart yields "/r /t
                // 1800 /f".
                string action = isRestart ? "/r" : "/s";
                // With force off the flag is an empty string, which leaves a trailing space in the
                // arguments; shutdown.exe ignores it.
                string forceFlag = force ? "/f" : "";
                string arguments = $"{action} /t {seconds} {forceFlag}";
                
                // No output is redirected, so nothing has to be read from the child process before
                // it is disposed.
                var processInfo = new ProcessStartInfo
                {
                    FileName = "shutdown.exe",
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                // Process.Start only launches shutdown.exe and its exit code is never read, so
                // success means the command started, not that Windows accepted the timer.
                using (var process = Process.Start(processInfo))
                {
                    // A null process is reported as a failure to start shutdown.exe rather than as
                    // an exception.
                    if (process != null)
                    {
                        string message = isRestart ? "重启" : "关机";
                        // The message repeats the minutes as given, not the computed seconds.
                        return ToolExecutionResult.CreateSuccess($"已设置 {delayMinutes} 分钟后{message}");
                    }
                    else
                    {
                        return ToolExecutionResult.CreateFailure("无法启动shutdown命令");
                    }
                }
            }
            catch (Exception ex)
            {
                return ToolExecutionResult.CreateFailure("设置延时关机失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 执行定时关机命令
        /// </summary>
        public static ToolExecutionResult ExecuteScheduledShutdown(DateTime shutdownTime, bool isRestart, bool force)
        {
            try
            {
                // 计算从当前时间到关机时间的秒数
                DateTime now = DateTime.Now;
                // Times equal to or before now are refused here, because they would produce a zero
                // or negative /t value.
                if (shutdownTime <= now)
                {
                    // Example: a time one second in the past returns this failure, and no process
                    // is started.
                    return ToolExecutionResult.CreateFailure("设定的关机时间必须晚于当前时间");
                }
                
                TimeSpan timeUntilShutdown = shutdownTime - now;
                // The cast truncates fractional seconds, e.g. 90.7 seconds ahead becomes "/t 90",
                // so the action may fire up to a second early.
                int seconds = (int)timeUntilShutdown.TotalSeconds;
                
                string action = isRestart ? "/r" : "/s";
                string forceFlag = force ? "/f" : "";
                // E.g. a plain shutdown 90 minutes ahead without force gives "/s /t 5400 ".
                string arguments = $"{action} /t {seconds} {forceFlag}";
                
                var processInfo = new ProcessStartInfo
                {
                    FileName = "shutdown.exe",
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                // As in the delayed case, only the start of shutdown.exe is checked; its exit code
                // is not read.
                using (var process = Process.Start(processInfo))
                {
                    if (process != null)
                    {
                        string message = isRestart ? "重启" : "关机";
                        // The message shows the requested wall-clock time, while the timer itself
                        // is relative, so a later clock change does not move the shutdown.
                        return ToolExecutionResult.CreateSuccess($"已设置在 {shutdownTime:yyyy-MM-dd HH:mm:ss} {message}");
                    }
                    else
                    {
                        return ToolExecutionResult.CreateFailure("无法启动shutdown命令");
                    }
                }
            }
            catch (Exception ex)
            {
                return ToolExecutionResult.CreateFailure("设置定时关机失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 执行每日自动关机（使用Windows计划任务）
        /// </summary>
        public static ToolExecutionResult ExecuteDailyShutdown(TimeSpan shutdownTime, bool isRestart)
        {
            try
            {
                // The action word, 关机 or 重启, is part of the task name, so a daily shutdown and a
                // daily restart at the same minute become separate tasks; e.g. a 22:30 shutdown
                // gives AutoShutdown_关机_2230. Only the Hours and Minutes parts are used, so days
                // and seconds in the TimeSpan are dropped: 1.22:30:45 becomes 2230 and 22:30.
                string action = isRestart ? "重启" : "关机";
                // 每日关机使用固定的任务名称，避免重复创建
                string taskName = $"AutoShutdown_{action}_{shutdownTime.Hours:00}{shutdownTime.Minutes:00}";
                
                // 先删除可能存在的同名任务
                CancelDailyShutdownTask(taskName);
                
                // 创建Windows计划任务
                string shutdownAction = isRestart ? "shutdown /r /t 0" : "shutdown /s /t 0";
                // schtasks /ST expects HH:mm, e.g. 22:30.
                string scheduleTime = $"{shutdownTime.Hours:00}:{shutdownTime.Minutes:00}";
                
                // The task command runs shutdown with /t 0, so it acts as soon as the task fires,
                // and it has no /f. The /F switch lets schtasks overwrite a task of the same name,
                // in addition to the delete done just before.
                var processInfo = new ProcessStartInfo
                {
                    FileName = "schtasks.exe",
                    Arguments = $"/Create /TN \"{taskName}\" /TR \"{shutdownAction}\" /SC DAILY /ST {scheduleTime} /F",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };

                using (var process = Process.Start(processInfo))
                {
                    if (process != null)
                    {
                        // WaitForExit runs before stderr is read; this only works while schtasks
                        // writes little output, since a full redirected pipe would block the child
                        // before it exits.
                        process.WaitForExit();
                        
                        // Exit code 0 is taken to mean the task was created; any other code reads
                        // stderr for the message.
                        if (process.ExitCode == 0)
                        {
                            return ToolExecutionResult.CreateSuccess($"已设置每日 {scheduleTime} {action}");
                        }
                        else
                        {
                            // Only stderr is shown on failure; stdout is redirected but never
                            // read.
                            string error = process.StandardError.ReadToEnd();
                            return ToolExecutionResult.CreateFailure($"创建计划任务失败：{error}");
                        }
                    }
                    else
                    {
                        // Reached when Process.Start returns no process object.
                        return ToolExecutionResult.CreateFailure("无法启动schtasks命令");
                    }
                }
            }
            catch (Exception ex)
            {
                return ToolExecutionResult.CreateFailure("设置每日关机失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 取消关机任务
        /// </summary>
        public static ToolExecutionResult CancelShutdown()
        {
            // Both cancellation paths always run; neither result stops the other.
            try
            {
                // 取消延时关机
                var cancelResult = CancelShutdownCommand();
                
                // 取消每日自动关机（删除计划任务）
                var cancelDailyResult = CancelAllDailyShutdownTasks();
                
                // 如果任何一个成功，就返回成功
                if (cancelResult.Success || cancelDailyResult.Success)
                {
                    return ToolExecutionResult.CreateSuccess("已取消关机任务");
                }
                else
                {
                    // Also reported as success: when neither path succeeds, the result reads as
                    // nothing to cancel rather than as an error.
                    return ToolExecutionResult.CreateSuccess("未找到需要取消的关机任务");
                }
            }
            catch (Exception ex)
            {
                // Both helpers catch their own exceptions and return failures, so this only covers
                // anything that escapes them.
                return ToolExecutionResult.CreateFailure("取消关机任务失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 取消延时关机命令
        /// </summary>
        private static ToolExecutionResult CancelShutdownCommand()
        {
            try
            {
                // shutdown /a aborts a pending timer such as one set by ExecuteDelayShutdown or
                // ExecuteScheduledShutdown; it does not touch scheduled tasks.
                var processInfo = new ProcessStartInfo
                {
                    FileName = "shutdown.exe",
                    Arguments = "/a",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                using (var process = Process.Start(processInfo))
                {
                    if (process != null)
                    {
                        // Waiting makes the abort finish before CancelShutdown moves on to
                        // deleting the daily tasks.
                        process.WaitForExit();
                        // Success is returned whatever the exit code, so "no shutdown pending"
                        // still counts as cancelled, and CancelShutdown then always reports
                        // success when shutdown.exe starts.
                        return ToolExecutionResult.CreateSuccess("已取消延时关机任务");
                    }
                    else
                    {
                        return ToolExecutionResult.CreateFailure("无法启动shutdown命令");
                    }
                }
            }
            catch (Exception ex)
            {
                return ToolExecutionResult.CreateFailure("取消延时关机失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 取消所有每日自动关机任务（删除计划任务）
        /// </summary>
        private static ToolExecutionResult CancelAllDailyShutdownTasks()
        {
            try
            {
                // 尝试删除常见的自动关机任务名称
                string[] commonTaskNames = {
                    "AutoShutdown_关机_2200",  // 22:00关机
                    "AutoShutdown_关机_2300",  // 23:00关机
                    "AutoShutdown_关机_0000",  // 00:00关机
                    "AutoShutdown_重启_2200",  // 22:00重启
                    "AutoShutdown_重启_2300",  // 23:00重启
                    "AutoShutdown_重启_0000"   // 00:00重启
                };

                // Counts only deletions from the fixed list; tasks removed later by the PowerShell
                // pass are not included.
                int deletedCount = 0;

                // Each name gets its own schtasks /Delete run, one after another; a name that does
                // not exist is expected and does not stop the loop.
                foreach (string taskName in commonTaskNames)
                {
                    LogManager.LogInfo("尝试删除任务: " + taskName);
                    
                    var processInfo = new ProcessStartInfo
                    {
                        FileName = "schtasks.exe",
                        Arguments = $"/Delete /TN \"{taskName}\" /F",
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };

                    using (var process = Process.Start(processInfo))
                    {
                        if (process != null)
                        {
                            // Waiting first makes the exit code below available before the streams
                            // are read.
                            process.WaitForExit();
                            
                            // 读取输出和错误信息
                            string output = process.StandardOutput.ReadToEnd();
                            string error = process.StandardError.ReadToEnd();
                            
                            // Only the exit code decides whether the task counts as deleted; the
                            // error text only decides whether a warning is logged.
                            if (process.ExitCode == 0)
                            {
                                deletedCount++;
                                LogManager.LogInfo("成功删除任务: " + taskName);
                            }
                            else
                            {
                                // 如果任务不存在，ExitCode通常是1，这是正常的
                                if (!error.Contains("ERROR: 系统找不到指定的文件"))
                                {
                                    // Other failures are logged, and the loop continues with the
                                    // next name.
                                    LogManager.LogWarning("删除任务 " + taskName + " 失败: " + error);
                                }
                            }
                        }
                    }
                }

                // 其他时间的每日任务只能按前缀删除，所以总是再用更通用的方法
                LogManager.LogInfo("尝试删除所有AutoShutdown_开头的任务");
                // Runs whatever the loop found, so tasks at times outside the list, e.g.
                // AutoShutdown_关机_2230, are also removed.
                var deleteAllResult = DeleteAllAutoShutdownTasks();
                // With nothing deleted from the list, or a failed PowerShell pass, the PowerShell
                // result is returned as is. E.g. 2 list deletions with a PowerShell success give
                // the count message below; 0 list deletions give PowerShell's own success or
                // failure; 2 deletions with a PowerShell failure give that failure.
                if (deletedCount == 0 || !deleteAllResult.Success)
                {
                    return deleteAllResult;
                }

                return ToolExecutionResult.CreateSuccess($"已删除 {deletedCount} 个自动关机任务");
            }
            catch (Exception ex)
            {
                // The exception is logged here as well as returned, since CancelShutdown only
                // inspects the Success flag.
                LogManager.LogError("取消每日关机任务时发生异常", ex);
                return ToolExecutionResult.CreateFailure("取消每日关机任务失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 删除所有AutoShutdown_开头的计划任务
        /// </summary>
        private static ToolExecutionResult DeleteAllAutoShutdownTasks()
        {
            // Get-ScheduledTask lists all tasks, and -like 'AutoShutdown_*' keeps those whose name
            // starts with the prefix. Each match is unregistered with -Confirm:$false, so no
            // prompt waits in the hidden window.
            try
            {
                // 使用PowerShell删除所有以AutoShutdown_开头的任务
                var processInfo = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-Command \"Get-ScheduledTask | Where-Object {$_.TaskName -like 'AutoShutdown_*'} | ForEach-Object {Unregister-ScheduledTask -TaskName $_.TaskName -Confirm:$false}\"",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };

                using (var process = Process.Start(processInfo))
                {
                    if (process != null)
                    {
                        // Waits for PowerShell to finish before its output and exit code are read.
                        process.WaitForExit();
                        
                        string output = process.StandardOutput.ReadToEnd();
                        string error = process.StandardError.ReadToEnd();
                        
                        // The output is logged even when it is empty.
                        LogManager.LogInfo("PowerShell删除任务输出: " + output);
                        if (!string.IsNullOrEmpty(error))
                        {
                            LogManager.LogWarning("PowerShell删除任务错误: " + error);
                        }
                        
                        // The exit code of powershell.exe alone decides the result; stderr is only
                        // logged.
                        if (process.ExitCode == 0)
                        {
                            return ToolExecutionResult.CreateSuccess("已删除所有AutoShutdown_开头的任务");
                        }
                        else
                        {
                            return ToolExecutionResult.CreateFailure($"PowerShell删除任务失败，退出码: {process.ExitCode}");
                        }
                    }
                    else
                    {
                        return ToolExecutionResult.CreateFailure("无法启动PowerShell进程");
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("使用PowerShell删除任务时发生异常", ex);
                return ToolExecutionResult.CreateFailure("PowerShell删除任务失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 取消特定的每日关机任务
        /// </summary>
        private static void CancelDailyShutdownTask(string taskName)
        {
            // Called just before a task is created, so a failure here must not stop the creation;
            // errors are only logged.
            try
            {
                // Output is not redirected and the exit code is never checked, so a missing task
                // is passed over silently.
                var processInfo = new ProcessStartInfo
                {
                    FileName = "schtasks.exe",
                    Arguments = $"/Delete /TN \"{taskName}\" /F",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                using (var process = Process.Start(processInfo))
                {
                    if (process != null)
                    {
                        // Waiting makes the delete finish before ExecuteDailyShutdown starts
                        // schtasks /Create.
                        process.WaitForExit();
                        // 删除操作可能会失败（如果任务不存在），但这不应该影响主要功能
                    }
                }
            }
            catch (Exception ex)
            {
                // 删除失败也不应该影响主要功能，只记录日志
                LogManager.LogWarning($"删除计划任务失败: {taskName}, 可能任务本来就不存在", ex);
            }
        }

        /// <summary>
        /// 强制取消特定的自动关机任务
        /// </summary>
        public static ToolExecutionResult CancelSpecificShutdownTask(string taskName)
        {
            try
            {
                // The name is logged as given, before quotes are removed; a null name becomes an
                // empty string below.
                LogManager.LogInfo("尝试删除特定任务: " + taskName);
                
                // 去除引号，避免参数被拆分
                string safeTaskName = (taskName ?? string.Empty).Replace("\"", string.Empty);
                
                var processInfo = new ProcessStartInfo
                {
                    FileName = "schtasks.exe",
                    Arguments = $"/Delete /TN \"{safeTaskName}\" /F",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };

                using (var process = Process.Start(processInfo))
                {
                    if (process != null)
                    {
                        process.WaitForExit();
                        
                        string output = process.StandardOutput.ReadToEnd();
                        string error = process.StandardError.ReadToEnd();
                        
                        LogManager.LogInfo("删除任务 " + taskName + " 输出: " + output);
                        if (!string.IsNullOrEmpty(error))
                        {
                            LogManager.LogInfo("删除任务 " + taskName + " 错误信息: " + error);
                        }
                        
                        // Exit code 0 means the task existed and was deleted.
                        if (process.ExitCode == 0)
                        {
                            LogManager.LogInfo("成功删除任务: " + taskName);
                            return ToolExecutionResult.CreateSuccess($"已删除任务: {taskName}");
                        }
                        else
                        {
                            // 检查是否是任务不存在的错误
                            if (error.Contains("ERROR: 系统找不到指定的文件") || error.Contains("ERROR: The system cannot find the file specified"))
                            {
                                // A missing task counts as success, because the wanted end state,
                                // no such task, already holds; both the Chinese and the English
                                // schtasks texts are matched.
                                LogManager.LogInfo("任务不存在: " + taskName);
                                return ToolExecutionResult.CreateSuccess($"任务不存在: {taskName}");
                            }
                            else
                            {
                                LogManager.LogWarning($"删除任务 {taskName} 失败，退出码: {process.ExitCode}, 错误: {error}");
                                // Any other nonzero exit code is a failure that carries the stderr
                                // text.
                                return ToolExecutionResult.CreateFailure($"删除任务失败: {error}");
                            }
                        }
                    }
                    else
                    {
                        return ToolExecutionResult.CreateFailure("无法启动schtasks进程");
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("删除特定任务时发生异常: " + taskName, ex);
                // Unlike the other methods here, only the message is put in the result; the
                // exception itself is not attached.
                return ToolExecutionResult.CreateFailure("删除任务异常: " + ex.Message);
            }
        }
    }
}
