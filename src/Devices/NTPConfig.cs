/*
 * Time server address and port, plus an enabled flag that ToNTPConfig derives from the port.
 */
namespace Remote2ControlLib.Devices
{
    public class NTPConfig
    {
        public bool Enabled { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
    }
}
