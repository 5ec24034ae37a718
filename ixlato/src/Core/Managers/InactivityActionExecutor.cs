using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using _ixlato.Core.Interfaces;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 无活动动作执行器
    /// </summary>
    public static class InactivityActionExecutor
    {
        /// <summary>
        /// 无活动时执行的动作类型
        /// </summary>
        public enum InactivityActionType
        {
            None = 0,
            Shutdown = 1,
            Restart = 2,
            LockScreen = 3
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool LockWorkStation();

        /// <summary>
        /// 获取动作显示名称
        /// </summary>
        public static string GetActionDisplayName(InactivityActionType actionType)
        {
            switch (actionType)
            {
                case InactivityActionType.Shutdown: return "关机";
                case InactivityActionType.Restart: return "重启";
                case InactivityActionType.LockScreen: return "锁定屏幕";
                default: return "无动作";
            }
        }

        /// <summary>
        /// 获取动作描述
        /// </summary>
        public static string GetActionDescription(InactivityActionType actionType)
        {
            switch (actionType)
            {
                case InactivityActionType.Shutdown: return "关闭计算机";
                case InactivityActionType.Restart: return "重新启动计算机";
                case InactivityActionType.LockScreen: return "锁定计算机，需要重新登录";
                default: return "不执行任何操作";
            }
        }

        /// <summary>
        /// 执行动作
        /// </summary>
        /// <param name="force">关机和重启时强制关闭应用程序</param>
        public static BackgroundServiceResult ExecuteAction(InactivityActionType actionType, bool force)
        {
            string actionName = GetActionDisplayName(actionType);
            try
            {
                switch (actionType)
                {
                    case InactivityActionType.Shutdown:
                    case InactivityActionType.Restart:
                        // 与自动关机相同，使用shutdown.exe
                        string arguments = (actionType == InactivityActionType.Restart ? "/r" : "/s") + " /t 0" + (force ? " /f" : "");
                        using (var process = Process.Start(new ProcessStartInfo
                        {
                            FileName = "shutdown.exe",
                            Arguments = arguments,
                            UseShellExecute = false,
                            CreateNoWindow = true
                        }))
                        {
                            if (process == null)
                                return BackgroundServiceResult.CreateFailure("无法启动shutdown命令");
                        }
                        break;
                    case InactivityActionType.LockScreen:
                        if (!LockWorkStation())
                            return BackgroundServiceResult.CreateFailure($"锁定屏幕失败，错误码：{Marshal.GetLastWin32Error()}");
                        break;
                    default:
                        return BackgroundServiceResult.CreateSuccess("未执行任何动作");
                }

                LogManager.LogInfo($"无活动超时，已执行{actionName}");
                return BackgroundServiceResult.CreateSuccess($"已执行{actionName}");
            }
            catch (Exception ex)
            {
                LogManager.LogError($"执行{actionName}失败", ex);
                return BackgroundServiceResult.CreateFailure($"执行{actionName}失败：{ex.Message}", ex);
            }
        }
    }
}
