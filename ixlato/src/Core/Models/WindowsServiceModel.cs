/*
 * Wraps one Windows service as a display-ready record: names, status, start mode, an optional
 * description, and fields for a quick-service flag and sort order. FromServiceController reads the
 * live ServiceController once into plain properties, so later changes to the service do not show
 * until a new record is built. Status and start mode drive the derived properties, with Chinese
 * display texts and an unknown fallback. The description comes from a separate WMI query against
 * Win32_Service, which callers can skip. ServiceOperationResult reports an operation's outcome
 * through two factory methods.
 */
using System;
using System.ServiceProcess;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// Windows系统服务信息模型
    /// </summary>
    public class WindowsServiceInfo
    {
        /// <summary>
        /// 服务名称
        /// </summary>
        public string ServiceName { get; set; }
        
        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName { get; set; }
        
        /// <summary>
        /// 服务描述
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// 服务状态
        /// </summary>
        public ServiceControllerStatus Status { get; set; }
        
        /// <summary>
        /// 启动类型
        /// </summary>
        public ServiceStartMode StartType { get; set; }
        
        /// <summary>
        /// 是否正在运行
        /// </summary>
        public bool IsRunning => Status == ServiceControllerStatus.Running;
        
        /// <summary>
        /// 是否已停止
        /// </summary>
        public bool IsStopped => Status == ServiceControllerStatus.Stopped;
        
        /// <summary>
        /// 是否可以启动
        /// </summary>
        public bool CanStart => IsStopped;
        
        /// <summary>
        /// 是否可以停止
        /// </summary>
        public bool CanStop => IsRunning;
        
        /// <summary>
        /// 状态显示文本
        /// </summary>
        public string StatusText
        {
            get
            {
                // Paused and pending states are neither Running nor Stopped, so CanStart and
                // CanStop are both false while a service is in transition.
                switch (Status)
                {
                    case ServiceControllerStatus.Running:
                        return "运行中";
                    case ServiceControllerStatus.Stopped:
                        return "已停止";
                    case ServiceControllerStatus.Paused:
                        return "已暂停";
                    case ServiceControllerStatus.StartPending:
                        return "正在启动";
                    case ServiceControllerStatus.StopPending:
                        return "正在停止";
                    case ServiceControllerStatus.ContinuePending:
                        return "正在继续";
                    case ServiceControllerStatus.PausePending:
                        return "正在暂停";
                    // Catches any status value outside the seven named cases.
                    default:
                        return "未知";
                }
            }
        }
        
        /// <summary>
        /// 启动类型显示文本
        /// </summary>
        public string StartTypeText
        {
            get
            {
                // Boot and System start modes have no case of their own and show as "未知".
                switch (StartType)
                {
                    case ServiceStartMode.Automatic:
                        return "自动";
                    case ServiceStartMode.Manual:
                        return "手动";
                    case ServiceStartMode.Disabled:
                        return "已禁用";
                    default:
                        return "未知";
                }
            }
        }
        
        /// <summary>
        /// 是否为快捷服务
        /// </summary>
        public bool IsQuickService { get; set; }
        
        /// <summary>
        /// 排序顺序
        /// </summary>
        public int SortOrder { get; set; }
        
        /// <summary>
        /// 从ServiceController创建服务信息
        /// </summary>
        /// <param name="service">服务控制器</param>
        /// <param name="includeDescription">是否包含描述信息（默认true，快捷服务列表可设为false提高性能）</param>
        /// <returns>服务信息</returns>
        public static WindowsServiceInfo FromServiceController(ServiceController service, bool includeDescription = true)
        {
            // The outer try covers reading Status and StartType from the controller, which can
            // throw if the service cannot be queried.
            try
            {
                var serviceInfo = new WindowsServiceInfo
                {
                    ServiceName = service.ServiceName,
                    DisplayName = service.DisplayName,
                    Status = service.Status,
                    StartType = service.StartType,
                    IsQuickService = false,
                    SortOrder = 0
                };
                
                // 获取描述（可选，因为获取描述较慢）
                if (includeDescription)
                {
                    // The inner try keeps a failed description lookup from discarding the status
                    // and start mode already read.
                    try
                    {
                        serviceInfo.Description = GetServiceDescription(service.ServiceName);
                    }
                    catch
                    {
                        serviceInfo.Description = "";
                    }
                }
                else
                {
                    // Every path leaves Description as a string, never null.
                    serviceInfo.Description = "";
                }
                
                return serviceInfo;
            }
            catch (Exception)
            {
                // The fallback record uses fixed Stopped and Manual values, so its CanStart is
                // true whatever the real state of the service.
                return new WindowsServiceInfo
                {
                    ServiceName = service.ServiceName,
                    DisplayName = service.DisplayName,
                    Status = ServiceControllerStatus.Stopped,
                    StartType = ServiceStartMode.Manual,
                    IsQuickService = false,
                    SortOrder = 0,
                    Description = ""
                };
            }
        }
        
        /// <summary>
        /// 获取服务描述
        /// </summary>
        private static string GetServiceDescription(string serviceName)
        {
            try
            {
                // Single quotes in the name are doubled so the name stays inside the quoted
                // literal of the WQL WHERE clause.
                using (var searcher = new System.Management.ManagementObjectSearcher(
                    $"SELECT Description FROM Win32_Service WHERE Name = '{serviceName.Replace("'", "''")}'"))
                {
                    using (var objCollection = searcher.Get())
                    {
                        // Returns on the first result row. If the query yields no rows, the loop
                        // ends and control falls to the empty-string return.
                        foreach (System.Management.ManagementObject obj in objCollection)
                        {
                            var description = obj["Description"]?.ToString();
                            // A missing or whitespace-only description is normalized to an empty
                            // string.
                            return string.IsNullOrWhiteSpace(description) ? "" : description;
                        }
                    }
                }
            }
            catch
            {
                // 如果获取失败，返回空字符串
            }
            
            // Reached when no row matched or when the query threw, so callers never receive null.
            return "";
        }
    }
    
    /// <summary>
    /// 服务操作结果
    /// </summary>
    public class ServiceOperationResult
    {
        /// <summary>
        /// 操作是否成功
        /// </summary>
        public bool Success { get; set; }
        
        /// <summary>
        /// 操作消息
        /// </summary>
        public string Message { get; set; }
        
        /// <summary>
        /// 操作异常
        /// </summary>
        public Exception Exception { get; set; }
        
        /// <summary>
        /// 新的服务状态
        /// </summary>
        public ServiceControllerStatus? NewStatus { get; set; }
        
        /// <summary>
        /// 创建成功结果
        /// </summary>
        /// <param name="message">成功消息</param>
        /// <param name="newStatus">新状态</param>
        /// <returns>成功结果</returns>
        public static ServiceOperationResult CreateSuccess(string message, ServiceControllerStatus newStatus)
        {
            // Exception stays null on success, and NewStatus always has a value.
            return new ServiceOperationResult
            {
                Success = true,
                Message = message,
                NewStatus = newStatus
            };
        }
        
        /// <summary>
        /// 创建失败结果
        /// </summary>
        /// <param name="message">失败消息</param>
        /// <param name="exception">异常</param>
        /// <returns>失败结果</returns>
        public static ServiceOperationResult CreateFailure(string message, Exception exception = null)
        {
            // NewStatus stays null on failure, so callers must check HasValue before reading it.
            return new ServiceOperationResult
            {
                Success = false,
                Message = message,
                Exception = exception
            };
        }
    }
}
