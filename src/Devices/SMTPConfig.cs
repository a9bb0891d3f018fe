/*
 * Mail server switch, host, port and login, as read by ToSMTPConfig.
 */
namespace Remote2ControlLib.Devices
{
    public class SMTPConfig
    {
        public bool Enabled { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}
