using M2M_Broker_Config.DeviceRepository;
using M2M_Broker_Config.Models;

namespace M2M_Broker_Config.DeviceRepository.Provider;

/// <summary>
/// Source of a device repository; Id is stamped on the devices it loads.
/// </summary>
public interface IDeviceRepositoryProvider {
	String Id { get; }

	/// <summary>
	/// Loads the device config from a provider endpoint
	/// </summary>
	Task<Models.DeviceRepository> LoadAsync();

	/// <summary>
	/// Saves the device config to a provider endpoint
	/// </summary>
	Task<bool> SaveAsync(Models.DeviceRepository repo);
}
