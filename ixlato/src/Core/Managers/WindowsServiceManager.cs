/*
 * Wraps ServiceController in a singleton to list, inspect, start, stop and restart Windows
 * services. GetQuickServices enumerates controllers and fills descriptions from a single WMI
 * query, keyed case-insensitively by service name, then sorts by display name. Start and Stop read
 * current status and return early when the service is already in the target state, pending,
 * disabled or not stoppable. Otherwise they issue the command and block up to 30 seconds. Failures
 * come back as ServiceOperationResult values rather than exceptions. RestartService chains Stop, a
 * one-second sleep and Start, and all methods block the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Management;
using _ixlato.Core.Models;
using _ixlato.Core.Configuration;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// Windows服务管理器
    /// 提供普通Windows系统服务的管理功能
    /// </summary>
    public class WindowsServiceManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; creates the single instance thread-safely on the first Instance access.
        /// </summary>
        private static readonly Lazy<WindowsServiceManager> _instance =
            new Lazy<WindowsServiceManager>(() => new WindowsServiceManager());

        /// <summary>
        /// Passed to WaitForStatus by both Start and Stop. Exceeding it raises
        /// System.ServiceProcess.TimeoutException.
        /// </summary>
        private const int SERVICE_OPERATION_TIMEOUT = 30000; // 30秒超时

        /// <summary>
        /// 获取服务管理器单例实例
        /// </summary>
        public static WindowsServiceManager Instance => _instance.Value;

        private WindowsServiceManager()
        {
            // 私有构造函数
        }

        /// <summary>
        /// 获取系统服务列表（快速模式，只获取基本信息）
        /// 使用ServiceController.GetServices()获取真正的Windows系统服务，不包括驱动程序
        /// 并通过WMI批量补充描述信息
        /// </summary>
        public List<WindowsServiceInfo> GetQuickServices()
        {
            // Created outside the try, so if enumeration fails partway, services added before the
            // failure are still returned, sorted.
            List<WindowsServiceInfo> services = new List<WindowsServiceInfo>();

            try
            {
                // 使用ServiceController.GetServices()获取真正的Windows系统服务
                // 这个方法只返回Win32服务，不包括驱动程序
                ServiceController[] serviceControllers = ServiceController.GetServices();

                // 批量获取所有服务的描述信息
                Dictionary<string, string> allDescriptions = GetAllServiceDescriptions();

                // Each controller is disposed right after its data is copied into a
                // WindowsServiceInfo, so no handles outlive the loop.
                foreach (ServiceController sc in serviceControllers)
                using (sc)
                {
                    WindowsServiceInfo serviceInfo = WindowsServiceInfo.FromServiceController(sc, false);

                    // 从批量查询结果中获取描述
                    string description;
                    // Services missing from the WMI results keep whatever description
                    // FromServiceController set, and a failed WMI query leaves all of them that
                    // way.
                    if (allDescriptions.TryGetValue(sc.ServiceName, out description))
                    {
                        serviceInfo.Description = description;
                    }

                    services.Add(serviceInfo);
                }

                LogManager.LogInfo($"成功获取 {services.Count} 个系统服务", null);
            }
            catch (Exception ex)
            {
                LogManager.LogError("获取系统服务列表失败", ex);
            }

            // On failure this returns an empty or partial list, and the error is only logged.
            return services.OrderBy(s => s.DisplayName).ToList();
        }

        /// <summary>
        /// 批量获取所有服务的描述信息
        /// </summary>
        private Dictionary<string, string> GetAllServiceDescriptions()
        {
            // Case-insensitive keys keep descriptions matching service names even when the two
            // sources differ in letter case.
            Dictionary<string, string> descriptions =
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                // 使用WMI查询获取所有服务的描述信息
                string query = "SELECT Name, Description FROM Win32_Service";

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementObject service in results)
                    {
                        // The per-object try lets one unreadable WMI entry be skipped without
                        // losing the rest.
                        try
                        {
                            string name = service["Name"]?.ToString();
                            string desc = service["Description"]?.ToString();

                            if (!string.IsNullOrEmpty(name))
                            {
                                // Indexer assignment lets a repeated name overwrite the earlier
                                // entry instead of throwing. Blank descriptions are stored as "".
                                descriptions[name] = string.IsNullOrWhiteSpace(desc) ? "" : desc;
                            }
                        }
                        catch
                        {
                            // 忽略解析错误
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("批量获取服务描述失败", ex);
            }

            return descriptions;
        }

        /// <summary>
        /// 获取指定服务的详细信息
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        public WindowsServiceInfo GetServiceInfo(string serviceName)
        {
            // Any failure, such as a missing service or denied access, is logged and returns null,
            // so callers must check for null.
            try
            {
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    return WindowsServiceInfo.FromServiceController(sc, true);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError($"获取服务 {serviceName} 信息失败", ex);
                return null;
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        public ServiceOperationResult StartService(string serviceName)
        {
            try
            {
                LogManager.LogInfo($"正在启动服务: {serviceName}", null);

                using (ServiceController sc = new ServiceController(serviceName))
                {
                    // Refresh makes the following status checks use the current state.
                    sc.Refresh();

                    // 检查服务当前状态
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        // Already running counts as success, so repeated start requests are
                        // harmless.
                        return ServiceOperationResult.CreateSuccess(
                            $"服务 '{sc.DisplayName}' 已经在运行中",
                            ServiceControllerStatus.Running);
                    }

                    // A start already in progress is reported as a failure rather than waited on.
                    if (sc.Status == ServiceControllerStatus.StartPending)
                    {
                        return ServiceOperationResult.CreateFailure(
                            $"服务 '{sc.DisplayName}' 正在启动中，请稍候");
                    }

                    // 检查服务是否被禁用
                    if (sc.StartType == ServiceStartMode.Disabled)
                    {
                        // Checked before Start so a disabled service gets a message telling the
                        // user how to change its start type.
                        return ServiceOperationResult.CreateFailure(
                            $"服务 '{sc.DisplayName}' 已被禁用，无法启动。\n\n请在服务管理器中将启动类型设置为'手动'或'自动'后再试。");
                    }

                    // 启动服务
                    sc.Start();

                    // 等待服务启动
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(SERVICE_OPERATION_TIMEOUT));

                    LogManager.LogInfo($"服务 {serviceName} 启动成功", null);
                    // Reached only when WaitForStatus saw Running within the timeout. Otherwise
                    // the timeout handler below runs.
                    return ServiceOperationResult.CreateSuccess(
                        $"服务 '{sc.DisplayName}' 已成功启动",
                        ServiceControllerStatus.Running);
                }
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                // Timeouts are not logged, and the service may still reach Running later.
                return ServiceOperationResult.CreateFailure(
                    $"启动服务 '{serviceName}' 超时，请稍后再试");
            }
            catch (InvalidOperationException ex)
            {
                // Catches InvalidOperationException, which ServiceController raises for these
                // failures, and reports it with one generic message.
                LogManager.LogError($"启动服务 {serviceName} 失败", ex);
                return ServiceOperationResult.CreateFailure(
                    $"服务 '{serviceName}' 不存在或无权访问",
                    ex);
            }
            catch (Exception ex)
            {
                LogManager.LogError($"启动服务 {serviceName} 失败", ex);
                return ServiceOperationResult.CreateFailure(
                    $"启动服务失败: {ex.Message}",
                    ex);
            }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        public ServiceOperationResult StopService(string serviceName)
        {
            try
            {
                LogManager.LogInfo($"正在停止服务: {serviceName}", null);

                using (ServiceController sc = new ServiceController(serviceName))
                {
                    sc.Refresh();

                    // 检查服务当前状态
                    if (sc.Status == ServiceControllerStatus.Stopped)
                    {
                        // Already stopped counts as success, which lets RestartService go on to
                        // start the service.
                        return ServiceOperationResult.CreateSuccess(
                            $"服务 '{sc.DisplayName}' 已经处于停止状态",
                            ServiceControllerStatus.Stopped);
                    }

                    if (sc.Status == ServiceControllerStatus.StopPending)
                    {
                        // A stop already in progress returns a failure, which also aborts a
                        // restart.
                        return ServiceOperationResult.CreateFailure(
                            $"服务 '{sc.DisplayName}' 正在停止中，请稍候");
                    }

                    // 检查服务是否可以停止
                    if (!sc.CanStop)
                    {
                        // CanStop false means the service does not accept a stop request, so Stop
                        // is never called for it.
                        return ServiceOperationResult.CreateFailure(
                            $"服务 '{sc.DisplayName}' 无法停止（可能是系统关键服务）");
                    }

                    // 停止服务
                    sc.Stop();

                    // 等待服务停止
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(SERVICE_OPERATION_TIMEOUT));

                    LogManager.LogInfo($"服务 {serviceName} 停止成功", null);
                    return ServiceOperationResult.CreateSuccess(
                        $"服务 '{sc.DisplayName}' 已成功停止",
                        ServiceControllerStatus.Stopped);
                }
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                // Timeouts are not logged, and the service may still reach Stopped later.
                return ServiceOperationResult.CreateFailure(
                    $"停止服务 '{serviceName}' 超时，请稍后再试");
            }
            catch (InvalidOperationException ex)
            {
                LogManager.LogError($"停止服务 {serviceName} 失败", ex);
                return ServiceOperationResult.CreateFailure(
                    $"服务 '{serviceName}' 不存在或无权访问",
                    ex);
            }
            catch (Exception ex)
            {
                LogManager.LogError($"停止服务 {serviceName} 失败", ex);
                return ServiceOperationResult.CreateFailure(
                    $"停止服务失败: {ex.Message}",
                    ex);
            }
        }

        /// <summary>
        /// 重启服务
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        public ServiceOperationResult RestartService(string serviceName)
        {
            try
            {
                LogManager.LogInfo($"正在重启服务: {serviceName}", null);

                // 先停止服务
                ServiceOperationResult stopResult = StopService(serviceName);
                // Any stop failure, such as pending, unstoppable or timed out, ends the restart
                // and returns that result unchanged.
                if (!stopResult.Success)
                {
                    return stopResult;
                }

                // 等待一段时间确保服务完全停止
                System.Threading.Thread.Sleep(1000);

                // 再启动服务
                // A restart of a service that was already stopped just starts it, because
                // StopService returns success for Stopped.
                return StartService(serviceName);
            }
            catch (Exception ex)
            {
                // StopService and StartService return results instead of throwing, so this catch
                // handles only errors outside them.
                LogManager.LogError($"重启服务 {serviceName} 失败", ex);
                return ServiceOperationResult.CreateFailure(
                    $"重启服务失败: {ex.Message}",
                    ex);
            }
        }
    }
}
