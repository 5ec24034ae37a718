/*
 * Gives every system tool the same guarded run path. Execute checks the Windows version against
 * MinimumWindowsVersion, then runs the overridable security check, and only then calls the
 * subclass's ExecuteInternal. Exceptions from any of these steps are caught, logged and returned
 * as a failed ToolExecutionResult, so callers get a result carrying the elapsed milliseconds
 * rather than an exception. Subclasses supply Name, Description and ExecuteInternal, and they may
 * override the version floor, the icon and the security check.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.ComponentModel;
using System.Windows.Forms;
using _ixlato.Core.Interfaces;
using _ixlato.Core.Models;
using _ixlato.Core.Managers;
using _ixlato.Utils;

namespace _ixlato.Core.Abstract
{
    /// <summary>
    /// 系统工具基类
    /// </summary>
    public abstract class BaseSystemTool : ISystemTool
    {
        /// <summary>
        /// 工具名称
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// 工具描述
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// 工具图标
        /// </summary>
        public virtual System.Drawing.Image Icon => System.Drawing.SystemIcons.Application.ToBitmap();

        /// <summary>
        /// 工具是否可用
        /// </summary>
        public virtual bool IsAvailable => ValidateSystemCompatibility();

        /// <summary>
        /// 最小Windows版本要求
        /// </summary>
        public virtual Version MinimumWindowsVersion => new Version(5, 1);

        /// <summary>
        /// 执行工具功能
        /// </summary>
        /// <returns>执行结果</returns>
        public ToolExecutionResult Execute()
        {
            // The stopwatch starts before the checks so that version and security failures also
            // report their elapsed time.
            var stopwatch = Stopwatch.StartNew();

            // The try covers the compatibility check, the security check and ExecuteInternal. C#
            // requires the more specific exception types to be caught first, so any new handler
            // must go above catch (Exception).
            try
            {
                // 检查系统兼容性
                if (!ValidateSystemCompatibility())
                {
                    // WindowsVersionHelper builds the message from the required version and the
                    // tool name. No exception is involved here, so null is passed for it.
                    var versionError = WindowsVersionHelper.GetVersionErrorMessage(MinimumWindowsVersion, Name);
                    return ToolExecutionResult.CreateFailure(versionError, null, stopwatch.ElapsedMilliseconds);
                }

                // 执行安全检查
                if (!PerformSecurityCheck())
                {
                    return ToolExecutionResult.CreateFailure($"工具 '{Name}' 安全检查失败，可能需要管理员权限", null, stopwatch.ElapsedMilliseconds);
                }
                
                // 执行实际功能
                var result = ExecuteInternal();
                // This overwrites any time that ExecuteInternal set with the total time, which
                // includes the checks. If ExecuteInternal returns null, this line throws, and the
                // final catch turns that into a failure result.
                result.ElapsedMilliseconds = stopwatch.ElapsedMilliseconds;
                
                return result;
            }
            catch (SecurityException ex)
            {
                LogManager.LogError($"执行工具 '{Name}' 时发生安全异常", ex);
                return ToolExecutionResult.CreateFailure($"执行工具 '{Name}' 时发生安全异常：权限不足", ex, stopwatch.ElapsedMilliseconds);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.LogError($"执行工具 '{Name}' 时访问被拒绝", ex);
                return ToolExecutionResult.CreateFailure($"执行工具 '{Name}' 时访问被拒绝", ex, stopwatch.ElapsedMilliseconds);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // File and directory errors get their own messages that include ex.Message. Other
                // IO errors fall through to the general catch.
                LogManager.LogError($"执行工具 '{Name}' 时文件未找到", ex);
                return ToolExecutionResult.CreateFailure($"执行工具 '{Name}' 时文件未找到：{ex.Message}", ex, stopwatch.ElapsedMilliseconds);
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                LogManager.LogError($"执行工具 '{Name}' 时目录未找到", ex);
                return ToolExecutionResult.CreateFailure($"执行工具 '{Name}' 时目录未找到：{ex.Message}", ex, stopwatch.ElapsedMilliseconds);
            }
            catch (Win32Exception ex)
            {
                LogManager.LogError($"执行工具 '{Name}' 时发生Win32异常", ex);
                return ToolExecutionResult.CreateFailure($"执行工具 '{Name}' 时发生系统错误：{ex.Message}", ex, stopwatch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                LogManager.LogError($"执行工具 '{Name}' 时发生未知错误", ex);
                return ToolExecutionResult.CreateFailure($"执行工具 '{Name}' 时发生未知错误：{ex.Message}", ex, stopwatch.ElapsedMilliseconds);
            }
            finally
            {
                // The returned results have already read ElapsedMilliseconds, so stopping the
                // stopwatch here does not change them.
                stopwatch.Stop();
            }
        }

        /// <summary>
        /// 验证系统兼容性
        /// </summary>
        /// <returns>是否兼容</returns>
        public virtual bool ValidateSystemCompatibility()
        {
            // IsAvailable also calls this method, so reading that property re-runs the version
            // check each time.
            return WindowsVersionHelper.IsVersionSupported(MinimumWindowsVersion);
        }

        /// <summary>
        /// 执行安全检查
        /// </summary>
        /// <returns>是否通过安全检查</returns>
        protected virtual bool PerformSecurityCheck()
        {
            // Returning false makes Execute fail with a message about administrator rights, and
            // ExecuteInternal is never called.
            return true; // 默认通过安全检查
        }

        /// <summary>
        /// 内部执行方法，由子类实现
        /// </summary>
        /// <returns>执行结果</returns>
        protected abstract ToolExecutionResult ExecuteInternal();
    }
}
