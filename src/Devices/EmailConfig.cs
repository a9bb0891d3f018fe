/*
 * Mail sender, recipient and subject text, as filled by ToEMailConfig.
 */
namespace Remote2ControlLib.Devices
{
    public class EMailConfig
    {
        public string Subject { get; set; }
        public string From { get; set; }
        public string To { get; set; }
    }
}
