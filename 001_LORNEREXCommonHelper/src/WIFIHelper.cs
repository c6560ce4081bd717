/*
 * Looks through the machine's Wi-Fi adapters for one connected to a network whose SSID is exactly
 * 12 characters long, and matches it to the .NET network interface with the same GUID. It returns
 * that interface's first gateway address as text, or failing that its first DHCP server address.
 * It returns null when no adapter qualifies.
 */
using System.Net.NetworkInformation;
using System.Text;
using NativeWifi;

namespace LORNEREX.CommonHelper
{
    public class WIFIHelper
    {
        /// <summary>
        /// 获取当前的IP地址
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentIPAddress()
        {
            WlanClient wlanClient = new WlanClient();
            
            foreach (var wlanInterface in wlanClient.Interfaces)
            {
                var wlanConnectionAttributes = wlanInterface.CurrentConnection;
                bool isConnected = !EqualityComparer<NativeWifi.Wlan.WlanConnectionAttributes>.Default.Equals(wlanConnectionAttributes, default(NativeWifi.Wlan.WlanConnectionAttributes));
                // An adapter that is not connected has no SSID to read.
                string ssid = isConnected ? Encoding.ASCII.GetString(wlanConnectionAttributes.wlanAssociationAttributes.dot11Ssid.SSID).TrimEnd('\0') : string.Empty;
                bool isVaildSSID = ssid.Length.Equals(12);
                if (isConnected&& isVaildSSID)
                {
                    NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                    string wlanInterfaceGUID = wlanInterface.InterfaceGuid.ToString().ToUpper();
                    foreach (NetworkInterface netInterface in interfaces)
                    {
                        // The braces are stripped so the two GUIDs can be compared as plain text.
                        string netInterfaceGUID = netInterface.Id.ToString().Replace("{", "").Replace("}", "");
                        if (netInterfaceGUID == wlanInterfaceGUID)
                        {
                            // 使用GetIPProperties方法获取对应的IP地址信息
                            var gateway = netInterface.GetIPProperties().GatewayAddresses.FirstOrDefault();
                            if (gateway != null)
                            {
                                return gateway.Address.ToString();
                            }
                            // A matching adapter with neither address does not end the search; the
                            // loops go on to other interfaces and adapters.
                            var dhcp = netInterface.GetIPProperties().DhcpServerAddresses.FirstOrDefault();
                            if (dhcp != null)
                            {
                                return dhcp.ToString();
                            }
                        }
                    }
                }
            }

            return null;

        }
    }
}
