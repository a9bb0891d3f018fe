/*
 * Adapts an SSH.NET SshCommand to ICommand, passing exit status, error output and standard output
 * straight through.
 */
using Renci.SshNet;

namespace Remote2ControlLib.Services;

public class SshCommandWrapper : ICommand
{
    private readonly SshCommand _command;

    public SshCommandWrapper(SshCommand command)
    {
        _command = command;
    }

    public int? ExitStatus => _command.ExitStatus;

    public string Error => _command.Error;

    public string Result => _command.Result;
}
