/*
 * Static helpers for network availability and a machine MAC address.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace lanrilin.Controls
{
    public class NetworkConnection
    {
        /// <summary>
        /// 判断网络是否连接
        /// </summary>
        public static bool IsConnected
        {
            // True when some network interface is up; it says nothing about reaching the server.
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        /// <summary>
        /// 取得本机MAC地址（第一块有物理地址的网卡）
        /// </summary>
        public static string GetMac()
        {
            // Interfaces are taken in the order the system lists them; the first non-loopback one
            // with a 6-byte address that is not all zeros wins.
            var mac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                .FirstOrDefault(b => b.Length == 6 && b.Any(x => x != 0));
            // Formatted as upper-case hex bytes joined by hyphens, or "" when no interface
            // qualifies.
            return mac == null ? "" : string.Join("-", mac.Select(b => b.ToString("X2")));
        }
    }
}
