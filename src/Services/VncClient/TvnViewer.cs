/*
 * Launches the tvnviewer.exe bundled under Resources next to the application, passing host:port
 * and, if given, -password=value, without waiting for it to exit. ArgumentList quotes each entry
 * on its own, so a password containing spaces stays one argument.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Remote2ControlLib.Services.VncClient;

public class TvnViewer(string host, uint port, string? password = null) : IVncViewer
{
    private const string VncClient = "tvnviewer.exe";
    private readonly string _host = host;
    private readonly uint _port = port;
    private readonly string? _password = password;
    /// <summary>
    /// Replaced with a new Process on each StartVncClient call.
    /// </summary>
    private Process _process;

    public void StartVncClient()
    {
        var vncClient = Path.Combine(AppContext.BaseDirectory, "Resources", TvnViewer.VncClient);
        _process = new Process();
        _process.StartInfo = new ProcessStartInfo
        {
            FileName = vncClient
        };
        _process.StartInfo.ArgumentList.Add($"{_host}:{_port}");

        if (_password != null)
        {
            _process.StartInfo.ArgumentList.Add("-password=" + _password);
        }

        _process.Start();
    }
}
