/*
 * Controller address and framing, which the example copies into a DeviceProtocol.
 */
namespace M2M_Broker_Config.Models;

public class DeviceTcpConfig {
	public String Host { get; set; }
	public int Port { get; set; }
	public String StartCommand { get; set; }
	public String Delimiter { get; set; }
	public String StopCommand { get; set; }
}
