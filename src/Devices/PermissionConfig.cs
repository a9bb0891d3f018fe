/*
 * Eleven integer access levels for one Ethernet port, one per parameter group, filled by
 * ToEthernetConfig. TP holds the PERM_TA value and FC holds the PERM_FE value.
 */
namespace Remote2ControlLib.Devices
{
    public class PermissionConfig
    {
        public int PA { get; set; }
        public int TP { get; set; }
        public int VA { get; set; }
        public int DI { get; set; }
        public int DO { get; set; }
        public int AI { get; set; }
        public int AO { get; set; }
        public int EV { get; set; }
        public int DL { get; set; }
        public int FC { get; set; }
        public int SC { get; set; }
    }
}
