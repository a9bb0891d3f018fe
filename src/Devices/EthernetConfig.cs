/*
 * Settings of one Ethernet port (number, TCP port, addresses, routing flag and per-group
 * permissions), as filled by ToEthernetConfig.
 */
namespace Remote2ControlLib.Devices
{
    public class EthernetConfig
    {
        public int EthPortNumber { get; set; }
        public int TcpPort { get; set; }
        public string IPv4 { get; set; }
        public string Subnet { get; set; }
        public string Gateway { get; set; }
        public bool Routing { get; set; }
        public PermissionConfig PermissionConfig { get; set; }
    }
}
