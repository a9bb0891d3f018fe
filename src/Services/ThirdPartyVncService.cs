/*
 * Runs a USB Ethernet setup script from the remote user's home directory, passing the target IP,
 * after connecting the client if needed. Exit status 0 gives true, and any other status throws a
 * plain Exception carrying the status and error output.
 */
using System;
using System.Threading.Tasks;

namespace Remote2ControlLib.Services;


public class ThirdPartyVncService(ITerminalClient client, string targetIp)
{
    private readonly ITerminalClient _client = client;
    private string _targetIp = targetIp;
    private void EnsureConnected()
    {
        if (!_client.IsConnected)
        {
            _client.Connect();
        }
    }

    public async Task<bool> SetupUsbEthernet()
    {
        
        EnsureConnected();
        // A null IP becomes ''. An IP like a'b becomes 'a'\''b', so the script always gets exactly
        // one argument.
        var quotedTargetIp = "'" + (_targetIp ?? string.Empty).Replace("'", "'\\''") + "'";
        var commandS = $"~/usb-eth-setup.sh {quotedTargetIp}";
        var result = await _client.RunCommandAsync(commandS);

        return HandleCommandResult(result);
    }
    
    private bool HandleCommandResult(ICommand command)
    {
        if (command.ExitStatus == 0)
        {
            return true;
        }

        // Handle other errors as needed
        throw new Exception($"Failed to execute command. Exit status: {command.ExitStatus}. Error: {command.Error}");
    }
}
