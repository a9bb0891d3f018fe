/*
 * Host and port at which a device's USB gateway is reached.
 */
namespace M2M_Broker_Config.Models;

public class UsbGatewayConfig {
	public String Host { get; set; }
	public int Port { get; set; }
}
