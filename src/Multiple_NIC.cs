/*
 * Rebuilds a static list of local IPv4 addresses each time it is constructed: the list is cleared,
 * then each address is added in the order the interfaces are enumerated. Because the list is
 * static, a new instance replaces what NIC_Select and every other reader see.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace D500point4
{
    /// <summary>
    /// Gathers the IPv4 addresses of this PC's active network cards, for NIC_Select to offer.
    /// </summary>
    public class Multiple_NIC
    {
        public static List<string> IPv4_List = new List<string>();

        public Multiple_NIC()
        {
            IPv4_List.Clear();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4 addresses are kept; IPv6 addresses on the same card are dropped.
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        IPv4_List.Add(address.Address.ToString());
                }
            }
        }
    }
}
