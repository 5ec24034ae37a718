using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using _ixlato.Core.Managers;

namespace _ixlato.UI.Forms
{
    /// <summary>
    /// IP地址类型枚举
    /// </summary>
    public enum AddressType
    {
        /// <summary>
        /// Parsed result category; Invalid marks input that is neither an IP address nor a domain.
        /// </summary>
        IPv4,
        IPv6,
        Domain,
        Invalid
    }
    
    /// <summary>
    /// Ping类型枚举
    /// </summary>
    public enum PingType
    {
        ICMP,
        /// <summary>
        /// The TCP option checks reachability by connecting to a port instead of sending an ICMP
        /// echo.
        /// </summary>
        TCP
    }
}
