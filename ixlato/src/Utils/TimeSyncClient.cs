/*
 * Queries an SNTP server over UDP for the current UTC time. QueryNetworkTimeAsync resolves the
 * host, sends a single 48-byte client request to port 123 and waits up to the timeout for a reply.
 * It then converts the server's transmit timestamp with ExtractMilliseconds. Each outcome, a
 * thrown exception included, comes back as a TimeSyncClientResult rather than as an exception.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace _ixlato.Utils
{
    /// <summary>
    /// 简易SNTP客户端，用于从网络时间服务器获取当前UTC时间。
    /// </summary>
    public class TimeSyncClient
    {
        /// <summary>
        /// NTP timestamps count seconds from this UTC epoch.
        /// </summary>
        private static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private const int NtpPort = 123;

        /// <summary>
        /// The timeout bounds the send and the reply wait but not the DNS lookup, so the total time
        /// can be longer.
        /// </summary>
        public async Task<TimeSyncClientResult> QueryNetworkTimeAsync(string serverHost, int timeoutMilliseconds = 4000, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(serverHost))
            {
                return TimeSyncClientResult.CreateFailure("时间服务器地址不能为空");
            }

            try
            {
                var addresses = await Dns.GetHostAddressesAsync(serverHost);
                // Takes the first IPv4 or IPv6 address in DNS order and skips other address
                // families.
                var address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork || a.AddressFamily == AddressFamily.InterNetworkV6);
                if (address == null)
                {
                    return TimeSyncClientResult.CreateFailure("无法解析时间服务器地址");
                }

                // The client is created for the family of the chosen address, so IPv6 servers can
                // be reached as well.
                using (var udpClient = new UdpClient(address.AddressFamily))
                {
                    // Socket timeouts apply only to synchronous calls, so the asynchronous receive
                    // below is bounded separately.
                    udpClient.Client.ReceiveTimeout = timeoutMilliseconds;
                    udpClient.Client.SendTimeout = timeoutMilliseconds;

                    var endpoint = new IPEndPoint(address, NtpPort);
                    byte[] ntpData = new byte[48];
                    // Every other byte stays zero, so the request carries no client timestamp.
                    ntpData[0] = 0x1B; // LI = 0, VN = 3, Mode = 3 (client)

                    var sendTime = DateTime.UtcNow;
                    await udpClient.SendAsync(ntpData, ntpData.Length, endpoint).ConfigureAwait(false);

                    using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                    {
                        // Either the caller's cancellation or the timeout ends the delay, and both
                        // are reported with the timeout message.
                        cts.CancelAfter(timeoutMilliseconds);

                        var receiveTask = udpClient.ReceiveAsync();
                        // The infinite delay can only finish by cancellation; WhenAny returns it
                        // as the completed task without throwing.
                        var completedTask = await Task.WhenAny(receiveTask, Task.Delay(Timeout.Infinite, cts.Token)).ConfigureAwait(false);

                        if (completedTask != receiveTask)
                        {
                            return TimeSyncClientResult.CreateFailure("等待时间服务器响应超时");
                        }

                        // If the receive failed, Result throws an AggregateException, which is
                        // caught by the general handler rather than the SocketException handler.
                        var response = receiveTask.Result.Buffer;
                        // The timestamp is read from bytes 40 to 47, so a shorter reply is
                        // rejected.
                        if (response == null || response.Length < 48)
                        {
                            return TimeSyncClientResult.CreateFailure("时间服务器响应格式不正确");
                        }

                        double milliseconds = ExtractMilliseconds(response);
                        var networkTime = NtpEpoch.AddMilliseconds(milliseconds);
                        // The round-trip time covers the span from the send to parsing and is not
                        // added to networkTime.
                        var rtt = DateTime.UtcNow - sendTime;

                        return TimeSyncClientResult.CreateSuccess(networkTime, rtt);
                    }
                }
            }
            catch (SocketException ex)
            {
                return TimeSyncClientResult.CreateFailure($"网络异常：{ex.Message}", ex);
            }
            catch (Exception ex)
            {
                return TimeSyncClientResult.CreateFailure($"获取网络时间失败：{ex.Message}", ex);
            }
        }

        /// <summary>
        /// Reads the big-endian transmit timestamp, 32 bits of seconds then a 32-bit fraction;
        /// seconds 2 with fraction 0x40000000 gives 2000 + 250 = 2250 ms.
        /// </summary>
        private static double ExtractMilliseconds(byte[] ntpData)
        {
            ulong seconds = ((ulong)ntpData[40] << 24) | ((ulong)ntpData[41] << 16) | ((ulong)ntpData[42] << 8) | ntpData[43];
            ulong fraction = ((ulong)ntpData[44] << 24) | ((ulong)ntpData[45] << 16) | ((ulong)ntpData[46] << 8) | ntpData[47];
            // The fraction is divided by 2^32 and scaled to milliseconds in double arithmetic, so
            // the result cannot overflow.
            return seconds * 1e3 + (fraction * 1e3) / 0x100000000L;
        }
    }

    /// <summary>
    /// 时间查询结果。
    /// </summary>
    public class TimeSyncClientResult
    {
        /// <summary>
        /// The factories are the only way to build one: success fills the time fields, and failure
        /// fills the message and optional exception.
        /// </summary>
        public bool Success { get; private set; }
        public DateTime? NetworkTimeUtc { get; private set; }
        public TimeSpan? RoundtripTime { get; private set; }
        public string ErrorMessage { get; private set; }
        public Exception Exception { get; private set; }

        public static TimeSyncClientResult CreateSuccess(DateTime networkTimeUtc, TimeSpan? roundtripTime)
        {
            return new TimeSyncClientResult
            {
                Success = true,
                NetworkTimeUtc = networkTimeUtc,
                RoundtripTime = roundtripTime
            };
        }

        public static TimeSyncClientResult CreateFailure(string message, Exception exception = null)
        {
            return new TimeSyncClientResult
            {
                Success = false,
                ErrorMessage = message,
                Exception = exception
            };
        }
    }
}
