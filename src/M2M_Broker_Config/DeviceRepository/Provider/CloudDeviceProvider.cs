/*
 * Loads device configurations from a remote device API and turns each returned device into a
 * repository entry flagged as cloud config and tagged with this provider's Id. The load runs a
 * chain of anonymous projections, each wrapping the previous result as `e`, so later steps reach
 * the original device through repeated `.e` access. Saving is not supported, so this provider is
 * read-only.
 */
using Models = M2M_Broker_Config.Models;
using M2M_Broker_Config.DeviceRepository;
using M2M_Broker_Config.Models;

namespace M2M_Broker_Config.DeviceRepository.Provider;

public class CloudDeviceProvider: IDeviceRepositoryProvider {
	private readonly M2MControlDogClient.Client.Configuration configuration;

	public string Id { get; }

	public CloudDeviceProvider(String id, M2MControlDogClient.Client.Configuration configuration) {
		Id = id;
		this.configuration = configuration;
	}

	public async Task<Models.DeviceRepository> LoadAsync() {

		var deviceApi = new M2MControlDogClient.Api.DeviceApi(configuration);

		var response = await deviceApi.ApiDevicesGetAsync().ConfigureAwait(false);

		// Each step nests the prior object one level deeper, so adding or removing a step shifts
		// every later `.e` path. TCP framing is fixed at start "@", delimiter "." and stop CRLF,
		// and the USB gateway reuses the TCP host on port 7575.
		var devices = response.Data.Select(
			device => new {
				device,
				tcp = new DeviceTcpConfig {
					Host = device.TcpConnection.Host,
					Port = device.TcpConnection.Port,
					StartCommand = "@",
					Delimiter = ".",
					StopCommand = "\r\n"
				}
			}
		).Select(
			e => new {
				e,
				sshAuth = new SshPasswordAuthenticationConfig {
					Username = e.device.SshTunnel.Auth.Username,
					Password = e.device.SshTunnel.Auth.Password,
				}
			}
		).Select(
			e => new {
				e,
				ssh = new SshTunnelConfig {
					Host = e.e.device.SshTunnel.Host,
					Port = e.e.device.SshTunnel.Port,
					Auth = e.sshAuth,
				}
			}
		).Select(
			e => new {
				e,
				usb = new UsbGatewayConfig {
					Host = e.e.e.device.TcpConnection.Host,
					Port = 7575,
				}
			}
		).Select(
			// tunnel port forwardings
			e => new {
				e,
				extraTunnelForwards = e.e.e.e.device.ExtraTunnelForwards?.AsParallel().Select(
					(portForward) => new PortForwardConfig {
						SourceIp = portForward.SourceIp ?? "127.0.0.1",
						SourcePort = (int)portForward.SourcePort,
						DestinationIp = portForward.DestinationIp ?? "127.0.0.1",
						DestinationPort = (int)portForward.DestinationPort,
						Description = portForward.Description
					}).ToList()
			}
		).Select(
			e => new {
				e,
				extraDeviceForwards = e.e.e.e.e.device.ExtraDeviceForwards?.AsParallel().Select(
					(portForward) => new PortForwardConfig {
						SourceIp = portForward.SourceIp ?? "127.0.0.1",
						SourcePort = (int)portForward.SourcePort,
						DestinationIp = portForward.DestinationIp ?? "127.0.0.1",
						DestinationPort = (int)portForward.DestinationPort,
						Description = portForward.Description
					}).ToList()
			}
		).Select(
			e => new Models.DeviceConfig {
				IsCloudConfig = true,
				Provider = Id,

				// provider has key
				Key = e.e.e.e.e.e.device.Id,
				Name = e.e.e.e.e.e.device.Name,
				IsGamp = e.e.e.e.e.e.device.IsGamp ?? false,
				Description = e.e.e.e.e.e.device.Description,
				Groups = new List<String>(e.e.e.e.e.e.device.Groups),
				Metadata = e.e.e.e.e.e.device.Metadata ?? new Dictionary<String, String>(),

				DeviceTcp = e.e.e.e.e.e.tcp,
				SshTunnel = e.e.e.e.ssh,
				UsbGateway = e.e.e.usb,
				ExtraTunnelForwards = e.e.extraTunnelForwards ?? new List<PortForwardConfig>(),
				ExtraDeviceForwards = e.extraDeviceForwards ?? new List<PortForwardConfig>()
			}
		).ToList();
		return new Models.DeviceRepository {
			Devices = devices
		};
	}

	/// <summary>
	/// Always throws NotSupportedException, so callers must not try to persist through this
	/// provider.
	/// </summary>
	public Task<bool> SaveAsync(Models.DeviceRepository repo) {
		throw new NotSupportedException();
	}
}
