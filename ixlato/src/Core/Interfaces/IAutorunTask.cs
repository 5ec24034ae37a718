using System;

namespace _ixlato.Core.Interfaces
{
    /// <summary>
    /// 定时任务类型
    /// </summary>
    public enum AutorunTaskType
    {
        /// <summary>
        /// 每日任务
        /// </summary>
        Daily,
        
        /// <summary>
        /// 每周任务
        /// </summary>
        Weekly,
        
        /// <summary>
        /// 启动时任务
        /// </summary>
        Startup
    }

    /// <summary>
    /// 定时任务接口
    /// 定义定时任务的基本行为
    /// </summary>
    public interface IAutorunTask
    {
        /// <summary>
        /// 任务唯一标识
        /// </summary>
        string Id { get; set; }
        
        /// <summary>
        /// 任务名称
        /// </summary>
        string Name { get; }
        
        /// <summary>
        /// 任务描述
        /// </summary>
        string Description { get; }
        
        /// <summary>
        /// 关联的系统工具名称
        /// </summary>
        string ToolName { get; }
        
        /// <summary>
        /// 是否启用
        /// </summary>
        bool IsEnabled { get; set; }
        
        /// <summary>
        /// 执行时间
        /// </summary>
        TimeSpan ExecutionTime { get; set; }
        
        /// <summary>
        /// 任务类型
        /// </summary>
        AutorunTaskType TaskType { get; }
        
        /// <summary>
        /// 执行任务
        /// </summary>
        /// <returns>是否执行成功</returns>
        bool Execute();
        
        /// <summary>
        /// 验证任务配置
        /// </summary>
        /// <returns>是否配置有效</returns>
        bool ValidateConfiguration();
    }
}
