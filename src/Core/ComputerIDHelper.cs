/*
 * Builds a machine identifier from one network adapter's MAC address, written as hyphen-separated
 * upper-case hex pairs.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace EltaRia.Core
{
    public static class ComputerIDHelper
    {
        /// <summary>
        /// 本机第一块在用网卡的 MAC 地址，如 00-11-22-33-44-55
        /// </summary>
        public static string MacId()
        {
            // Loopback adapters and addresses that are not six bytes long are dropped. Adapters
            // that are Up sort first, so a down adapter is used only when none is up. No match
            // gives an empty string.
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .Where(z => z.NetworkInterfaceType != NetworkInterfaceType.Loopback && z.GetPhysicalAddress().GetAddressBytes().Length == 6)
                .OrderByDescending(z => z.OperationalStatus == OperationalStatus.Up)
                .FirstOrDefault();
            return nic == null ? "" : string.Join("-", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }
    }
}
