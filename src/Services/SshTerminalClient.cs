using System;
using System.Threading.Tasks;

using Renci.SshNet;

namespace Remote2ControlLib.Services;

/// <summary>
/// Adapts an SSH.NET client to ITerminalClient; the client is used as given, so connecting and
/// disposing stay with the caller.
/// </summary>
public class SshTerminalClient(SshClient baseClient) : ITerminalClient
{
    private SshClient baseClient = baseClient;

    public bool IsConnected => this.baseClient.IsConnected;

    public void Connect() => this.baseClient.Connect();

    public ICommand RunCommand(string commandS)
    {
        return new SshCommandWrapper(this.baseClient.RunCommand(commandS));
    }

    public async Task<ICommand> RunCommandAsync(string commandS)
    {
        // The synchronous call runs on a pool thread so awaiting callers are not blocked while the
        // remote command runs.
        return await Task.Run(() => RunCommand(commandS)).ConfigureAwait(false);
    }


    public IAsyncResult RunAsync(string commandS, AsyncCallback callback = null)
    {
        // Returns as soon as the command starts; output is never read back here, and the command
        // is disposed once it has ended.
        var command = this.baseClient.CreateCommand(commandS);
        return command.BeginExecute(asyncResult =>
        {
            callback?.Invoke(asyncResult);
            command.Dispose();
        });
    }
}
