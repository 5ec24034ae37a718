using _ixlato.Core.Interfaces;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 定时任务操作类型
    /// </summary>
    public enum AutorunTaskAction
    {
        /// <summary>
        /// 添加任务
        /// </summary>
        Added,
        
        /// <summary>
        /// 更新任务
        /// </summary>
        Updated,
        
        /// <summary>
        /// 移除任务
        /// </summary>
        Removed
    }
}
