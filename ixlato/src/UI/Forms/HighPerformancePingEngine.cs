using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// Ping引擎：TCP端口连接检测和ICMP检测。失败以Success=false的结果返回，不抛出异常；可并发调用。
    /// </summary>
    public class HighPerformancePingEngine : IDisposable
    {
        /// <summary>
        /// 连接目标端口并计时
        /// </summary>
        public async Task<PingResult> PingPortAsync(string target, int port, int timeout)
        {
            var result = new PingResult { Target = target, Port = port, Type = PingType.TCP };
            try
            {
                // Checked first, so malformed input fails before any DNS lookup and ends up in
                // ErrorMessage like any other failure.
                if (IPAddressHelper.GetAddressType(target) == AddressType.Invalid)
                    throw new ArgumentException("无效的主机地址");

                // Brackets are stripped because GetAddressType accepts "[::1]" but the lookup
                // needs the bare address. Only the first resolved address is tried, and an empty
                // result throws and becomes a failed result.
                IPAddress address = (await Dns.GetHostAddressesAsync(target.Trim('[', ']')).ConfigureAwait(false)).First();
                // The socket uses the resolved address's family, so IPv6 targets get an IPv6
                // socket.
                using (var client = new TcpClient(address.AddressFamily))
                {
                    var stopwatch = Stopwatch.StartNew();
                    Task connect = client.ConnectAsync(address, port);
                    // Task.Delay races the connect to enforce the timeout. On timeout the using
                    // block disposes the client, closing the pending socket.
                    if (await Task.WhenAny(connect, Task.Delay(timeout)).ConfigureAwait(false) != connect)
                        throw new TimeoutException("连接超时");
                    // Awaited again so a faulted connect rethrows its own exception. The measured
                    // latency covers only the connect.
                    await connect.ConfigureAwait(false);
                    result.Latency = stopwatch.ElapsedMilliseconds;
                    result.Success = true;
                }
            }
            catch (Exception ex)
            {
                // Unwraps AggregateException so the message names the socket or DNS error rather
                // than the wrapper.
                result.ErrorMessage = (ex as AggregateException)?.InnerException?.Message ?? ex.Message;
            }
            return result;
        }

        /// <summary>
        /// ICMP检测
        /// </summary>
        public async Task<PingResult> PingAsync(string target, int timeout)
        {
            var result = new PingResult { Target = target, Type = PingType.ICMP };
            try
            {
                if (IPAddressHelper.GetAddressType(target) == AddressType.Invalid)
                    throw new ArgumentException("无效的主机地址");

                using (var ping = new Ping())
                {
                    PingReply reply = await ping.SendPingAsync(target.Trim('[', ']'), timeout).ConfigureAwait(false);
                    result.Success = reply.Status == IPStatus.Success;
                    result.Latency = reply.RoundtripTime;
                    // Any non-success status, such as TimedOut, is an ordinary result whose
                    // message is the enum name.
                    if (!result.Success)
                        result.ErrorMessage = reply.Status.ToString();
                }
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.InnerException?.Message ?? ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 引擎为每次检测创建自己的连接，不持有需要释放的资源
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// IP地址帮助类
    /// </summary>
    public static class IPAddressHelper
    {
        /// <summary>
        /// Labels of 1-63 letters, digits or inner hyphens joined by dots, with the whole name at
        /// most 253 characters.
        /// </summary>
        private static readonly Regex DomainPattern = new Regex(
            @"^(?=.{1,253}$)[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*$");

        /// <summary>
        /// 判断地址类型
        /// </summary>
        public static AddressType GetAddressType(string address)
        {
            string text = (address ?? "").Trim().Trim('[', ']');
            if (IPAddress.TryParse(text, out IPAddress ip))
            {
                if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                    return AddressType.IPv6;
                // IPAddress.TryParse也接受"1"这样的简写，IPv4只认四段点分形式
                if (text.Split('.').Length == 4)
                    return AddressType.IPv4;
            }
            // Requiring a letter keeps all-digit strings like "1.2.3" from passing as domain
            // names.
            if (text.Any(char.IsLetter) && DomainPattern.IsMatch(text))
                return AddressType.Domain;
            return AddressType.Invalid;
        }

        /// <summary>
        /// IPv6地址的标准（压缩）写法
        /// </summary>
        public static string FormatIPv6Address(string address)
        {
            // For example, "[2001:db8:0:0::1]" becomes "2001:db8::1". Unparseable input is
            // returned unchanged.
            return IPAddress.TryParse((address ?? "").Trim().Trim('[', ']'), out IPAddress ip) ? ip.ToString() : address;
        }
    }
}
