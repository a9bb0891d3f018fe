/*
 * Checks that each device provider gives back the same data it was given. The JSON and encrypted
 * file providers save a fixed two-device repository to a fresh temp path and load it again. The
 * cloud provider is pointed at a one-shot loopback HTTP server that serves a canned device list,
 * and the tests assert its field mapping, how it handles an error status and that it refuses to
 * save.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using M2M_Broker_Config;
using M2M_Broker_Config.DeviceRepository.Provider;
using M2M_Broker_Config.Models;
using Newtonsoft.Json;
using Xunit;

namespace Remote2ControlLib.Tests;

public class DeviceRepositoryTests
{
    /// <summary>
    /// Fixed 32-byte key built from the values 1 to 32; the wrong-key case uses the same bytes in
    /// reverse order.
    /// </summary>
    private static readonly byte[] Key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

    /// <summary>
    /// Each call gives a path inside a new GUID-named folder under the temp directory, so tests
    /// never share a file; the folder itself is not created here.
    /// </summary>
    private static string NewPath() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "devices.db");

    /// <summary>
    /// Builds a fresh instance on each call, so a loaded repository is compared against a new copy.
    /// The first device fills the TCP, SSH and forward sections and the second only metadata, so
    /// both full and sparse records are covered.
    /// </summary>
    private static DeviceRepository Repository() => new DeviceRepository
    {
        Devices = new List<DeviceConfig>
        {
            new DeviceConfig
            {
                Key = "press-1", Name = "Press", IsGamp = true, Groups = new List<string> { "hall" },
                DeviceTcp = new DeviceTcpConfig { Host = "press.local", Port = 5050, StartCommand = "@", Delimiter = ".", StopCommand = "\r\n" },
                SshTunnel = new SshTunnelConfig { Host = "gw.local", Port = 22, Auth = new SshPasswordAuthenticationConfig { Username = "pi", Password = "pw" } },
                ExtraTunnelForwards = new List<PortForwardConfig> { new PortForwardConfig { SourceIp = "127.0.0.1", SourcePort = 8080, DestinationIp = "press.local", DestinationPort = 80 } },
            },
            new DeviceConfig { Key = "oven-2", Name = "Oven", Metadata = new Dictionary<string, string> { { "line", "2" } } },
        },
    };

    [Fact]
    public async Task JsonFileRoundTrip()
    {
        var provider = new JsonFileDeviceProvider(NewPath());
        await provider.SaveAsync(Repository());
        var loaded = await new JsonFileDeviceProvider(provider.DbPath).LoadAsync();
        // Compares serialized JSON rather than the objects, so every serialized property of every
        // device is checked instead of reference identity.
        Assert.Equal(JsonConvert.SerializeObject(Repository()), JsonConvert.SerializeObject(loaded));
    }

    [Fact]
    public async Task EncryptedFileRoundTripHidesTheJson()
    {
        var path = NewPath();
        await new EncryptedFileDeviceProvider(path, new CryptoHelper(Key)).SaveAsync(Repository());
        var loaded = await new EncryptedFileDeviceProvider(path, new CryptoHelper(Key)).LoadAsync();
        Assert.Equal(JsonConvert.SerializeObject(Repository()), JsonConvert.SerializeObject(loaded));
        // A host name from the first device must not appear in the raw file bytes read as UTF-8,
        // so the JSON is not stored as plain text.
        Assert.DoesNotContain("press.local", Encoding.UTF8.GetString(File.ReadAllBytes(path)));

        var wrongKey = Key.Reverse().ToArray();
        // Loading with the reversed key must throw; any exception type is accepted.
        await Assert.ThrowsAnyAsync<Exception>(() => new EncryptedFileDeviceProvider(path, new CryptoHelper(wrongKey)).LoadAsync());
    }

    /// <summary>
    /// The first device sets every section the mapping reads; the second has a null isGamp and
    /// leaves out metadata and both forward lists, so defaults for missing data are checked.
    /// </summary>
    private const string CloudDevices = """
        { "data": [
          { "id": "c-1", "name": "Press", "isGamp": true, "description": "Hall 1", "groups": ["hall"],
            "metadata": { "line": "3" },
            "tcpConnection": { "host": "press.local", "port": 5050 },
            "sshTunnel": { "host": "gw.local", "port": 22, "auth": { "username": "pi", "password": "pw" } },
            "extraTunnelForwards": [ { "sourcePort": 8080, "destinationPort": 80, "description": "web" } ],
            "extraDeviceForwards": [ { "sourceIp": "0.0.0.0", "sourcePort": 502, "destinationIp": "plc.local", "destinationPort": 502 } ] },
          { "id": "c-2", "name": "Oven", "isGamp": null, "groups": [],
            "tcpConnection": { "host": "oven.local", "port": 5051 },
            "sshTunnel": { "host": "gw2.local", "port": 2222, "auth": { "username": "u", "password": "p" } } }
        ] }
        """;

    /// <summary>
    /// Answers one GET of the cloud device service on loopback and returns its address.
    /// </summary>
    private static string ServeOnce(HttpStatusCode status, string body, out Task<string> path)
    {
        // Port 0 lets the system pick a free loopback port; the probe is stopped at once so
        // HttpListener can take that port as its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(address);
        listener.Start();
        path = Task.Run(async () =>
        {
            // Serves exactly one request, then stops the listener and returns the request path,
            // which the caller awaits to check which endpoint was hit.
            var context = await listener.GetContextAsync();
            context.Response.StatusCode = (int)status;
            var bytes = Encoding.UTF8.GetBytes(body);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
            listener.Stop();
            return context.Request.Url.AbsolutePath;
        });
        return address;
    }

    [Fact]
    public async Task CloudDevicesAreMapped()
    {
        var address = ServeOnce(HttpStatusCode.OK, CloudDevices, out var path);
        var provider = new CloudDeviceProvider("cloud", new M2MControlDogClient.Client.Configuration { BasePath = address });
        var devices = (await provider.LoadAsync()).Devices;

        Assert.Equal("/api/devices", await path);
        var press = devices[0];
        Assert.True(press.IsCloudConfig);
        Assert.Equal("cloud", press.Provider);
        Assert.Equal("c-1", press.Key);
        Assert.True(press.IsGamp);
        Assert.Equal("3", press.Metadata["line"]);
        // The JSON gives no start, delimiter or stop text, so these three values come from the
        // mapping.
        Assert.Equal(("press.local", 5050, "@", ".", "\r\n"), (press.DeviceTcp.Host, press.DeviceTcp.Port, press.DeviceTcp.StartCommand, press.DeviceTcp.Delimiter, press.DeviceTcp.StopCommand));
        Assert.Equal(("gw.local", 22, "pi", "pw"), (press.SshTunnel.Host, press.SshTunnel.Port, press.SshTunnel.Auth.Username, press.SshTunnel.Auth.Password));
        // The USB gateway reuses the device's TCP host with a fixed port 7575.
        Assert.Equal(("press.local", 7575), (press.UsbGateway.Host, press.UsbGateway.Port));
        var web = Assert.Single(press.ExtraTunnelForwards);
        Assert.Equal(("127.0.0.1", 8080, "127.0.0.1", 80, "web"), (web.SourceIp, web.SourcePort, web.DestinationIp, web.DestinationPort, web.Description));
        Assert.Equal("plc.local", Assert.Single(press.ExtraDeviceForwards).DestinationIp);

        var oven = devices[1];
        // A null isGamp maps to false, and absent metadata and forward lists become empty
        // collections, not null.
        Assert.False(oven.IsGamp);
        Assert.Empty(oven.Metadata);
        Assert.Empty(oven.ExtraTunnelForwards);
        Assert.Empty(oven.ExtraDeviceForwards);
    }

    [Fact]
    public async Task CloudErrorStatusFailsTheLoad()
    {
        var address = ServeOnce(HttpStatusCode.InternalServerError, "{}", out _);
        var provider = new CloudDeviceProvider("cloud", new M2MControlDogClient.Client.Configuration { BasePath = address });
        // A 500 response must surface from LoadAsync as HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => provider.LoadAsync());
    }

    [Fact]
    public async Task CloudRefusesToSave()
    {
        var provider = new CloudDeviceProvider("cloud", new M2MControlDogClient.Client.Configuration { BasePath = "http://localhost/" });
        // No server is started for this address; saving must fail with NotSupportedException.
        await Assert.ThrowsAsync<NotSupportedException>(() => provider.SaveAsync(new DeviceRepository()));
    }
}
