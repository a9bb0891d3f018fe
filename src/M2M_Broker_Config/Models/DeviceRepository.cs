/*
 * The device list a provider loads; the example walks its Devices.
 */
namespace M2M_Broker_Config.Models;

public class DeviceRepository {
	public List<DeviceConfig> Devices { get; set; } = new List<DeviceConfig>();
}
