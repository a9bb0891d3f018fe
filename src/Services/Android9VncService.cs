/*
 * Controls a VNC server app on an Android device through adb commands that an ITerminalClient runs
 * on a remote host. The app is started and stopped with foreground-service intents that must carry
 * an access key. That key is read from defaults.json on the device's shared storage. If reading
 * fails, SetPreSeed first writes that file with a fresh GUID key, this instance's password and the
 * remote port, and the read is retried. Commands that need device-side shell syntax go through
 * RunAdbShellCommandAsync. HandleCommandResult turns nonzero exit statuses into exceptions.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Remote2ControlLib.Services;
using Newtonsoft.Json;

namespace Remote2ControlLib.Services;

public class Android9VncService : IAndroidVncService
{
    private readonly ITerminalClient _client;

    public uint LocalVncPort => 5901;
    /// <summary>
    /// New for each instance; VNC authentication uses at most 8 characters.
    /// </summary>
    public string Password { get; } = RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", 8);

    public readonly uint RemoteVncPort = 5901;
    private IAsyncResult? _runningVncCommand;
    /// <summary>
    /// Used for device paths, the service component name and every intent extra key.
    /// </summary>
    private readonly string _packageName = "net.christianbeier.droidvnc_ng";

    public Android9VncService(ITerminalClient client)
    {
        // A null client is rejected here, so later calls can use _client without checks.
        _client = client ?? throw new ArgumentNullException(nameof(client));
    }

    public async Task<bool> StartVncOnRemote()
    {

        EnsureConnected();

        string accessKey;
        // First read attempt. On UnableToExtractAccessKeyException the file is seeded and read
        // once more, and a second failure propagates to the caller.
        try
        {
            accessKey = await ExtractExtraAccessKey();
        }
        catch (UnableToExtractAccessKeyException)
        {
            await SetPreSeed();
            accessKey = await ExtractExtraAccessKey();
        }

        // adb hands its arguments to the device's shell as one line, so the access key read from
        // the device is quoted for that shell and again for the host's.
        var commandS = $"adb shell am start-foreground-service" +
                       $" -n {_packageName}/.MainService" +
                       $" -a {_packageName}.ACTION_START" +
                       $" --es {_packageName}.EXTRA_ACCESS_KEY {ShellQuote(ShellQuote(accessKey))}" +
                       $" --es {_packageName}.EXTRA_REQUEST_ID abc123" +
                       $" --ei {_packageName}.EXTRA_PORT {RemoteVncPort}" +
                       $" --es {_packageName}.EXTRA_PASSWORD {Password} " +
                       $" --ez {_packageName}.EXTRA_VIEW_ONLY false";

        // The access key is quoted twice. For a key like a'b, the inner quote gives 'a'\''b' and
        // the outer wraps that again, so the host shell strips one layer and the device shell the
        // other. Password stays unquoted because it holds only letters and digits.
        var result = await _client.RunCommandAsync(commandS);

        return HandleCommandResult(result);
    }


    /// <summary>
    /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes are
    /// not doubled again. For example, echo "a" becomes adb shell "echo \"a\"". $ and backticks are
    /// not escaped, so the host shell expands them inside the double quotes.
    /// </summary>
    protected async Task<ICommand> RunAdbShellCommandAsync(string commandS)
    {
        EnsureConnected();

        // Escape any backslashes and double quotes in the command
        var escapedCommand = commandS.Replace("\\", "\\\\").Replace("\"", "\\\"");

        // Wrap the command in double quotes
        var quotedCommand = $"adb shell \"{escapedCommand}\"";

        return await _client.RunCommandAsync(quotedCommand);
    }

    /// <summary>
    /// grep picks the line holding "accessKey", and sed keeps the text between the quotes after the
    /// colon. For the line "accessKey": "k1", the output is k1 plus a newline. The pattern expects
    /// exactly one space after the colon, which is the spacing that Formatting.Indented in
    /// SetPreSeed produces.
    /// </summary>
    private async Task<string> ExtractExtraAccessKey()
    {
        EnsureConnected();

        var commandS =
            $"grep '\"accessKey\"' /sdcard/Android/data/{_packageName}/files/defaults.json | sed 's/.*\"accessKey\": \"\\(.*\\)\".*/\\1/'";

        var result = await RunAdbShellCommandAsync(commandS);

        if (result.ExitStatus != 0 || string.IsNullOrEmpty(result.Result))
        {
            throw new UnableToExtractAccessKeyException("Failed to extract access key: " + result.Result);
        }

        // Only '\n' is trimmed, and empty output was already rejected above.
        return result.Result.Trim('\n');
    }

    /// <summary>
    /// Single quotes guard the value from a shell; each inner quote is closed, escaped and reopened.
    /// </summary>
    private static string ShellQuote(string value) => "'" + value.Replace("'", "'\\''") + "'";

    public void HandleVncInstance(IAsyncResult asyncResult)
    {
        var isCompleted = asyncResult.IsCompleted;
        // Only reports completion. The command's output is not read.
        Console.WriteLine($"VNC command completed: {isCompleted}");
    }

    /// <summary>
    /// Reads the key without the seeding fallback, so a missing defaults.json throws
    /// UnableToExtractAccessKeyException.
    /// </summary>
    public async Task<bool> StopVncOnRemote()
    {
        EnsureConnected();


        var extraAccessKey = await ExtractExtraAccessKey();
        var commandS = $"adb shell am start-foreground-service" +
                       $" -n {_packageName}/.MainService" +
                       $" -a {_packageName}.ACTION_STOP" +
                       $" --es {_packageName}.EXTRA_ACCESS_KEY {ShellQuote(ShellQuote(extraAccessKey))}" +
                       $" --es {_packageName}.EXTRA_REQUEST_ID def456";

        var commandObj = await _client.RunCommandAsync(commandS);

        return HandleCommandResult(commandObj);
    }

    public async Task<bool> InstallVncOnRemoteAsync()
    {
        EnsureConnected();

        // the app is located on local machine just flashed and is accessible by raspberry since mounted via vusbs
        var commandS = $"adb install ~/projects/vncs-android9/{_packageName}.apk";
        var result = await _client.RunCommandAsync(commandS);

        if (!HandleCommandResult(result))
        {
            return false;
        }

        return true;
    }

    public async Task<bool> IsAdbDeviceConnected()
    {
        EnsureConnected();
        var commandS = $"adb devices";
        var devices = await _client.RunCommandAsync(commandS);

        // The first output line is the "List of devices attached" header, so more than one
        // non-empty line means at least one device line, whatever state it reports. For example, a
        // header plus "emulator-5554 device" gives 2.
        return devices.Result.Split("\n", StringSplitOptions.RemoveEmptyEntries).Length > 1;
    }

    public async Task<bool> IsVncAppInstalledAsync()
    {
        EnsureConnected();

        var commandS = $"adb shell pm list packages | grep -F {_packageName}";
        var result = await _client.RunCommandAsync(commandS);

        return result.ExitStatus == 0;
    }

    protected void EnsureConnected()
    {
        if (!_client.IsConnected)
        {
            _client.Connect();
        }
    }

    private bool HandleCommandResult(ICommand command)
    {
        if (command.ExitStatus == 0)
        {
            return true;
        }

        // Check for specific error conditions
        if (command.Error.Contains("error: no devices/emulators found"))
        {
            throw new NoDevicesFoundException("No devices found. Make sure that an Android device is connected and authorized for debugging.");
        }

        // Handle other errors as needed
        throw new AdbExecException($"Failed to execute command. Exit status: {command.ExitStatus}. Error: {command.Error}");
    }

    /// <summary>
    /// Writes the defaults file that ExtractExtraAccessKey reads, then grants storage permission
    /// and registers the app's input service for accessibility. Each file step goes through
    /// HandleCommandResult, which throws on failure.
    /// </summary>
    protected async Task<bool> SetPreSeed()
    {
        EnsureConnected();

        // A GUID string holds only hex digits and hyphens, so it needs no quoting and the sed
        // pattern can extract it.
        var accessKey = Guid.NewGuid().ToString();

        // Create a dictionary with the defaults
        var defaults = new Dictionary<string, object>
    {
        { "port", RemoteVncPort },
        { "portReverse", 5555 },
        { "portRepeater", 5556 },
        { "scaling", 1 },
        { "viewOnly", false },
        { "showPointers", true },
        { "fileTransfer", false },
        { "password", Password },
        { "accessKey", accessKey },
        { "startOnBoot", false },
        { "startOnBootDelay", 0 }
    };

        // Serialize the dictionary to JSON
        var json = JsonConvert.SerializeObject(defaults, Formatting.Indented).Replace("\"", "\\\"");

        // Make sure the directory exists
        var commandS = $"mkdir -p /sdcard/Android/data/{_packageName}/files/";
        var result = await RunAdbShellCommandAsync(commandS);


        if (!HandleCommandResult(result))
        {
            return false;
        }

        // Write json content to  $dst/files/defaults.json
        // Construct the adb shell command to write JSON content to the file
        commandS = $"echo \"{json}\" > /sdcard/Android/data/{_packageName}/files/defaults.json";
        // The indented JSON spans several lines. Inside the double quotes those newlines stay
        // literal, and echo writes them into the file.
        result = await RunAdbShellCommandAsync(commandS);

        if (!HandleCommandResult(result))
        {
            return false;
        }

        // Set appropriate permissions for the JSON file
        commandS = $"chmod 600 /sdcard/Android/data/{_packageName}/files/defaults.json";
        result = await RunAdbShellCommandAsync(commandS);

        if (!HandleCommandResult(result))
        {
            return false;
        }

        // The results of this grant and the settings change are not checked, so their failure does
        // not make seeding fail.
        await RunAdbShellCommandAsync($"pm grant {_packageName} android.permission.WRITE_EXTERNAL_STORAGE");
        // The $(...) part is expanded by the host shell before adb runs, so the current service
        // list is fetched there. The new entry is then joined in front of it with a colon.
        await RunAdbShellCommandAsync($"settings put secure enabled_accessibility_services {_packageName}/.InputService:$(adb shell settings get secure enabled_accessibility_services)");

        return true;
    }
}
