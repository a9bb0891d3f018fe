/*
 * Collects logs from a remote host into local files: first the output of dmesg and journalctl over
 * SSH, then syslog and auth.log over SFTP, one after another. Neither client is connected here.
 * The blocking SSH.NET calls run on the thread pool through Task.Run.
 */
using System.IO;
using System.Threading.Tasks;

using Renci.SshNet;

namespace Remote2ControlLib.Services;

public class LogDownloadService(SshClient sshClient, SftpClient sftpClient)
{

    public async Task DownloadLogsAsync()
    {
        // Run dmesg and save to file
        var dmesgOutput = await ExecuteCommandAsync("dmesg").ConfigureAwait(false);
        // The relative path lands in the process's current directory, and an existing file is
        // overwritten.
        await SaveToFileAsync("dmesg.log", dmesgOutput).ConfigureAwait(false);

        // Run journalctl -xe and save to file
        var journalctlOutput = await ExecuteCommandAsync("journalctl -xe").ConfigureAwait(false);
        await SaveToFileAsync("journalctl.log", journalctlOutput).ConfigureAwait(false);

        // Download additional log files via SFTP
        await DownloadFileAsync("/var/log/syslog", "syslog.log").ConfigureAwait(false);
        await DownloadFileAsync("/var/log/auth.log", "auth.log").ConfigureAwait(false);
    }

    private Task<string> ExecuteCommandAsync(string command)
    {
        return Task.Run(() =>
        {
            using var cmd = sshClient.CreateCommand(command);
            // Execute returns standard output only. Error output and the exit status are not kept.
            return cmd.Execute();
        });
    }

    private async Task SaveToFileAsync(string filePath, string content)
    {
        await File.WriteAllTextAsync(filePath, content).ConfigureAwait(false);
    }

    private async Task DownloadFileAsync(string remoteFilePath, string localFilePath)
    {
        await Task.Run(() =>
        {
            // File.Create truncates any existing local file before the download writes into it.
            using var fileStream = File.Create(localFilePath);
            sftpClient.DownloadFile(remoteFilePath, fileStream);
        }).ConfigureAwait(false);
    }
}
