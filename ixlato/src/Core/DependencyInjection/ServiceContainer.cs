/*
 * Keeps one shared map from a requested type to either a factory delegate or an already-built
 * object, and hands out instances on request. Registration fills _services and, for singletons,
 * _singletons; Resolve checks _singletons first and calls a factory only when no built object is
 * cached there. ServiceRegistration loads the shared Instance with the application's managers by
 * handing over their own static Instance objects. Types must be registered before they are
 * resolved, and after Clear they must be registered again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _ixlato.Core.Configuration;
using _ixlato.Core.Managers;

namespace _ixlato.Core.DependencyInjection
{
    /// <summary>
    /// 服务容器 - 简易的依赖注入容器
    /// </summary>
    public class ServiceContainer
    {
        /// <summary>
        /// Keyed by the requested type, not the implementation; a later registration for the same
        /// type replaces the earlier factory.
        /// </summary>
        private readonly Dictionary<Type, Func<object>> _services;
        /// <summary>
        /// Objects already built for singleton registrations; because Resolve looks here first, a
        /// type with an entry here never reaches its factory again.
        /// </summary>
        private readonly Dictionary<Type, object> _singletons;
        
        /// <summary>
        /// ExecutionAndPublication lets only one thread run the constructor, so concurrent first
        /// reads of Instance all get the same container.
        /// </summary>
        private static readonly Lazy<ServiceContainer> _instance = new Lazy<ServiceContainer>(
            () => new ServiceContainer(),
            System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// 单例实例（线程安全）
        /// </summary>
        public static ServiceContainer Instance => _instance.Value;

        /// <summary>
        /// 私有构造函数
        /// </summary>
        private ServiceContainer()
        {
            _services = new Dictionary<Type, Func<object>>();
            _singletons = new Dictionary<Type, object>();
        }

        /// <summary>
        /// 注册瞬时服务（每次解析都创建新实例）
        /// </summary>
        public void RegisterTransient<TService, TImplementation>()
            where TImplementation : class, TService, new()
        {
            var serviceType = typeof(TService);
            // The delegate runs new on every call, so each Resolve yields a distinct object.
            _services[serviceType] = () => new TImplementation();
        }

        /// <summary>
        /// 注册瞬时服务（使用工厂方法）
        /// </summary>
        public void RegisterTransient<TService>(Func<TService> factory)
        {
            var serviceType = typeof(TService);
            // The lambda adapts Func<TService> to Func<object> for an unconstrained TService; the
            // factory runs on every Resolve.
            _services[serviceType] = () => factory();
        }

        /// <summary>
        /// 注册单例服务（使用默认构造函数，自动延迟初始化）
        /// </summary>
        public void RegisterSingleton<TService, TImplementation>()
            where TImplementation : class, TService, new()
        {
            var serviceType = typeof(TService);
            
            // 使用延迟初始化，避免过早实例化
            _services[serviceType] = () =>
            {
                // Nothing is built at registration. The first Resolve builds the object; creation
                // happens only inside the lock after a second check, so threads that race past the
                // outer check still create just one instance.
                if (!_singletons.ContainsKey(serviceType))
                {
                    lock (_singletons)
                    {
                        if (!_singletons.ContainsKey(serviceType))
                        {
                            _singletons[serviceType] = new TImplementation();
                        }
                    }
                }
                return _singletons[serviceType];
            };
        }

        /// <summary>
        /// 注册单例服务（使用实例）
        /// </summary>
        public void RegisterSingleton<TService>(TService instance)
        {
            var serviceType = typeof(TService);
            // Stored in both maps at once, so Resolve returns it on its first check. A null
            // instance is kept and resolves as null.
            _singletons[serviceType] = instance;
            _services[serviceType] = () => instance;
        }

        /// <summary>
        /// 注册单例服务（使用工厂方法）
        /// </summary>
        public void RegisterSingleton<TService>(Func<TService> factory)
        {
            var serviceType = typeof(TService);
            
            // 使用延迟初始化
            _services[serviceType] = () =>
            {
                // The factory runs on the first Resolve and its result is reused afterwards. If it
                // throws, nothing is stored and the next Resolve calls it again.
                if (!_singletons.ContainsKey(serviceType))
                {
                    lock (_singletons)
                    {
                        if (!_singletons.ContainsKey(serviceType))
                        {
                            _singletons[serviceType] = factory();
                        }
                    }
                }
                return _singletons[serviceType];
            };
        }

        /// <summary>
        /// 解析服务（通过泛型）
        /// </summary>
        public TService Resolve<TService>()
        {
            var serviceType = typeof(TService);

            if (_singletons.ContainsKey(serviceType))
            {
                return (TService)_singletons[serviceType];
            }

            if (_services.ContainsKey(serviceType))
            {
                return (TService)_services[serviceType]();
            }

            throw new InvalidOperationException($"服务 {serviceType.Name} 未注册");
        }

        /// <summary>
        /// 尝试解析服务
        /// </summary>
        public bool TryResolve<TService>(out TService service)
        {
            try
            {
                // Any exception means false, including one thrown by a factory or by the cast, so
                // false does not only mean unregistered.
                service = Resolve<TService>();
                return true;
            }
            catch
            {
                service = default(TService);
                return false;
            }
        }

        /// <summary>
        /// 检查服务是否已注册
        /// </summary>
        public bool IsRegistered<TService>()
        {
            var serviceType = typeof(TService);
            // Checking registration builds nothing, so a lazy singleton stays unbuilt.
            return _services.ContainsKey(serviceType) || _singletons.ContainsKey(serviceType);
        }

        /// <summary>
        /// 清空容器
        /// </summary>
        public void Clear()
        {
            // Each cached IDisposable is disposed; an exception from one Dispose is swallowed so
            // the rest are still disposed and the map is still cleared. Lazy singletons never
            // resolved are not in _singletons and are not disposed.
            _services.Clear();
            // 释放单例资源
            foreach (var singleton in _singletons.Values.OfType<IDisposable>())
            {
                try
                {
                    singleton.Dispose();
                }
                catch { }
            }
            _singletons.Clear();
        }
    }

    /// <summary>
    /// 服务注册助手类 - 预注册所有核心服务
    /// </summary>
    public static class ServiceRegistration
    {
        /// <summary>
        /// 注册所有核心服务
        /// </summary>
        public static void RegisterAllServices()
        {
            // Each manager is registered under its concrete type with its existing static
            // Instance, so Resolve<ToolManager>() returns ToolManager.Instance itself. Calling
            // this again overwrites the same entries.
            var container = ServiceContainer.Instance;

            // ========== 核心服务注册 ==========
            
            // 配置管理器（单例）
            container.RegisterSingleton<AppConfig>(AppConfig.Instance);
            
            // 工具管理器（单例）
            container.RegisterSingleton<ToolManager>(ToolManager.Instance);
            
            // 后台服务管理器（单例）
            container.RegisterSingleton<BackgroundServiceManager>(BackgroundServiceManager.Instance);
            
            // 自动运行任务管理器（单例）
            container.RegisterSingleton<AutorunTaskManager>(AutorunTaskManager.Instance);
            
            // 收藏夹管理器（单例）
            container.RegisterSingleton<FavoriteCollectionManager>(FavoriteCollectionManager.Instance);
            
            // 更新管理器（单例）
            container.RegisterSingleton<UpdateManager>(UpdateManager.Instance);
            
            // 全局热键管理器（单例）
            container.RegisterSingleton<GlobalHotkeyManager>(GlobalHotkeyManager.Instance);
            
            // 快速复制管理器（单例）
            container.RegisterSingleton<QuickCopyManager>(QuickCopyManager.Instance);
            
            // 时间同步管理器（单例）
            container.RegisterSingleton<TimeSyncManager>(TimeSyncManager.Instance);
        }

        /// <summary>
        /// 获取服务实例（辅助方法）
        /// </summary>
        public static T GetService<T>()
        {
            return ServiceContainer.Instance.Resolve<T>();
        }

        /// <summary>
        /// 尝试获取服务实例
        /// </summary>
        public static bool TryGetService<T>(out T service)
        {
            return ServiceContainer.Instance.TryResolve<T>(out service);
        }
    }
}
