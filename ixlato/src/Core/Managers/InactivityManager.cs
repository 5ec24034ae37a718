using System;
using System.Runtime.InteropServices;
using _ixlato.Core.Configuration;
using _ixlato.Core.Interfaces;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 无活动状态改变事件参数
    /// </summary>
    public class InactivityStatusChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// 无活动动作执行事件参数
    /// </summary>
    public class InactivityActionExecutedEventArgs : EventArgs
    {
        public InactivityActionExecutor.InactivityActionType ActionType { get; }
        public BackgroundServiceResult Result { get; }

        public InactivityActionExecutedEventArgs(InactivityActionExecutor.InactivityActionType actionType, BackgroundServiceResult result)
        {
            ActionType = actionType;
            Result = result;
        }
    }

    /// <summary>
    /// 无活动状态信息
    /// </summary>
    public class InactivityStatusInfo
    {
        public bool IsRunning { get; set; }
        public DateTime LastActivityTime { get; set; }
        public TimeSpan InactivityDuration { get; set; }
        public int TimeoutMinutes { get; set; }
    }

    /// <summary>
    /// 无活动监控管理器：按检查间隔读取系统空闲时间，超时后执行配置的动作
    /// </summary>
    public class InactivityManager : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        private System.Windows.Forms.Timer _timer;
        private TimeSpan _lastIdleTime;
        private bool _warningShown;
        private bool _actionHandled;
        private bool _checking;

        /// <summary>
        /// 是否正在监控
        /// </summary>
        public bool IsRunning { get; private set; }

        public event EventHandler<InactivityStatusChangedEventArgs> StatusChanged;
        public event EventHandler<InactivityActionExecutedEventArgs> ActionExecuted;

        /// <summary>
        /// 开始监控（计时器在调用线程的消息循环上运行）
        /// </summary>
        public BackgroundServiceResult StartMonitoring()
        {
            try
            {
                if (IsRunning)
                    return BackgroundServiceResult.CreateSuccess("监控已在运行");

                var config = InactivityConfig.Instance;
                _warningShown = false;
                _actionHandled = false;
                _lastIdleTime = GetIdleTime();
                _timer = new System.Windows.Forms.Timer { Interval = Math.Max(1, config.CheckIntervalSeconds) * 1000 };
                _timer.Tick += (s, e) => CheckInactivity();
                _timer.Start();
                IsRunning = true;

                LogManager.LogInfo($"无活动监控已启动，超时 {config.TimeoutMinutes} 分钟，动作：{InactivityActionExecutor.GetActionDisplayName(config.ActionType)}");
                NotificationManager.ShowMonitoringStatusNotification(true);
                StatusChanged?.Invoke(this, new InactivityStatusChangedEventArgs());
                return BackgroundServiceResult.CreateSuccess("监控已启动");
            }
            catch (Exception ex)
            {
                LogManager.LogError("启动无活动监控失败", ex);
                return BackgroundServiceResult.CreateFailure($"启动监控失败：{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 停止监控
        /// </summary>
        public BackgroundServiceResult StopMonitoring()
        {
            try
            {
                if (!IsRunning)
                    return BackgroundServiceResult.CreateSuccess("监控未运行");

                _timer?.Stop();
                _timer?.Dispose();
                _timer = null;
                IsRunning = false;

                LogManager.LogInfo("无活动监控已停止");
                NotificationManager.ShowMonitoringStatusNotification(false);
                StatusChanged?.Invoke(this, new InactivityStatusChangedEventArgs());
                return BackgroundServiceResult.CreateSuccess("监控已停止");
            }
            catch (Exception ex)
            {
                LogManager.LogError("停止无活动监控失败", ex);
                return BackgroundServiceResult.CreateFailure($"停止监控失败：{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 获取当前状态
        /// </summary>
        public InactivityStatusInfo GetStatusInfo()
        {
            TimeSpan idle = GetIdleTime();
            return new InactivityStatusInfo
            {
                IsRunning = IsRunning,
                LastActivityTime = DateTime.Now - idle,
                InactivityDuration = idle,
                TimeoutMinutes = InactivityConfig.Instance.TimeoutMinutes
            };
        }

        /// <summary>
        /// 系统空闲时间（距最后一次键盘或鼠标输入）
        /// </summary>
        private static TimeSpan GetIdleTime()
        {
            var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
            if (!GetLastInputInfo(ref info))
                return TimeSpan.Zero;
            return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - info.dwTime));
        }

        private void CheckInactivity()
        {
            // 确认对话框打开期间计时器仍会触发，避免重入
            if (!IsRunning || _checking)
                return;

            _checking = true;
            try
            {
                var config = InactivityConfig.Instance;
                TimeSpan idle = GetIdleTime();

                // 空闲时间变短说明用户有了新的操作，重新开始计时
                if (idle < _lastIdleTime)
                {
                    _warningShown = false;
                    _actionHandled = false;
                }
                _lastIdleTime = idle;

                TimeSpan remaining = TimeSpan.FromMinutes(config.TimeoutMinutes) - idle;
                if (!_actionHandled)
                {
                    // NotificationMinutes保存的是剩余秒数
                    if (config.ShowNotification && !_warningShown && remaining > TimeSpan.Zero && remaining.TotalSeconds <= config.NotificationMinutes)
                    {
                        _warningShown = true;
                        NotificationManager.ShowInactivityWarning((int)Math.Ceiling(remaining.TotalSeconds), config.ActionType);
                    }

                    if (remaining <= TimeSpan.Zero)
                    {
                        _actionHandled = true;
                        ExecuteTimeoutAction(config);
                    }
                }

                StatusChanged?.Invoke(this, new InactivityStatusChangedEventArgs());
            }
            catch (Exception ex)
            {
                LogManager.LogError("检查无活动状态失败", ex);
            }
            finally
            {
                _checking = false;
            }
        }

        private void ExecuteTimeoutAction(InactivityConfig config)
        {
            string actionName = InactivityActionExecutor.GetActionDisplayName(config.ActionType);
            if (!config.ForceAction &&
                !NotificationManager.ShowConfirmation("无活动超时", $"已经 {config.TimeoutMinutes} 分钟没有操作，是否执行{actionName}？"))
            {
                LogManager.LogInfo($"用户取消了无活动动作：{actionName}");
                return;
            }

            var result = InactivityActionExecutor.ExecuteAction(config.ActionType, config.ForceAction);
            ActionExecuted?.Invoke(this, new InactivityActionExecutedEventArgs(config.ActionType, result));
            NotificationManager.ShowActionExecutedNotification(config.ActionType, result.IsSuccess);
        }

        public void Dispose()
        {
            StopMonitoring();
        }
    }
}
