// Stand-in for the client of the vendor's cloud device service: GET <BasePath>/api/devices.
using System.Text.Json;
using M2MControlDogClient.Client;
using M2MControlDogClient.Model;

namespace M2MControlDogClient.Api;

public class DeviceApi(Configuration configuration)
{
    private static readonly HttpClient Http = new HttpClient();

    public async Task<DeviceListResponse> ApiDevicesGetAsync()
    {
        var response = await Http.GetAsync($"{configuration.BasePath.TrimEnd('/')}/api/devices").ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        return JsonSerializer.Deserialize<DeviceListResponse>(body, new JsonSerializerOptions(JsonSerializerDefaults.Web));
    }
}
