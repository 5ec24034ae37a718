/*
 * Keeps one process-wide registry of background services and starts the enabled ones when it is
 * first initialized. Each service implements the same interface: an enable check, start, stop and
 * a running query. Initialize clears the list, registers five fixed services, and for each enabled
 * one goes through StartService, which checks the flag again, logs the outcome and turns
 * exceptions into failure results. Lookups match ServiceName exactly. StopAll and Dispose walk the
 * same list, and Dispose also disposes services that implement IDisposable, clears the list and
 * resets the initialized flag. Most services wrap shared manager singletons, while the time sync
 * service owns a one-shot timer that reschedules itself under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using _ixlato.Core.Configuration;
using _ixlato.Core.Interfaces;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 后台服务管理器 - 统一管理所有后台运行的服务
    /// </summary>
    public class BackgroundServiceManager : IDisposable
    {
        /// <summary>
        /// The default Lazy&lt;T&gt; mode runs the private constructor once, even if Instance is
        /// first read from several threads at the same moment.
        /// </summary>
        private static readonly Lazy<BackgroundServiceManager> _instance = 
            new Lazy<BackgroundServiceManager>(() => new BackgroundServiceManager());
        
        public static BackgroundServiceManager Instance => _instance.Value;

        /// <summary>
        /// Holds services in registration order, which is also the order StartBackgroundServices
        /// starts them and StopAll stops them.
        /// </summary>
        private readonly List<IBackgroundService> _services;
        private bool _disposed = false;
        private bool _isInitialized = false;

        private BackgroundServiceManager()
        {
            _services = new List<IBackgroundService>();
        }

        /// <summary>
        /// 初始化后台服务管理器
        /// </summary>
        public void Initialize()
        {
            // Initialization runs once. If registration throws partway, the flag stays false, and
            // a second call starts over from an empty list, so the services registered before the
            // failure are not registered twice.
            if (_isInitialized)
                return;

            try
            {
                // 注册所有后台服务
                _services.Clear();
                // RegisterService throws InvalidOperationException on a repeated ServiceName, so a
                // duplicate aborts initialization through the catch below.
                RegisterServices();
                
                // 根据配置启动后台服务
                StartBackgroundServices();
                
                // Reached only when registration and the start loop both finish. A single service
                // failing to start does not stop it, because StartService reports that as a result
                // rather than throwing.
                _isInitialized = true;
                LogManager.LogInfo("后台服务管理器初始化完成");
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller's only sign of failure is
                // that a later Initialize call tries again.
                LogManager.LogError("后台服务管理器初始化失败", ex);
            }
        }

        /// <summary>
        /// 注册后台服务
        /// </summary>
        /// <param name="service">后台服务</param>
        public void RegisterService(IBackgroundService service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));

            // Uses exact, case-sensitive string equality, so two services whose names differ only
            // in letter case both register.
            if (_services.Any(s => s.ServiceName == service.ServiceName))
                throw new InvalidOperationException($"服务 '{service.ServiceName}' 已注册");

            _services.Add(service);
            LogManager.LogInfo($"后台服务已注册：{service.ServiceName}");
        }

        /// <summary>
        /// 启动指定服务
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        /// <returns>启动结果</returns>
        public BackgroundServiceResult StartService(string serviceName)
        {
            try
            {
                // RegisterService rejects duplicate names, so at most one service can match here.
                var service = _services.FirstOrDefault(s => s.ServiceName == serviceName);
                if (service == null)
                    return BackgroundServiceResult.CreateFailure($"服务 '{serviceName}' 未找到");

                // The flag is checked again here, so a manual start of a service whose background
                // mode is off fails without calling the service.
                if (!service.IsBackgroundModeEnabled())
                    return BackgroundServiceResult.CreateFailure($"服务 '{serviceName}' 未启用后台运行");

                // The service's own result is passed back unchanged, and only its IsSuccess
                // decides which log line is written.
                var result = service.StartBackgroundService();
                
                if (result.IsSuccess)
                    LogManager.LogInfo($"后台服务已启动：{serviceName}");
                else
                    LogManager.LogError($"后台服务启动失败：{serviceName} - {result.Message}");
                
                return result;
            }
            catch (Exception ex)
            {
                LogManager.LogError($"启动后台服务时发生错误：{serviceName}", ex);
                // The exception is both logged and attached to the returned result, so callers get
                // a failure object instead of a throw.
                return BackgroundServiceResult.CreateFailure($"启动服务时发生错误：{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 停止指定服务
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        /// <returns>停止结果</returns>
        public BackgroundServiceResult StopService(string serviceName)
        {
            try
            {
                var service = _services.FirstOrDefault(s => s.ServiceName == serviceName);
                if (service == null)
                    return BackgroundServiceResult.CreateFailure($"服务 '{serviceName}' 未找到");

                // Neither the enable flag nor the running state is checked first. Each service
                // decides for itself what stopping an idle instance returns.
                var result = service.StopBackgroundService();
                
                if (result.IsSuccess)
                    LogManager.LogInfo($"后台服务已停止：{serviceName}");
                else
                    LogManager.LogError($"后台服务停止失败：{serviceName} - {result.Message}");
                
                return result;
            }
            catch (Exception ex)
            {
                LogManager.LogError($"停止后台服务时发生错误：{serviceName}", ex);
                return BackgroundServiceResult.CreateFailure($"停止服务时发生错误：{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 停止所有后台服务
        /// </summary>
        public void StopAll()
        {
            try
            {
                LogManager.LogInfo("正在停止所有后台服务...");
                
                // Iterates over a ToList copy, so a RegisterService call made during the loop
                // cannot break the enumeration.
                foreach (var service in _services.ToList())
                {
                    try
                    {
                        // Only services that report running are stopped. A failed stop is logged
                        // as a warning here, while StopService logs it as an error.
                        if (service.IsBackgroundServiceRunning())
                        {
                            var result = service.StopBackgroundService();
                            if (result.IsSuccess)
                                LogManager.LogInfo($"后台服务已停止：{service.ServiceName}");
                            else
                                LogManager.LogWarning($"后台服务停止失败：{service.ServiceName} - {result.Message}");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The per-service catch lets one failing service be logged without
                        // stopping the others from being processed.
                        LogManager.LogError($"停止后台服务时发生错误：{service.ServiceName}", ex);
                    }
                }
                
                LogManager.LogInfo("所有后台服务已停止");
            }
            catch (Exception ex)
            {
                LogManager.LogError("停止所有后台服务时发生错误", ex);
            }
        }

        /// <summary>
        /// 获取所有服务状态
        /// </summary>
        /// <returns>服务列表</returns>
        public IList<IBackgroundService> GetServices()
        {
            // AsReadOnly wraps the live list, so later registrations show through. Any attempt to
            // add through the wrapper throws NotSupportedException.
            return _services.AsReadOnly();
        }

        /// <summary>
        /// 获取指定服务
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        /// <returns>服务实例，如果未找到则返回null</returns>
        public IBackgroundService GetService(string serviceName)
        {
            return _services.FirstOrDefault(s => s.ServiceName == serviceName);
        }

        /// <summary>
        /// 检查服务是否正在运行
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        /// <returns>服务是否正在运行</returns>
        public bool IsServiceRunning(string serviceName)
        {
            var service = _services.FirstOrDefault(s => s.ServiceName == serviceName);
            // An unknown name gives false rather than an exception.
            return service?.IsBackgroundServiceRunning() ?? false;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared, so SuppressFinalize only follows the standard dispose
            // pattern.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放资源的实际实现
        /// </summary>
        /// <param name="disposing">是否正在释放托管资源</param>
        protected virtual void Dispose(bool disposing)
        {
            // The _disposed flag makes a second Dispose call do nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        // 清理所有服务资源
                        foreach (var service in _services)
                        {
                            // Of the five services registered here, only TimeSyncBackgroundService
                            // implements IDisposable. The other four are not stopped by Dispose
                            // unless StopAll ran first.
                            if (service is IDisposable disposableService)
                            {
                                try
                                {
                                    disposableService.Dispose();
                                }
                                catch (Exception ex)
                                {
                                    LogManager.LogError($"释放服务资源时发生错误: {service?.ServiceName ?? "Unknown"}", ex);
                                }
                            }
                        }
                        
                        _services.Clear();
                        // Clearing the list and the flag means a later Initialize would build a
                        // fresh set of services.
                        _isInitialized = false;
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError("清理后台服务管理器资源时发生错误", ex);
                    }
                }
                // Set even when disposing is false, so the managed cleanup above is attempted at
                // most once.
                _disposed = true;
            }
        }

        #region 私有方法

        /// <summary>
        /// 注册所有后台服务
        /// </summary>
        private void RegisterServices()
        {
            // 注册快捷键绑定服务
            RegisterService(new HotkeyBackgroundService());
            
            // 注册无动作监控服务
            RegisterService(new InactivityBackgroundService());
            
            // 注册自动化任务服务
            RegisterService(new AutorunTaskBackgroundService());
            
            // 注册快捷复制粘贴服务
            RegisterService(new QuickCopyBackgroundService());

            // Registration order is hotkey, inactivity, autorun, quick copy, then time sync, and
            // that is the order they start and stop in.
            RegisterService(new TimeSyncBackgroundService());
        }

        /// <summary>
        /// 启动所有启用后台运行的服务
        /// </summary>
        private void StartBackgroundServices()
        {
            // StartService does not change the list, so enumerating the live list here is not
            // disturbed.
            foreach (var service in _services)
            {
                // Because StartService repeats this check, each enabled service reads its
                // configuration twice during Initialize.
                if (service.IsBackgroundModeEnabled())
                {
                    StartService(service.ServiceName);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// 快捷键绑定后台服务
    /// </summary>
    public class HotkeyBackgroundService : IBackgroundService
    {
        /// <summary>
        /// The manager is the shared GlobalHotkeyManager singleton, so starting or stopping this
        /// service changes the state that every other user of that instance sees.
        /// </summary>
        private readonly GlobalHotkeyManager _hotkeyManager;

        public HotkeyBackgroundService()
        {
            _hotkeyManager = GlobalHotkeyManager.Instance;
        }

        public string ServiceName => "快捷键绑定";
        public string ServiceDescription => "全局快捷键绑定和重映射服务";

        public bool IsBackgroundModeEnabled()
        {
            try
            {
                // 从配置文件中读取设置
                var configPath = AppPaths.HotkeySettingsFile;
                // A missing file, a missing node or any exception all give false, so background
                // mode is off unless the file says otherwise.
                if (File.Exists(configPath))
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(configPath);
                    // The XPath "//" finds the first BackgroundMode element at any depth in the
                    // document.
                    var backgroundModeNode = xmlDoc.SelectSingleNode("//BackgroundMode");
                    if (backgroundModeNode != null)
                    {
                        // bool.Parse accepts "true" and "false" in any letter case. Any other text
                        // throws, and the catch turns that into false.
                        return bool.Parse(backgroundModeNode.InnerText);
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
            
        public BackgroundServiceResult StartBackgroundService()
        {
            try
            {
                // The service counts as running after this only if InitializeAndEnable leaves
                // IsEnabled true, since the running check reads that flag.
                _hotkeyManager.InitializeAndEnable();
                return BackgroundServiceResult.CreateSuccess("快捷键服务启动成功");
            }
            catch (Exception ex)
            {
                return BackgroundServiceResult.CreateFailure($"快捷键服务启动失败：{ex.Message}", ex);
            }
        }

        public BackgroundServiceResult StopBackgroundService()
        {
            try
            {
                // Stopping only clears IsEnabled, which is the same flag
                // IsBackgroundServiceRunning reports.
                _hotkeyManager.IsEnabled = false;
                return BackgroundServiceResult.CreateSuccess("快捷键服务停止成功");
            }
            catch (Exception ex)
            {
                return BackgroundServiceResult.CreateFailure($"快捷键服务停止失败：{ex.Message}", ex);
            }
        }

        public bool IsBackgroundServiceRunning()
        {
            return _hotkeyManager.IsEnabled;
        }
    }

    /// <summary>
    /// 无动作监控后台服务
    /// </summary>
    public class InactivityBackgroundService : IBackgroundService
    {
        /// <summary>
        /// Null before the first start and after a successful stop. It is kept after a failed stop
        /// so the stop can be retried.
        /// </summary>
        private InactivityManager _inactivityManager;

        public string ServiceName => "无动作时";
        public string ServiceDescription => "用户活动监控和自动执行系统操作服务";

        public bool IsBackgroundModeEnabled()
        {
            try
            {
                // 使用InactivityConfig的静态实例读取后台运行设置
                var config = InactivityConfig.Instance;
                // The setting is read from the InactivityConfig singleton, and any exception while
                // reading it counts as disabled.
                return config.BackgroundMode;
            }
            catch
            {
                return false;
            }
        }

        public BackgroundServiceResult StartBackgroundService()
        {
            try
            {
                // 重新创建InactivityManager实例以确保配置已加载（先停止仍在运行的旧实例）
                _inactivityManager?.Dispose();
                // If StartMonitoring fails, the new instance stays referenced, so running then
                // depends on its IsRunning value.
                _inactivityManager = new InactivityManager();
                var result = _inactivityManager.StartMonitoring();
                if (result.IsSuccess)
                {
                    return BackgroundServiceResult.CreateSuccess("无动作时服务启动成功");
                }
                else
                {
                    return BackgroundServiceResult.CreateFailure($"无动作时服务启动失败：{result.Message}");
                }
            }
            catch (Exception ex)
            {
                return BackgroundServiceResult.CreateFailure($"无动作时服务启动失败：{ex.Message}", ex);
            }
        }

        public BackgroundServiceResult StopBackgroundService()
        {
            try
            {
                if (_inactivityManager != null)
                {
                    // The reference is dropped only when StopMonitoring succeeds.
                    var result = _inactivityManager.StopMonitoring();
                    if (result.IsSuccess)
                    {
                        // 清空实例引用
                        _inactivityManager = null;
                        return BackgroundServiceResult.CreateSuccess("无动作时服务停止成功");
                    }
                    else
                    {
                        return BackgroundServiceResult.CreateFailure($"无动作时服务停止失败：{result.Message}");
                    }
                }
                else
                {
                    // Stopping a service that never started still reports success.
                    return BackgroundServiceResult.CreateSuccess("无动作时服务未运行");
                }
            }
            catch (Exception ex)
            {
                return BackgroundServiceResult.CreateFailure($"无动作时服务停止失败：{ex.Message}", ex);
            }
        }

        public bool IsBackgroundServiceRunning()
        {
            return _inactivityManager != null && _inactivityManager.IsRunning;
        }
    }

    /// <summary>
    /// 快捷复制粘贴后台服务
    /// </summary>
    public class QuickCopyBackgroundService : IBackgroundService
    {
        /// <summary>
        /// Like the hotkey service, this wraps a shared singleton and controls it only through its
        /// IsEnabled flag.
        /// </summary>
        private readonly QuickCopyManager _quickCopyManager;

        public QuickCopyBackgroundService()
        {
            _quickCopyManager = QuickCopyManager.Instance;
        }

        public string ServiceName => "快捷复制粘贴";
        public string ServiceDescription => "全局快捷复制粘贴服务，支持快捷键复制和粘贴文本";

        public bool IsBackgroundModeEnabled()
        {
            try
            {
                // Reads key QuickCopyBackgroundMode from section AppSettings, defaulting to false
                // when the key is absent.
                return AppConfig.Instance.GetBool("AppSettings", "QuickCopyBackgroundMode", false);
            }
            catch
            {
                return false;
            }
        }

        public BackgroundServiceResult StartBackgroundService()
        {
            try
            {
                // 使用现有的IsEnabled属性启动服务
                if (_quickCopyManager.Items.Any(i => i.IsEnabled) || _quickCopyManager.Groups.Any(g => g.IsEnabled))
                {
                    // IsEnabled is set only when at least one item or group is enabled. Otherwise
                    // success is returned without changing IsEnabled, so
                    // IsBackgroundServiceRunning can stay false and StopAll skips the service.
                    _quickCopyManager.IsEnabled = true;
                    return BackgroundServiceResult.CreateSuccess("快捷复制服务启动成功");
                }
                else
                {
                    return BackgroundServiceResult.CreateSuccess("快捷复制服务已启动，但没有启用的项或分组");
                }
            }
            catch (Exception ex)
            {
                return BackgroundServiceResult.CreateFailure($"快捷复制服务启动失败：{ex.Message}", ex);
            }
        }

        public BackgroundServiceResult StopBackgroundService()
        {
            try
            {
                _quickCopyManager.IsEnabled = false;
                return BackgroundServiceResult.CreateSuccess("快捷复制服务停止成功");
            }
            catch (Exception ex)
            {
                return BackgroundServiceResult.CreateFailure($"快捷复制服务停止失败：{ex.Message}", ex);
            }
        }

        public bool IsBackgroundServiceRunning()
        {
            // Running is simply the manager's IsEnabled flag, whoever set it.
            return _quickCopyManager.IsEnabled;
        }
    }

    /// <summary>
    /// 自动化任务后台服务
    /// </summary>
    public class AutorunTaskBackgroundService : IBackgroundService
    {
        private readonly AutorunTaskManager _taskManager;

        public AutorunTaskBackgroundService()
        {
            _taskManager = AutorunTaskManager.Instance;
        }

        public string ServiceName => "自动化任务";
        public string ServiceDescription => "定时任务和自动化操作管理服务";

        public bool IsBackgroundModeEnabled()
        {
            try
            {
                // 如果有启用的自动化任务，则认为服务应该运行
                return _taskManager.Tasks.Any(task => task.IsEnabled);
            }
            catch
            {
                return false;
            }
        }

        public BackgroundServiceResult StartBackgroundService()
        {
            try
            {
                // 获取所有启用的自动化任务
                var enabledTasks = _taskManager.Tasks.Where(task => task.IsEnabled).ToList();
                
                int successCount = 0;
                int failureCount = 0;
                
                // 逐个执行启用的自动化任务
                foreach (var task in enabledTasks)
                {
                    try
                    {
                        // Each enabled task runs once at start. A false return and an exception
                        // both count as a failure, and only the exception is logged.
                        if (task.Execute())
                        {
                            successCount++;
                        }
                        else
                        {
                            failureCount++;
                        }
                    }
                    catch (Exception taskEx)
                    {
                        LogManager.LogError($"执行自动化任务失败：{task.Name}", taskEx);
                        failureCount++;
                    }
                }
                
                // Example: 3 succeed and 0 fail gives plain success; 2 and 1 gives success with
                // partial counts; 0 and 2 gives failure. With no enabled tasks both counts are 0,
                // and the result is success with 0 executed.
                if (failureCount == 0)
                {
                    return BackgroundServiceResult.CreateSuccess($"自动化任务服务启动成功，执行了 {successCount} 个任务");
                }
                else if (successCount > 0)
                {
                    return BackgroundServiceResult.CreateSuccess($"自动化任务服务部分启动成功，成功 {successCount} 个，失败 {failureCount} 个");
                }
                else
                {
                    return BackgroundServiceResult.CreateFailure($"自动化任务服务启动失败，所有 {failureCount} 个任务都执行失败");
                }
            }
            catch (Exception ex)
            {
                return BackgroundServiceResult.CreateFailure($"自动化任务服务启动失败：{ex.Message}", ex);
            }
        }

        /// <summary>
        /// Stopping does nothing. Running stays true while any task is enabled, so StopAll calls
        /// this on every pass without changing the state.
        /// </summary>
        public BackgroundServiceResult StopBackgroundService()
        {
            try
            {
                // 自动化任务服务停止时不执行任何操作
                return BackgroundServiceResult.CreateSuccess("自动化任务服务停止成功");
            }
            catch (Exception ex)
            {
                return BackgroundServiceResult.CreateFailure($"自动化任务服务停止失败：{ex.Message}", ex);
            }
        }

        public bool IsBackgroundServiceRunning()
        {
            try
            {
                // 检查是否有启用的任务，如果有则认为服务"运行中"
                return _taskManager.Tasks.Any(task => task.IsEnabled);
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// 时间同步后台服务
    /// </summary>
    public class TimeSyncBackgroundService : IBackgroundService, IDisposable
    {
        private readonly TimeSyncManager _timeSyncManager;
        /// <summary>
        /// A one-shot timer, replaced on each start and set to null on stop. The elapsed callback
        /// uses a null timer to tell that it must not reschedule.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// A new source is created for each start. It is cancelled on stop so an in-flight sync
        /// sees the request and the callback stops rescheduling.
        /// </summary>
        private System.Threading.CancellationTokenSource _cts;
        private bool _isRunning;
        private bool _disposed;
        /// <summary>
        /// Guards _timer, _cts and _isRunning, which are touched both by callers and by timer
        /// callbacks on thread-pool threads.
        /// </summary>
        private readonly object _stateLock = new object();

        public TimeSyncBackgroundService()
        {
            _timeSyncManager = TimeSyncManager.Instance;
        }

        public string ServiceName => "时间同步服务";
        public string ServiceDescription => "定期向指定服务器请求网络时间，并自动同步系统时间";

        public bool IsBackgroundModeEnabled()
        {
            var settings = _timeSyncManager.GetSettings();
            // Both settings must be on. Exceptions from GetSettings are not caught here and go to
            // the caller.
            return settings.EnableScheduledSync && settings.EnableBackgroundSync;
        }

        public BackgroundServiceResult StartBackgroundService()
        {
            lock (_stateLock)
            {
                // A repeated start while running returns success without creating a second timer.
                if (_isRunning)
                    return BackgroundServiceResult.CreateSuccess("时间同步服务已在运行");

                var settings = _timeSyncManager.GetSettings();
                if (!settings.EnableScheduledSync || !settings.EnableBackgroundSync)
                    return BackgroundServiceResult.CreateFailure("未启用定时同步或后台运行");

                // A fresh source is needed because the previous one was cancelled and disposed by
                // StopBackgroundService.
                _cts = new System.Threading.CancellationTokenSource();

                // 使用单次触发的 System.Timers.Timer，每次触发后重新读取配置、按需设置新间隔，
                // 设置页修改间隔可在下一次触发后生效，无需重启。
                _timer = new System.Timers.Timer(
                    TimeSpan.FromSeconds(settings.SyncIntervalSeconds).TotalMilliseconds)
                {
                    AutoReset = false
                };
                // The handler is attached before Start so the first firing cannot be missed.
                _timer.Elapsed += OnTimerElapsed;
                _timer.Start();

                _isRunning = true;
                return BackgroundServiceResult.CreateSuccess("时间同步后台服务已启动");
            }
        }

        public BackgroundServiceResult StopBackgroundService()
        {
            lock (_stateLock)
            {
                if (!_isRunning)
                    return BackgroundServiceResult.CreateSuccess("时间同步服务已停止");

                // Cancelling before disposing signals any sync already in progress, and it makes a
                // callback's finally block skip rescheduling.
                _cts?.Cancel();
                _timer?.Stop();
                _timer?.Dispose();
                // Setting _timer and _cts to null is what the callback's finally block checks
                // under the lock to know the service has stopped.
                _timer = null;
                _cts?.Dispose();
                _cts = null;

                _isRunning = false;
                return BackgroundServiceResult.CreateSuccess("时间同步后台服务已停止");
            }
        }

        public bool IsBackgroundServiceRunning()
        {
            lock (_stateLock)
            {
                return _isRunning;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread each time the one-shot timer fires. ExecuteSyncAsync
        /// catches its own exceptions, and the finally block arms the next firing.
        /// </summary>
        private async void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                await ExecuteSyncAsync().ConfigureAwait(false);
            }
            finally
            {
                // 每次触发都重新读取配置，按最新间隔安排下一次触发，
                // 这样修改间隔后无需重启即可生效
                lock (_stateLock)
                {
                    // Rescheduling happens only while this start's timer and source are still in
                    // place and not cancelled, so a stop during a sync ends the cycle.
                    if (_timer != null && _cts != null && !_cts.IsCancellationRequested)
                    {
                        var settings = _timeSyncManager.GetSettings();
                        // The interval is counted from the end of a sync. Example: with 60 seconds
                        // and a sync taking 5 seconds, firings are about 65 seconds apart.
                        _timer.Interval = TimeSpan.FromSeconds(settings.SyncIntervalSeconds).TotalMilliseconds;
                        _timer.Start();
                    }
                }
            }
        }

        private async System.Threading.Tasks.Task ExecuteSyncAsync()
        {
            System.Threading.CancellationToken token;
            lock (_stateLock)
            {
                // The token is copied under the lock so reading it cannot overlap with
                // StopBackgroundService disposing the source.
                token = _cts?.Token ?? System.Threading.CancellationToken.None;
            }
            if (token.IsCancellationRequested)
                return;

            try
            {
                // A cancellation thrown from the sync is ignored silently, while any other
                // exception is logged and not rethrown into the async void handler.
                await _timeSyncManager.SyncNowAsync(null, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                LogManager.LogError("后台时间同步失败", ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // When the service was running, StopBackgroundService already disposes both
                    // objects and sets them to null.
                    StopBackgroundService();
                    // These calls matter only when start never reached _isRunning, for example a
                    // _cts left over from a start whose timer constructor threw.
                    _timer?.Dispose();
                    _cts?.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
