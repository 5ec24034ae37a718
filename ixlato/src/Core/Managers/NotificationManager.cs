/*
 * Wraps a single tray NotifyIcon and MessageBox for balloon notifications and dialogs.
 * ShowNotification initializes the icon on first use, makes it visible and shows a balloon. The
 * inactivity and monitoring helpers build their text and pick a timeout and icon before handing
 * off to it. Every method catches and logs its own exceptions, and the dialog methods return None
 * or false on failure. Dispose hides and frees the icon and resets the flag so a later
 * notification creates it again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 简化的通知管理器
    /// </summary>
    public static class NotificationManager
    {
        /// <summary>
        /// Null until Initialize succeeds, and null again after Dispose.
        /// </summary>
        private static NotifyIcon _notifyIcon;
        private static bool _isInitialized;

        /// <summary>
        /// 初始化通知管理器
        /// </summary>
        public static void Initialize()
        {
            try
            {
                if (_isInitialized)
                    return;

                // Created hidden, so nothing appears in the tray until the first notification
                // makes it visible.
                _notifyIcon = new NotifyIcon
                {
                    Icon = SystemIcons.Information,
                    Visible = false,
                    Text = "ixlato系统工具"
                };

                // If creating the icon throws, this flag stays false and the next ShowNotification
                // tries again.
                _isInitialized = true;
            }
            catch (Exception ex)
            {
                LogManager.LogError("初始化通知管理器失败", ex);
            }
        }

        /// <summary>
        /// 显示简单通知
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="message">消息</param>
        /// <param name="timeout">超时时间（毫秒）</param>
        /// <param name="iconType">图标类型</param>
        public static void ShowNotification(string title, string message, int timeout = 5000, ToolTipIcon iconType = ToolTipIcon.Info)
        {
            try
            {
                if (!_isInitialized)
                    Initialize();

                // The null check covers an Initialize call that failed and left no icon.
                if (_notifyIcon != null)
                {
                    // The icon stays visible after the balloon closes, until Dispose hides it.
                    _notifyIcon.Visible = true;
                    _notifyIcon.ShowBalloonTip(timeout, title, message, iconType);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("显示通知失败", ex);
            }
        }

        /// <summary>
        /// 显示无活动监控通知
        /// </summary>
        /// <param name="seconds">剩余秒数</param>
        /// <param name="actionType">执行的动作类型</param>
        public static void ShowInactivityWarning(int seconds, InactivityActionExecutor.InactivityActionType actionType)
        {
            try
            {
                string actionName = InactivityActionExecutor.GetActionDisplayName(actionType);
                string title = "无活动警告";
                string message = $"系统将在 {seconds} 秒后执行 {actionName}，请及时操作以避免自动执行。";

                // Warnings stay up for 8000 ms with the warning icon. For example, seconds = 30
                // puts 30 into the message text.
                ShowNotification(title, message, 8000, ToolTipIcon.Warning);
            }
            catch (Exception ex)
            {
                LogManager.LogError("显示无活动警告通知失败", ex);
            }
        }

        /// <summary>
        /// 显示动作执行结果通知
        /// </summary>
        /// <param name="actionType">执行的动作类型</param>
        /// <param name="success">是否成功</param>
        public static void ShowActionExecutedNotification(InactivityActionExecutor.InactivityActionType actionType, bool success)
        {
            try
            {
                string actionName = InactivityActionExecutor.GetActionDisplayName(actionType);
                string title = success ? "动作执行成功" : "动作执行失败";
                string message = success
                    ? $"无活动超时，已执行 {actionName}"
                    : $"无活动超时，执行 {actionName} 失败";

                // Failure shows the error icon and success shows the info icon, both for 6000 ms.
                ToolTipIcon icon = success ? ToolTipIcon.Info : ToolTipIcon.Error;
                ShowNotification(title, message, 6000, icon);
            }
            catch (Exception ex)
            {
                LogManager.LogError("显示动作执行通知失败", ex);
            }
        }

        /// <summary>
        /// 显示监控状态变化通知
        /// </summary>
        /// <param name="isRunning">是否正在运行</param>
        public static void ShowMonitoringStatusNotification(bool isRunning)
        {
            try
            {
                string title = "无活动监控";
                string message = isRunning ? "监控已启动" : "监控已停止";
                ToolTipIcon icon = isRunning ? ToolTipIcon.Info : ToolTipIcon.Warning;

                // A 3000 ms balloon, using the info icon when monitoring starts and the warning
                // icon when it stops.
                ShowNotification(title, message, 3000, icon);
            }
            catch (Exception ex)
            {
                LogManager.LogError("显示监控状态通知失败", ex);
            }
        }

        /// <summary>
        /// 显示简单消息框
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="message">消息</param>
        /// <param name="icon">图标类型</param>
        /// <param name="buttons">按钮类型</param>
        /// <returns>对话框结果</returns>
        public static DialogResult ShowMessageBox(string title, string message, MessageBoxIcon icon = MessageBoxIcon.Information, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            try
            {
                // MessageBox.Show takes the text before the caption, so the parameters are passed
                // in the opposite order from this method's signature.
                return MessageBox.Show(message, title, buttons, icon);
            }
            catch (Exception ex)
            {
                LogManager.LogError("显示消息框失败", ex);
                // Returns None on failure, which differs from any button the user could click.
                return DialogResult.None;
            }
        }

        /// <summary>
        /// 显示确认对话框
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="message">确认消息</param>
        /// <returns>用户选择结果</returns>
        public static bool ShowConfirmation(string title, string message)
        {
            try
            {
                var result = MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // Only Yes gives true. An exception also gives false, so callers cannot tell a
                // failure from the user choosing No.
                return result == DialogResult.Yes;
            }
            catch (Exception ex)
            {
                LogManager.LogError("显示确认对话框失败", ex);
                return false;
            }
        }

        /// <summary>
        /// 清理资源
        /// </summary>
        public static void Dispose()
        {
            try
            {
                if (_notifyIcon != null)
                {
                    _notifyIcon.Visible = false;
                    _notifyIcon.Dispose();
                    _notifyIcon = null;
                }
                // The flag is reset even when no icon existed, so the next ShowNotification
                // creates a new icon.
                _isInitialized = false;
            }
            catch (Exception ex)
            {
                LogManager.LogError("清理通知管理器资源失败", ex);
            }
        }
    }
}
