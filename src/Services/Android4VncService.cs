/*
 * Drives a VNC server on an Android device by running adb commands through an ITerminalClient.
 * Each public method connects the client first if needed and then runs one or more commands.
 * HandleCommandResult returns true on exit status 0 and throws otherwise. StartVncOnRemote starts
 * the server binary in the background and returns without waiting, and StopVncOnRemote kills it by
 * process name. InstallVncOnRemoteAsync installs the package, launches it once and makes
 * executable the binary path that StartVncOnRemote runs.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Renci.SshNet;

namespace Remote2ControlLib.Services;

public class Android4VncService : IAndroidVncService
{
    /// <summary>
    /// Fixed to 5901, the same number as RemoteVncPort.
    /// </summary>
    public uint LocalVncPort => 5901;
    /// <summary>
    /// New for each instance; VNC authentication uses at most 8 characters.
    /// </summary>
    public string Password { get; } = RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", 8);

    /// <summary>
    /// Passed to the server binary as its -P argument.
    /// </summary>
    public readonly uint RemoteVncPort = 5901;
    /// <summary>
    /// Holds the handle of the background server command that StartVncOnRemote launches. It is not
    /// awaited here.
    /// </summary>
    protected IAsyncResult RunningVncCommand;

    private readonly ITerminalClient Client;

    public Android4VncService(ITerminalClient client)
    {
        this.Client = client;
    }

    /// <summary>
    /// Returns true as soon as the command is started. Whether the server actually runs is only
    /// seen in the HandleVncInstance callback.
    /// </summary>
    public async Task<bool> StartVncOnRemote()
    {
        ensureConnected();

        // Password is inserted unquoted. It is drawn only from letters and digits, so the shell
        // sees it as one word.
        var commandS = $"adb shell /data/data/com.schumi.vncs/files/android_vncs -p {Password} -r 0 -s 100 -P {RemoteVncPort} -i enable";

        RunningVncCommand = this.Client.RunAsync(commandS, this.HandleVncInstance);
        return await Task.FromResult(true);
    }

    public void HandleVncInstance(IAsyncResult asyncResult)
    {
        Console.WriteLine(asyncResult.IsCompleted);
    }


    public async Task<bool> StopVncOnRemote()
    {
        ensureConnected();

        var commandS = "adb shell pkill android_vncs";

        var commandObj = await this.Client.RunCommandAsync(commandS);

        return HandleCommandResult(commandObj);
    }


    public async Task<bool> InstallVncOnRemoteAsync()
    {
        ensureConnected();

        // The unquoted ~ expands in the remote host's shell, so the APK path is relative to that
        // user's home.
        var result = await this.Client.RunCommandAsync("adb install ~/projects/vncs-android4/com.schumi.vncs.apk");
        // Each step's result goes through HandleCommandResult, which throws on a nonzero status,
        // so a failing step stops the sequence.
        HandleCommandResult(result);

        // start application main activity
        result = await this.Client.RunCommandAsync($"adb shell monkey -p com.schumi.vncs 1");
        HandleCommandResult(result);

        // make android_vncs executable
        result = await this.Client.RunCommandAsync($"adb shell chmod 777 /data/data/com.schumi.vncs/files/android_vncs");
        HandleCommandResult(result);

        return true;
    }

    public async Task<bool> IsVncAppInstalledAsync()
    {
        ensureConnected();

        var commandS = $"adb shell pm list packages | grep -F com.schumi.vncs";
        var result = await this.Client.RunCommandAsync(commandS);

        // grep -F exits 0 when any listed package contains the name as a substring.
        return result.ExitStatus == 0;
    }

    protected void ensureConnected()
    {
        if (!Client.IsConnected)
        {
            Client.Connect();
        }
    }

    /// <summary>
    /// ExitStatus is nullable, so a null status is not 0 and also throws. The "no devices" message
    /// gets its own exception type.
    /// </summary>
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
}
