namespace M2M_Broker_Config.Models;

/// <summary>
/// One device of a repository: where its controller, SSH gateway and USB gateway are reached.
/// </summary>
public class DeviceConfig {
	public bool IsCloudConfig { get; set; }
	public String Provider { get; set; }
	public String Key { get; set; }
	public String Name { get; set; }
	public bool IsGamp { get; set; }
	public String Description { get; set; }
	public List<String> Groups { get; set; } = new List<String>();
	public Dictionary<String, String> Metadata { get; set; } = new Dictionary<String, String>();
	public DeviceTcpConfig DeviceTcp { get; set; }
	public SshTunnelConfig SshTunnel { get; set; }
	public UsbGatewayConfig UsbGateway { get; set; }
	public List<PortForwardConfig> ExtraTunnelForwards { get; set; } = new List<PortForwardConfig>();
	public List<PortForwardConfig> ExtraDeviceForwards { get; set; } = new List<PortForwardConfig>();
}
