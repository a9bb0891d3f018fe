// Stand-in for the cloud device service's models: the fields CloudDeviceProvider reads.
namespace M2MControlDogClient.Model;

public class DeviceListResponse
{
    public List<Device> Data { get; set; }
}

public class Device
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool? IsGamp { get; set; }
    public string Description { get; set; }
    public List<string> Groups { get; set; }
    public Dictionary<string, string> Metadata { get; set; }
    public TcpConnection TcpConnection { get; set; }
    public SshTunnel SshTunnel { get; set; }
    public List<PortForward> ExtraTunnelForwards { get; set; }
    public List<PortForward> ExtraDeviceForwards { get; set; }
}

public class TcpConnection
{
    public string Host { get; set; }
    public int Port { get; set; }
}

public class SshTunnel
{
    public string Host { get; set; }
    public int Port { get; set; }
    public SshAuth Auth { get; set; }
}

public class SshAuth
{
    public string Username { get; set; }
    public string Password { get; set; }
}

public class PortForward
{
    public string SourceIp { get; set; }
    public int? SourcePort { get; set; }
    public string DestinationIp { get; set; }
    public int? DestinationPort { get; set; }
    public string Description { get; set; }
}
