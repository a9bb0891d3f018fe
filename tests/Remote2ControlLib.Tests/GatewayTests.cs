using Remote2ControlLib.Services;
using Remote2ControlLib.Services.VirtualUsb;
using Renci.SshNet;
using Xunit;

namespace Remote2ControlLib.Tests;

/// <summary>
/// Runs the services over SSH against the gateway stand-in that stubs/gateway/setup.sh starts.
/// </summary>
public class GatewayTests : IDisposable
{
    private static readonly string Host = Environment.GetEnvironmentVariable("GATEWAY_HOST") ?? "127.0.0.1";
    private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("GATEWAY_PORT") ?? "2222");
    private static readonly string User = Environment.GetEnvironmentVariable("GATEWAY_USER") ?? "gateway";
    private static readonly string Password = Environment.GetEnvironmentVariable("GATEWAY_PASSWORD") ?? "gateway";

    private readonly SshClient _ssh = new SshClient(Host, Port, User, Password);
    private readonly SshTerminalClient _client;

    public GatewayTests()
    {
        _client = new SshTerminalClient(_ssh);
        // xUnit builds a new instance for each test, so this truncates the call log and removes
        // the package and disconnected markers before every test, which keeps earlier calls and
        // panel state out of the assertions.
        Run(": > ~/calls.log; rm -f ~/panel/packages ~/panel/disconnected");
    }

    /// <summary>
    /// Runs a command on the gateway itself and returns what it printed.
    /// </summary>
    private string Run(string command)
    {
        // Connects lazily, so the constructor's first Run opens the session that the wrapped
        // client shares.
        if (!_ssh.IsConnected)
        {
            _ssh.Connect();
        }
        return _ssh.RunCommand(command).Result;
    }

    private string Calls() => Run("cat ~/calls.log");

    [Fact]
    public async Task Android4VncIsInstalledStartedAndStopped()
    {
        var service = new Android4VncService(_client);
        Assert.False(await service.IsVncAppInstalledAsync());
        Assert.True(await service.InstallVncOnRemoteAsync());
        Assert.True(await service.IsVncAppInstalledAsync());

        Assert.NotEqual(service.Password, new Android4VncService(_client).Password);
        Assert.True(await service.StartVncOnRemote());
        // The log is polled because the line may not be written yet when start returns; it must
        // carry this instance's password and port 5901.
        Assert.True(await Eventually(() => Calls().Contains($"android_vncs -p {service.Password} -r 0 -s 100 -P 5901 -i enable")));
        Assert.NotEmpty(Run("pgrep -x android_vncs"));

        Assert.True(await service.StopVncOnRemote());
        Assert.True(await Eventually(() => Run("pgrep -x android_vncs") == ""));
    }

    /// <summary>
    /// Polls every 100 ms for up to 10 seconds, then tests the condition once more, so the result
    /// reflects the last state even after the deadline.
    /// </summary>
    private static async Task<bool> Eventually(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition() && DateTime.UtcNow < deadline)
        {
            await Task.Delay(100);
        }
        return condition();
    }

    [Fact]
    public async Task Android9VncIsSeededStartedAndStopped()
    {
        var service = new Android9VncService(_client);
        // Removes the panel's app data folder so that install has to seed it again.
        Run("rm -rf ~/panel/sdcard/Android");
        Assert.True(await service.InstallVncOnRemoteAsync());
        Assert.True(await service.IsVncAppInstalledAsync());
        Assert.True(await service.IsAdbDeviceConnected());

        Assert.True(await service.StartVncOnRemote());
        // Reads the access key from the seeded defaults file, because start and stop must both
        // pass that same key.
        var defaults = Run("cat ~/panel/sdcard/Android/data/net.christianbeier.droidvnc_ng/files/defaults.json");
        var accessKey = Newtonsoft.Json.Linq.JObject.Parse(defaults)["accessKey"].ToString();
        // The space after the key shows that the key was passed whole, with nothing joined onto
        // it.
        Assert.Contains($"ACTION_START --es net.christianbeier.droidvnc_ng.EXTRA_ACCESS_KEY {accessKey} ", Calls());
        Assert.Contains($"EXTRA_PORT 5901 --es net.christianbeier.droidvnc_ng.EXTRA_PASSWORD {service.Password} ", Calls());
        Assert.NotEqual(service.Password, new Android9VncService(_client).Password);

        Assert.True(await service.StopVncOnRemote());
        Assert.Contains($"ACTION_STOP --es net.christianbeier.droidvnc_ng.EXTRA_ACCESS_KEY {accessKey} ", Calls());

        // A key set on the panel reaches am as it is, apostrophe and space included.
        Run("""echo "\"accessKey\": \"Anna's key\"," > ~/panel/sdcard/Android/data/net.christianbeier.droidvnc_ng/files/defaults.json""");
        Assert.True(await service.StartVncOnRemote());
        // The next --es flag follows the key directly, so the quote and the space neither split it
        // nor spill into other arguments.
        Assert.Contains("ACTION_START --es net.christianbeier.droidvnc_ng.EXTRA_ACCESS_KEY Anna's key --es", Calls());
        Assert.True(await service.StopVncOnRemote());
        Assert.Contains("ACTION_STOP --es net.christianbeier.droidvnc_ng.EXTRA_ACCESS_KEY Anna's key --es", Calls());
    }

    [Fact]
    public async Task UsbEthernetSetupGetsTheIpAsOneArgument()
    {
        // The IP holds a quote, a space and a quote; the log line shows that it reached the script
        // as written.
        Assert.True(await new ThirdPartyVncService(_client, "127.0.0.2' '1").SetupUsbEthernet());
        Assert.Contains("usb-eth-setup.sh 127.0.0.2' '1", Calls());
    }

    [Fact]
    public async Task VirtualUsbScriptsRun()
    {
        var service = new VirtualUsbStorageService(_client);
        Assert.True(await service.IsAvailable());
        Assert.True(await service.AttachReadOnlyClientAsync());
        Assert.True(await service.AttachReadWriteClientAsync());
        Assert.True(await service.DetachClientAsync());
        Assert.True(await service.MountServerAsync());
        Assert.True(await service.UnmountServerAsync());
        // Each script call adds one log line in call order, so the trimmed, non-empty lines must
        // match this list exactly.
        Assert.Equal(
            new[] { "vusbs-attach-r-client.sh", "vusbs-attach-rw-client.sh", "vusbsc-detach-client.sh", "vusbs-mount-server.sh", "vusbs-demount-server.sh" },
            Calls().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim()));
    }

    [Fact]
    public async Task LogsAreDownloadedIntoTheWorkingFolder()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var previous = Directory.GetCurrentDirectory();
        using var sftp = new SftpClient(Host, Port, User, Password);
        sftp.Connect();
        try
        {
            // The service writes into the current directory, so the test switches to a temp folder
            // and restores the old one in finally even if the download throws; the change is
            // process-wide.
            Directory.SetCurrentDirectory(folder);
            await new LogDownloadService(_ssh, sftp).DownloadLogsAsync();
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
        }
        // Each file must match what the same command prints on the gateway right after the
        // download.
        Assert.Equal(Run("dmesg"), File.ReadAllText(Path.Combine(folder, "dmesg.log")));
        Assert.Equal(Run("journalctl -xe"), File.ReadAllText(Path.Combine(folder, "journalctl.log")));
        Assert.Equal(Run("cat /var/log/syslog"), File.ReadAllText(Path.Combine(folder, "syslog.log")));
        Assert.Equal(Run("cat /var/log/auth.log"), File.ReadAllText(Path.Combine(folder, "auth.log")));
    }

    [Fact]
    public async Task FailingAdbCommandsRaiseTheirExceptions()
    {
        // Moving the APK away makes the install's adb step fail; finally puts it back so later
        // tests find it.
        Run("mv ~/projects/vncs-android4/com.schumi.vncs.apk ~/apk.moved");
        try
        {
            await Assert.ThrowsAsync<AdbExecException>(() => new Android4VncService(_client).InstallVncOnRemoteAsync());
        }
        finally
        {
            Run("mv ~/apk.moved ~/projects/vncs-android4/com.schumi.vncs.apk");
        }

        Run("touch ~/panel/disconnected");
        await Assert.ThrowsAsync<NoDevicesFoundException>(() => new Android9VncService(_client).InstallVncOnRemoteAsync());
    }

    public void Dispose()
    {
        Run("rm -f ~/panel/disconnected");
        _ssh.Dispose();
    }
}
