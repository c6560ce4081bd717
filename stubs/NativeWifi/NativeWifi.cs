// Stand-in for NativeWifi, the wrapper of the Windows WLAN API that WIFIHelper calls; no package
// registry serves it. It holds only the members WIFIHelper uses. Machines without a WLAN service,
// such as this one, list no interface.
namespace NativeWifi
{
    public class WlanClient
    {
        public WlanInterface[] Interfaces { get; } = Array.Empty<WlanInterface>();

        public class WlanInterface
        {
            public Wlan.WlanConnectionAttributes CurrentConnection { get; set; }
            public Guid InterfaceGuid { get; set; }
        }
    }

    public static class Wlan
    {
        public struct WlanConnectionAttributes
        {
            public WlanAssociationAttributes wlanAssociationAttributes;
        }

        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
        }

        public struct Dot11Ssid
        {
            public byte[] SSID;
        }
    }
}
