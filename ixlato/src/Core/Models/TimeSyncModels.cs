/*
 * Data types for network time synchronization: an immutable result object, a server descriptor and
 * a mutable settings object. TimeSyncResult can only be built through its two factory methods
 * because all its setters are private. CreateSuccess always marks the system time as updated.
 * CreatePartial always reports failure with no update, but it can still carry the network time,
 * offset and round-trip values measured before the failure. TimeSyncSettings.Clone gives a
 * property-by-property copy, so a caller can edit settings without changing the original.
 */
using System;

namespace _ixlato.Core.Models
{
    /// <summary>
    /// 时间同步结果，包含同步状态、网络时间与偏移量等信息
    /// </summary>
    public class TimeSyncResult
    {
        /// <summary>
        /// 同步是否成功
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// 友好的消息文本
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// 使用的服务器地址
        /// </summary>
        public string ServerHost { get; private set; }

        /// <summary>
        /// 同步前的本地时间（本地时区）
        /// </summary>
        public DateTime LocalTimeBefore { get; private set; }

        /// <summary>
        /// 从网络获取的时间（UTC）
        /// </summary>
        public DateTime? NetworkTimeUtc { get; private set; }

        /// <summary>
        /// 系统测得的时间偏移
        /// </summary>
        public TimeSpan? Offset { get; private set; }

        /// <summary>
        /// 往返时延
        /// </summary>
        public TimeSpan? RoundtripTime { get; private set; }

        /// <summary>
        /// 是否已经应用系统时间
        /// </summary>
        public bool SystemTimeUpdated { get; private set; }

        /// <summary>
        /// 发生错误时携带的异常
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// networkTimeUtc is not nullable here, so every success carries a network time. Offset and
        /// round-trip time may still be null, and Exception stays null.
        /// </summary>
        public static TimeSyncResult CreateSuccess(
            string message,
            string serverHost,
            DateTime localTimeBefore,
            DateTime networkTimeUtc,
            TimeSpan? offset,
            TimeSpan? roundtripTime)
        {
            return new TimeSyncResult
            {
                Success = true,
                Message = message,
                ServerHost = serverHost,
                LocalTimeBefore = localTimeBefore,
                NetworkTimeUtc = networkTimeUtc,
                Offset = offset,
                RoundtripTime = roundtripTime,
                SystemTimeUpdated = true
            };
        }

        /// <summary>
        /// All trailing arguments default to null, so passing only message, host and local time
        /// describes a plain failure. Values measured before the failure can be kept by passing
        /// them.
        /// </summary>
        public static TimeSyncResult CreatePartial(
            string message,
            string serverHost,
            DateTime localTimeBefore,
            DateTime? networkTimeUtc = null,
            TimeSpan? offset = null,
            TimeSpan? roundtripTime = null,
            Exception exception = null)
        {
            return new TimeSyncResult
            {
                Success = false,
                Message = message,
                ServerHost = serverHost,
                LocalTimeBefore = localTimeBefore,
                NetworkTimeUtc = networkTimeUtc,
                Offset = offset,
                RoundtripTime = roundtripTime,
                SystemTimeUpdated = false,
                Exception = exception
            };
        }
    }

    /// <summary>
    /// 时间同步服务器描述
    /// </summary>
    public class TimeSyncServer
    {
        public TimeSyncServer(string id, string name, string host, string provider, string description = null)
        {
            Id = id;
            Name = name;
            Host = host;
            Provider = provider;
            // A null description becomes empty so display code can use it directly. The other
            // arguments are stored as given, and the get-only properties make the object fixed
            // after construction.
            Description = description ?? string.Empty;
        }

        public string Id { get; }

        public string Name { get; }

        public string Host { get; }

        public string Provider { get; }

        public string Description { get; }

        public override string ToString()
        {
            // For example, Name "A" with Host "h" gives "A (h)".
            return $"{Name} ({Host})";
        }
    }

    /// <summary>
    /// 时间同步相关设置
    /// </summary>
    public class TimeSyncSettings
    {
        public string SelectedServerId { get; set; }

        public bool UseCustomServer { get; set; }

        public string CustomServerHost { get; set; }

        public bool EnableBackgroundSync { get; set; }

        public bool EnableScheduledSync { get; set; }

        public int SyncIntervalSeconds { get; set; }

        public TimeSyncSettings Clone()
        {
            // All six properties are copied, and they are value types or immutable strings, so the
            // copy shares no editable state with the original.
            return new TimeSyncSettings
            {
                SelectedServerId = this.SelectedServerId,
                UseCustomServer = this.UseCustomServer,
                CustomServerHost = this.CustomServerHost,
                EnableScheduledSync = this.EnableScheduledSync,
                EnableBackgroundSync = this.EnableBackgroundSync,
                SyncIntervalSeconds = this.SyncIntervalSeconds
            };
        }
    }
}
