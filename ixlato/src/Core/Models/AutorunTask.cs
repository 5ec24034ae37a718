/*
 * Models scheduled automatic tasks. AutorunTask holds the shared settings, stamps a new GUID id
 * and the creation times, and validates that Id, Name and ToolName are non-empty; its own Execute
 * does nothing and reports false. ShutdownAutorunTask fills those fields for a daily shutdown or
 * restart at ExecutionTime. When executed, it passes that time and the restart flag to
 * AutoShutdownTool.ExecuteDailyShutdown and turns the result, or any exception, into a bool.
 */
using System;
using _ixlato.Core.Interfaces;
using _ixlato.Tools.UtilityTools;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// 基础自动任务类
    /// </summary>
    public class AutorunTask : IAutorunTask
    {
        public AutorunTask()
        {
            // Each new task gets a fresh GUID string, so Id already passes the base validation
            // before Name and ToolName are set.
            Id = Guid.NewGuid().ToString();
            CreatedTime = DateTime.Now;
            LastModifiedTime = DateTime.Now;
            IsEnabled = true;
        }

        #region IAutorunTask implementation
        
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ToolName { get; set; }
        public bool IsEnabled { get; set; }
        public TimeSpan ExecutionTime { get; set; }
        public AutorunTaskType TaskType { get; set; }
        public string Parameters { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastModifiedTime { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// 执行任务（基类默认实现，不执行任何操作）
        /// </summary>
        public virtual bool Execute()
        {
            // A task of the base type is reported as failed when run; subclasses supply the real
            // work by overriding this.
            return false;
        }

        /// <summary>
        /// 验证任务配置是否有效
        /// </summary>
        public virtual bool ValidateConfiguration()
        {
            // Name starts unset, so a default-constructed base task fails here until a caller
            // assigns both Name and ToolName.
            if (string.IsNullOrEmpty(Id) || string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(ToolName))
            {
                return false;
            }
            return true;
        }

        #endregion
    }

    /// <summary>
    /// 自动关机任务类
    /// </summary>
    public class ShutdownAutorunTask : AutorunTask
    {
        public ShutdownAutorunTask()
        {
            ToolName = "自动关机";
            TaskType = AutorunTaskType.Daily;
            IsRestart = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so ToolName, TaskType and the timestamps
        /// are set before the time and flag are applied.
        /// </summary>
        public ShutdownAutorunTask(TimeSpan executionTime, bool isRestart)
            : this()
        {
            ExecutionTime = executionTime;
            IsRestart = isRestart;
            // Hours and minutes are padded to two digits. For example, 7:05 with isRestart false
            // yields 每日07:05关机; seconds and days are not shown.
            Name = $"每日{executionTime.Hours:00}:{executionTime.Minutes:00}{(isRestart ? "重启" : "关机")}";
            Description = $"每日{executionTime.Hours:00}:{executionTime.Minutes:00}自动{(isRestart ? "重启" : "关机")}系统";
        }

        /// <summary>
        /// 关机请求是否为重启
        /// </summary>
        public bool IsRestart { get; set; }

        /// <summary>
        /// 执行自动关机任务
        /// </summary>
        public override bool Execute()
        {
            // 创建系统定时任务
            return CreateScheduledTask();
        }

        /// <summary>
        /// 创建系统定时任务
        /// </summary>
        private bool CreateScheduledTask()
        {
            try
            {
                // 使用AutoShutdownTool生成脚本和定时任务
                ToolExecutionResult result = AutoShutdownTool.ExecuteDailyShutdown(ExecutionTime, IsRestart);
                
                return result.Success;
            }
            catch
            {
                // Any exception from the tool is swallowed and reported only as false.
                return false;
            }
        }
        
        /// <summary>
        /// 验证任务配置是否有效
        /// </summary>
        public override bool ValidateConfiguration()
        {
            if (!base.ValidateConfiguration())
            {
                return false;
            }
            
            // 检查执行时间是否有效
            if (ExecutionTime.TotalHours >= 24 || ExecutionTime.TotalMinutes < 0)
            {
                return false;
            }
            
            return true;
        }
    }
}
