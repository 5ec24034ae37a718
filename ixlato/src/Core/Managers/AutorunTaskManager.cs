/*
 * Keeps the list of auto-run tasks in memory and in an XML file, and keeps Windows scheduled tasks
 * in step with each task's enabled state and time. Every change follows the same order: change the
 * list, reschedule or cancel, rewrite the file, then raise TaskChanged. _scheduledNames records
 * which schedule name was created for each task id, so a later change can delete that exact
 * schedule. At startup, tasks marked enabled are taken as already scheduled, and nothing new is
 * created for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using _ixlato.Core.Configuration;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Tools.UtilityTools;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 自动任务改变事件参数
    /// </summary>
    public class AutorunTaskChangedEventArgs : EventArgs
    {
        public AutorunTaskAction Action { get; }
        public IAutorunTask Task { get; }

        public AutorunTaskChangedEventArgs(AutorunTaskAction action, IAutorunTask task)
        {
            Action = action;
            Task = task;
        }
    }

    /// <summary>
    /// 自动任务管理器：保存任务列表，并使Windows计划任务与任务的启用状态和时间一致
    /// </summary>
    public class AutorunTaskManager
    {
        /// <summary>
        /// Lazy builds the single instance on first access, so the file is read on the first use of
        /// Instance.
        /// </summary>
        private static readonly Lazy<AutorunTaskManager> _instance = new Lazy<AutorunTaskManager>(() => new AutorunTaskManager());
        public static AutorunTaskManager Instance => _instance.Value;

        /// <summary>
        /// List order is the order written to the file. The Tasks getter hands out a copy, so
        /// callers cannot add or remove entries without going through the manager.
        /// </summary>
        private readonly List<IAutorunTask> _tasks = new List<IAutorunTask>();

        // 每个任务当前在Windows中计划的任务名称，修改、禁用或删除时据此删除旧计划
        private readonly Dictionary<string, string> _scheduledNames = new Dictionary<string, string>();

        /// <summary>
        /// 任务改变事件
        /// </summary>
        public event EventHandler<AutorunTaskChangedEventArgs> TaskChanged;

        /// <summary>
        /// 所有任务
        /// </summary>
        public List<IAutorunTask> Tasks => new List<IAutorunTask>(_tasks);

        private AutorunTaskManager()
        {
            LoadTasks();
        }

        /// <summary>
        /// 添加任务
        /// </summary>
        public void AddTask(IAutorunTask task)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));

            _tasks.Add(task);
            // The schedule is applied before saving, so the saved state reflects any schedule that
            // could not be created. The event fires last.
            ApplySchedule(task);
            SaveTasks();
            TaskChanged?.Invoke(this, new AutorunTaskChangedEventArgs(AutorunTaskAction.Added, task));
        }

        /// <summary>
        /// 更新任务（任务已在原处修改）
        /// </summary>
        public void UpdateTask(IAutorunTask task)
        {
            // A task that is not in the list is ignored without error.
            if (task == null || !_tasks.Contains(task))
                return;

            ApplySchedule(task);
            SaveTasks();
            TaskChanged?.Invoke(this, new AutorunTaskChangedEventArgs(AutorunTaskAction.Updated, task));
        }

        /// <summary>
        /// 删除任务
        /// </summary>
        public void RemoveTask(string id)
        {
            var task = _tasks.FirstOrDefault(t => t.Id == id);
            if (task == null)
                return;

            _tasks.Remove(task);
            // Removes the schedule recorded for this id. If none was recorded, nothing is
            // cancelled.
            CancelSchedule(id);
            SaveTasks();
            TaskChanged?.Invoke(this, new AutorunTaskChangedEventArgs(AutorunTaskAction.Removed, task));
        }

        /// <summary>
        /// 启用或禁用任务
        /// </summary>
        public void SetTaskEnabled(string id, bool enabled)
        {
            var task = _tasks.FirstOrDefault(t => t.Id == id);
            if (task == null)
                return;

            task.IsEnabled = enabled;
            // When a task is disabled, ApplySchedule works out a null name, so its existing
            // schedule is cancelled.
            UpdateTask(task);
        }

        /// <summary>
        /// 任务名称是否已被其他任务使用
        /// </summary>
        public bool IsTaskNameDuplicate(string name, string excludeId)
        {
            // excludeId lets a task being edited keep its own name. The == comparison is
            // case-sensitive.
            return _tasks.Any(t => t.Id != excludeId && t.Name == name);
        }

        /// <summary>
        /// Windows计划任务名称，与AutoShutdownTool.ExecuteDailyShutdown创建的名称相同
        /// </summary>
        private static string GetScheduleName(IAutorunTask task)
        {
            bool isRestart = (task as ShutdownAutorunTask)?.IsRestart ?? false;
            // For example, a restart task at 07:05 gives "AutoShutdown_重启_0705". Any task that is
            // not a ShutdownAutorunTask uses "关机".
            return $"AutoShutdown_{(isRestart ? "重启" : "关机")}_{task.ExecutionTime.Hours:00}{task.ExecutionTime.Minutes:00}";
        }

        /// <summary>
        /// 启用的任务按当前时间计划，旧的计划（禁用或时间改变后）被删除
        /// </summary>
        private void ApplySchedule(IAutorunTask task)
        {
            // A null name means the task should not be scheduled. If it matches the recorded name,
            // nothing changes. For example, moving an enabled task from 22:30 to 23:00 makes
            // "_2230" differ from "_2300", so the old schedule is cancelled and Execute runs.
            string name = task.IsEnabled ? GetScheduleName(task) : null;
            _scheduledNames.TryGetValue(task.Id, out string scheduled);
            if (scheduled == name)
                return;

            CancelSchedule(task.Id);
            if (name != null)
            {
                // A name is recorded only when Execute returns true. After a failure no name is
                // stored, so the next ApplySchedule tries again.
                if (task.Execute())
                    _scheduledNames[task.Id] = name;
                else
                    LogManager.LogWarning($"创建计划任务失败：{task.Name}");
            }
        }

        private void CancelSchedule(string id)
        {
            if (_scheduledNames.TryGetValue(id, out string scheduled))
            {
                AutoShutdownTool.CancelSpecificShutdownTask(scheduled);
                _scheduledNames.Remove(id);
            }
        }

        private void LoadTasks()
        {
            try
            {
                if (!File.Exists(AppPaths.AutorunTasksFile))
                    return;

                foreach (var element in XDocument.Load(AppPaths.AutorunTasksFile).Root.Elements("Task"))
                {
                    // The tool name "自动关机" selects ShutdownAutorunTask. A missing IsRestart
                    // attribute reads as false.
                    AutorunTask task = (string)element.Attribute("ToolName") == "自动关机"
                        ? new ShutdownAutorunTask { IsRestart = (bool?)element.Attribute("IsRestart") ?? false }
                        : new AutorunTask();
                    task.Id = (string)element.Attribute("Id");
                    task.Name = (string)element.Attribute("Name");
                    task.Description = (string)element.Attribute("Description");
                    task.ToolName = (string)element.Attribute("ToolName");
                    task.IsEnabled = (bool?)element.Attribute("IsEnabled") ?? false;
                    // TimeSpan.Parse and Enum.Parse throw on missing or malformed values. The
                    // catch then ends loading, and tasks added before that point stay in the list.
                    task.ExecutionTime = TimeSpan.Parse((string)element.Attribute("ExecutionTime"));
                    task.TaskType = (AutorunTaskType)Enum.Parse(typeof(AutorunTaskType), (string)element.Attribute("TaskType"));
                    _tasks.Add(task);

                    // 已启用的任务在上次运行时已计划
                    if (task.IsEnabled)
                        _scheduledNames[task.Id] = GetScheduleName(task);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("加载自动任务失败", ex);
            }
        }

        private void SaveTasks()
        {
            try
            {
                AppPaths.EnsureDataDirectoryExists();
                // The whole file is rewritten from the list on each save. ExecutionTime and
                // TaskType are written in forms that TimeSpan.Parse and Enum.Parse read back.
                // IsRestart is written as false for tasks that are not shutdown tasks.
                new XDocument(new XElement("AutorunTasks", _tasks.Select(task => new XElement("Task",
                    new XAttribute("Id", task.Id),
                    new XAttribute("Name", task.Name ?? ""),
                    new XAttribute("Description", task.Description ?? ""),
                    new XAttribute("ToolName", task.ToolName ?? ""),
                    new XAttribute("IsEnabled", task.IsEnabled),
                    new XAttribute("ExecutionTime", task.ExecutionTime.ToString()),
                    new XAttribute("TaskType", task.TaskType),
                    new XAttribute("IsRestart", (task as ShutdownAutorunTask)?.IsRestart ?? false)))))
                    .Save(AppPaths.AutorunTasksFile);
            }
            catch (Exception ex)
            {
                LogManager.LogError("保存自动任务失败", ex);
            }
        }
    }
}
