/*
 * Keeps one process-wide time-sync coordinator. It loads settings from the app configuration,
 * normalizes them, and hands callers clones. SaveSettings normalizes, stores and persists new
 * settings under _settingsLock, and the same lock guards the last result. SyncNowAsync allows one
 * sync at a time through a one-slot semaphore. It resolves a host (override, custom or built-in),
 * asks TimeSyncClient for network time, then tries to set the system clock through TimeSyncHelper.
 * Each of its returns goes through RecordResult, which stores, logs and raises SyncCompleted.
 * ApplyBackgroundPreference starts or stops the named background service to match two settings
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using _ixlato.Core.Configuration;
using _ixlato.Core.Models;
using _ixlato.Utils;

namespace _ixlato.Core.Managers
{
    /// <summary>
    /// 管理时间同步服务的配置、状态与执行。
    /// </summary>
    public class TimeSyncManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe creation, so the constructor runs once, on the
        /// first Instance access, even if several threads race.
        /// </summary>
        private static readonly Lazy<TimeSyncManager> _instance =
            new Lazy<TimeSyncManager>(() => new TimeSyncManager());

        /// <summary>
        /// The key passed to BackgroundServiceManager when ApplyBackgroundPreference starts or
        /// stops this service.
        /// </summary>
        public const string BackgroundServiceName = "时间同步服务";
        /// <summary>
        /// Floor enforced by NormalizeSettings. For example, a saved or configured interval of 2
        /// seconds becomes 5.
        /// </summary>
        public const int MinimumIntervalSeconds = 5;
        /// <summary>
        /// The Id of the first built-in entry. NormalizeSettings falls back to it for an unknown
        /// SelectedServerId.
        /// </summary>
        public const string DefaultServerId = "windows";

        /// <summary>
        /// Guards both _settings and _lastResult, so readers never see a half-replaced reference.
        /// </summary>
        private readonly object _settingsLock = new object();
        private readonly List<TimeSyncServer> _builtInServers;
        private readonly TimeSyncClient _client;
        /// <summary>
        /// A SemaphoreSlim is used because the protected section awaits network I/O, which a lock
        /// statement cannot span. Its count of 1 lets only one SyncNowAsync run at once, and later
        /// callers queue.
        /// </summary>
        private readonly SemaphoreSlim _syncLock;

        private TimeSyncSettings _settings;
        private TimeSyncResult _lastResult;

        private TimeSyncManager()
        {
            // Order matters here: _builtInServers must exist before LoadSettingsFromConfig runs,
            // because NormalizeSettings checks SelectedServerId against that list.
            _client = new TimeSyncClient();
            _syncLock = new SemaphoreSlim(1, 1);
            _builtInServers = BuildDefaultServers();
            _settings = LoadSettingsFromConfig();
        }

        /// <summary>
        /// 单例实例。
        /// </summary>
        public static TimeSyncManager Instance => _instance.Value;

        /// <summary>
        /// 最近一次同步结果。
        /// </summary>
        public TimeSyncResult LastResult
        {
            get
            {
                lock (_settingsLock)
                {
                    // Holds null until the first RecordResult call.
                    return _lastResult;
                }
            }
        }

        /// <summary>
        /// 内置服务器列表。
        /// </summary>
        public IReadOnlyList<TimeSyncServer> BuiltInServers => _builtInServers.AsReadOnly();

        /// <summary>
        /// 当一次同步完成时触发（包括成功或失败）。
        /// </summary>
        public event EventHandler<TimeSyncResult> SyncCompleted;

        /// <summary>
        /// 获取当前时间同步配置的副本。
        /// </summary>
        public TimeSyncSettings GetSettings()
        {
            lock (_settingsLock)
            {
                // Returns a copy so callers can edit it freely. Edits take effect only when passed
                // back through SaveSettings.
                return _settings.Clone();
            }
        }

        /// <summary>
        /// 保存新的配置。
        /// </summary>
        public void SaveSettings(TimeSyncSettings settings)
        {
            if (settings == null)
            {
                // A null argument is rejected before the lock, so the stored settings are never
                // replaced by null.
                throw new ArgumentNullException(nameof(settings));
            }

            lock (_settingsLock)
            {
                // NormalizeSettings edits the passed object in place and returns it. Normalizing
                // and persisting under the lock keeps concurrent saves from interleaving their
                // config writes.
                _settings = NormalizeSettings(settings);
                PersistSettings(_settings);
            }
        }

        /// <summary>
        /// 获取当前实际使用的服务器地址。
        /// </summary>
        /// <param name="settings">若为 null，则使用当前配置。</param>
        public string GetEffectiveServerHost(TimeSyncSettings settings = null)
        {
            // Settings passed in by the caller are not normalized here, which is why the
            // custom-host check below repeats the blank test and trims.
            TimeSyncSettings targetSettings = settings ?? GetSettings();

            // A custom host wins only when the flag is set and the host is not blank. For example,
            // UseCustomServer true with "  " falls through to the built-in lookup.
            if (targetSettings.UseCustomServer && !string.IsNullOrWhiteSpace(targetSettings.CustomServerHost))
            {
                return targetSettings.CustomServerHost.Trim();
            }

            // An unknown id falls back to the first built-in entry. The list is built non-empty,
            // so First() has an element.
            TimeSyncServer server = _builtInServers
                .FirstOrDefault(s => s.Id == targetSettings.SelectedServerId) ?? _builtInServers.First();

            return server.Host;
        }

        /// <summary>
        /// 立即执行一次时间同步。
        /// </summary>
        /// <param name="serverHostOverride">可选的服务器地址，若不指定则使用当前配置。</param>
        /// <param name="cancellationToken">取消令牌。</param>
        public async Task<TimeSyncResult> SyncNowAsync(string serverHostOverride = null,
            CancellationToken cancellationToken = default)
        {
            // Waits outside the try: if cancellation fires while waiting, the slot was never taken
            // and must not be released by the finally.
            await _syncLock.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                // Captured before the network query, so the offset below is measured against the
                // moment the sync began.
                DateTime localBefore = DateTime.Now;
                string serverHost = string.IsNullOrWhiteSpace(serverHostOverride)
                    ? GetEffectiveServerHost()
                    : serverHostOverride.Trim();

                if (string.IsNullOrWhiteSpace(serverHost))
                {
                    return RecordResult(TimeSyncResult.CreatePartial(
                        "未配置时间服务器，无法同步", serverHost, localBefore));
                }

                // A query failure comes back as a result object. Exceptions or cancellation thrown
                // here skip RecordResult but still release the semaphore.
                TimeSyncClientResult queryResult = await _client
                    .QueryNetworkTimeAsync(serverHost, 4000, cancellationToken)
                    .ConfigureAwait(false);

                if (!queryResult.Success || !queryResult.NetworkTimeUtc.HasValue)
                {
                    string message = queryResult.ErrorMessage ?? "无法获取网络时间";
                    return RecordResult(TimeSyncResult.CreatePartial(
                        message, serverHost, localBefore,
                        roundtripTime: queryResult.RoundtripTime,
                        exception: queryResult.Exception));
                }

                DateTime networkUtc = queryResult.NetworkTimeUtc.Value;
                // Example: network time converts to local 10:00:02.5 and localBefore was
                // 10:00:00.0, giving +2500 ms, meaning the local clock was behind. The value also
                // includes the time spent on the query.
                TimeSpan offset = networkUtc.ToLocalTime() - localBefore;

                string error;
                // Setting the clock can fail while the query succeeded. That outcome is recorded
                // as partial, but it still keeps the network time and offset for display.
                if (!TimeSyncHelper.TryApplySystemTime(networkUtc, out error))
                {
                    string failureMessage = $"已获取网络时间，但设置系统时间失败：{error ?? "未知错误"}（请以管理员身份运行）";
                    return RecordResult(TimeSyncResult.CreatePartial(
                        failureMessage, serverHost, localBefore, networkUtc, offset,
                        queryResult.RoundtripTime));
                }

                // Math.Abs reports only magnitude, so offsets of -2500 and +2500 ms both read
                // "2500 ms", and F0 rounds to whole milliseconds.
                string successMessage = $"时间同步完成，偏差 {Math.Abs(offset.TotalMilliseconds):F0} ms";
                return RecordResult(TimeSyncResult.CreateSuccess(
                    successMessage, serverHost, localBefore, networkUtc, offset,
                    queryResult.RoundtripTime));
            }
            finally
            {
                // Released in finally so a thrown query or clock error cannot leave later syncs
                // blocked forever.
                _syncLock.Release();
            }
        }

        /// <summary>
        /// 确保后台服务状态与当前配置一致。
        /// </summary>
        public void ApplyBackgroundPreference()
        {
            TimeSyncSettings settings = GetSettings();
            BackgroundServiceManager manager = BackgroundServiceManager.Instance;

            // Both flags are required. NormalizeSettings already clears EnableBackgroundSync
            // whenever scheduling is off, so stored settings cannot request background sync
            // without scheduling.
            if (settings.EnableScheduledSync && settings.EnableBackgroundSync)
            {
                manager.StartService(BackgroundServiceName);
            }
            else
            {
                manager.StopService(BackgroundServiceName);
            }
        }

        /// <summary>
        /// Stores the result under the lock, but logs and raises the event outside it. The event
        /// fires while SyncNowAsync still holds _syncLock, on whatever thread the awaited
        /// continuation ran, so handlers may need to marshal to a UI thread. A handler that
        /// synchronously waits on another SyncNowAsync would block.
        /// </summary>
        private TimeSyncResult RecordResult(TimeSyncResult result)
        {
            lock (_settingsLock)
            {
                _lastResult = result;
            }

            // Results whose Success is false are logged as warnings together with their exception,
            // if any.
            if (result.Success)
            {
                LogManager.LogInfo(
                    $"时间同步成功：{result.Message}",
                    null);
            }
            else
            {
                LogManager.LogWarning(
                    $"时间同步失败：{result.Message}",
                    result.Exception);
            }

            // The handler list is read once by the null-conditional call, so a handler
            // unsubscribing concurrently does not cause a null invoke.
            SyncCompleted?.Invoke(this, result);
            return result;
        }

        private TimeSyncSettings LoadSettingsFromConfig()
        {
            AppConfig config = AppConfig.Instance;

            // Every key lives in the "TimeSync" section. A missing key takes the default shown, so
            // a fresh config yields the default server, no custom host and scheduling off.
            TimeSyncSettings settings = new TimeSyncSettings
            {
                SelectedServerId = config.GetString("TimeSync", "SelectedServerId", DefaultServerId),
                UseCustomServer = config.GetBool("TimeSync", "UseCustomServer", false),
                CustomServerHost = config.GetString("TimeSync", "CustomServerHost", string.Empty),
                EnableScheduledSync = config.GetBool("TimeSync", "EnableScheduledSync", false),
                EnableBackgroundSync = config.GetBool("TimeSync", "EnableBackgroundSync", false),
                // 默认每小时同步一次
                SyncIntervalSeconds = config.GetInt("TimeSync", "SyncIntervalSeconds", 3600)
            };

            // Stored values are corrected on load too. For example, an interval of 1 becomes 5,
            // and an unknown server id becomes the default.
            return NormalizeSettings(settings);
        }

        /// <summary>
        /// Called only inside _settingsLock from SaveSettings. It writes all six keys, then saves
        /// once, and null strings are written as empty.
        /// </summary>
        private void PersistSettings(TimeSyncSettings settings)
        {
            AppConfig config = AppConfig.Instance;

            config.SetString("TimeSync", "SelectedServerId", settings.SelectedServerId ?? string.Empty);
            config.SetBool("TimeSync", "UseCustomServer", settings.UseCustomServer);
            config.SetString("TimeSync", "CustomServerHost", settings.CustomServerHost ?? string.Empty);
            config.SetBool("TimeSync", "EnableScheduledSync", settings.EnableScheduledSync);
            config.SetBool("TimeSync", "EnableBackgroundSync", settings.EnableBackgroundSync);
            config.SetInt("TimeSync", "SyncIntervalSeconds", settings.SyncIntervalSeconds);

            config.SaveConfiguration();
        }

        /// <summary>
        /// Step order matters. The host is trimmed before the blank check, and UseCustomServer is
        /// cleared before the server-id check, so a blank custom host also gets a validated
        /// built-in id. When UseCustomServer stays true, SelectedServerId is kept even if unknown.
        /// </summary>
        private TimeSyncSettings NormalizeSettings(TimeSyncSettings settings)
        {
            if (settings.SyncIntervalSeconds < MinimumIntervalSeconds)
            {
                settings.SyncIntervalSeconds = MinimumIntervalSeconds;
            }

            settings.CustomServerHost = (settings.CustomServerHost ?? string.Empty).Trim();

            if (settings.UseCustomServer && string.IsNullOrWhiteSpace(settings.CustomServerHost))
            {
                settings.UseCustomServer = false;
            }

            if (!settings.UseCustomServer)
            {
                bool exists = _builtInServers.Any(s => s.Id == settings.SelectedServerId);
                if (!exists)
                {
                    settings.SelectedServerId = DefaultServerId;
                }
            }

            // Background sync depends on scheduled sync. Turning scheduling off forces background
            // off, for example {Scheduled=false, Background=true} becomes {false, false}.
            if (!settings.EnableScheduledSync)
            {
                settings.EnableBackgroundSync = false;
            }

            return settings;
        }

        /// <summary>
        /// Eleven entries. The first uses DefaultServerId, which makes the First() fallback in
        /// GetEffectiveServerHost and the default id point at the same server. Ids are compared
        /// with ordinal ==, so lookups are case-sensitive.
        /// </summary>
        private static List<TimeSyncServer> BuildDefaultServers()
        {
            return new List<TimeSyncServer>
            {
                new TimeSyncServer(
                    DefaultServerId,
                    "Windows 授时服务",
                    "time.windows.com",
                    "Microsoft",
                    "Windows 系统默认时间服务器"),
                new TimeSyncServer(
                    "aliyun",
                    "阿里云授时中心",
                    "ntp1.aliyun.com",
                    "阿里云",
                    "覆盖全国的企业级授时节点"),
                new TimeSyncServer(
                    "tencent",
                    "腾讯云授时",
                    "ntp.tencent.com",
                    "腾讯云",
                    "腾讯云时间同步服务"),
                new TimeSyncServer(
                    "baidu",
                    "百度时间服务器",
                    "ntp.baidu.com",
                    "百度",
                    "百度公共NTP服务"),
                new TimeSyncServer(
                    "nist",
                    "国家授时中心",
                    "ntp.ntsc.ac.cn",
                    "中国科学院",
                    "国家授时中心NTP"),
                new TimeSyncServer(
                    "edu",
                    "清华大学授时",
                    "ntp.tuna.tsinghua.edu.cn",
                    "清华大学",
                    "教育网高可用授时"),
                new TimeSyncServer(
                    "apple",
                    "Apple 中国授时",
                    "time.asia.apple.com",
                    "Apple",
                    "Apple 分布式时间服务"),
                new TimeSyncServer(
                    "huawei",
                    "华为云授时",
                    "ntp.huaweicloud.com",
                    "华为云",
                    "华为云高精度授时节点"),
                new TimeSyncServer(
                    "cloudflare",
                    "Cloudflare NTP",
                    "time.cloudflare.com",
                    "Cloudflare",
                    "全球 Anycast 时间网络"),
                new TimeSyncServer(
                    "pool",
                    "NTP Pool (CN)",
                    "cn.pool.ntp.org",
                    "NTP Pool Project",
                    "中国区公共 NTP 池"),
                new TimeSyncServer(
                    "sjt",
                    "上海交大授时",
                    "ntp.sjtu.edu.cn",
                    "上海交通大学",
                    "教育网节点，低延迟")
            };
        }
    }
}
