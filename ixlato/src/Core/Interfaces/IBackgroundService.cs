using _ixlato.Core.Models;

namespace _ixlato.Core.Interfaces
{
    /// <summary>
    /// 后台服务接口
    /// 定义后台服务的基本行为，支持即时模式和后台模式
    /// </summary>
    public interface IBackgroundService
    {
        /// <summary>
        /// 服务名称
        /// </summary>
        string ServiceName { get; }

        /// <summary>
        /// 服务描述
        /// </summary>
        string ServiceDescription { get; }

        /// <summary>
        /// 是否启用后台模式
        /// </summary>
        bool IsBackgroundModeEnabled();

        /// <summary>
        /// 启动后台服务
        /// </summary>
        /// <returns>启动结果</returns>
        BackgroundServiceResult StartBackgroundService();

        /// <summary>
        /// 停止后台服务
        /// </summary>
        /// <returns>停止结果</returns>
        BackgroundServiceResult StopBackgroundService();

        /// <summary>
        /// 检查后台服务是否正在运行
        /// </summary>
        /// <returns>是否正在运行</returns>
        bool IsBackgroundServiceRunning();
    }
}
