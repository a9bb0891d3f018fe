/*
 * Runs scripts under PROJECT_PATH on the remote host to attach or detach a client and to mount or
 * unmount a server, connecting first if needed. The attach, detach and mount methods do not
 * inspect the script result and return true once it finishes. UnmountServerAsync treats status 0
 * or 32 as success and throws on anything else. IsAvailable reports whether listing the project
 * directory succeeds.
 */
using System.Threading.Tasks;
using Remote2ControlLib.Services;

namespace Remote2ControlLib.Services.VirtualUsb;

public class VirtualUsbStorageService(ITerminalClient client)
{
    private ITerminalClient Client = client;

    /// <summary>
    /// Interpolated without quotes, so the ~ expands in the remote shell to that user's home.
    /// </summary>
    public const string PROJECT_PATH = "~/projects/vusbs";

    public async Task<bool> IsAvailable()
    {
        ensureConnected();

        var commandS = $"ls {PROJECT_PATH}";
        var result = await Client.RunCommandAsync(commandS);

        return result.ExitStatus == 0;
    }

    public async Task<bool> AttachReadOnlyClientAsync()
    {
        ensureConnected();

        var commandS = $"{PROJECT_PATH}/vusbs-attach-r-client.sh";

        await Client.RunCommandAsync(commandS);

        return true;
    }

    public async Task<bool> AttachReadWriteClientAsync()
    {
        ensureConnected();

        var commandS = $"{PROJECT_PATH}/vusbs-attach-rw-client.sh";

        await Client.RunCommandAsync(commandS);

        return true;
    }

    public async Task<bool> DetachClientAsync()
    {
        ensureConnected();

        var commandS = $"{PROJECT_PATH}/vusbsc-detach-client.sh";

        await Client.RunCommandAsync(commandS);

        return true;
    }

    public async Task<bool> UnmountServerAsync()
    {
        ensureConnected();

        var commandS = $"{PROJECT_PATH}/vusbs-demount-server.sh";

        var result = await Client.RunCommandAsync(commandS);

        // the server is detached by virtualhere, that's why exit code 32
        if (result.ExitStatus == 32)
        {
            return true;
        }

        // Any status other than 0 or 32 throws, with NoDevicesFoundException reserved for the adb
        // "no devices" message.
        return HandleCommandResult(result);
    }

    public async Task<bool> MountServerAsync()
    {
        ensureConnected();

        var commandS = $"{PROJECT_PATH}/vusbs-mount-server.sh";


        await Client.RunCommandAsync(commandS);

        return true;
    }

    protected void ensureConnected()
    {
        if (!Client.IsConnected)
        {
            Client.Connect();
        }
    }



    /// <summary>
    /// Returns true only for status 0. Every other status, including null, throws.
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
