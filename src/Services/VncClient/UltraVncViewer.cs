/*
 * Launches the vncviewer.exe bundled under Resources/UltraVNC next to the application, without
 * waiting for it to exit. When a password is given, it is passed as two separate arguments,
 * -password and its value, ahead of host:port.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Remote2ControlLib.Services.VncClient;

public class UltraVncViewer(string host, uint port, string? password = null) : IVncViewer
{
    /// <summary>
    /// The forward slash in this subpath is kept by Path.Combine, and Windows accepts it as a
    /// separator.
    /// </summary>
    private const string VncClient = "UltraVNC/vncviewer.exe";
    private readonly string _host = host;
    private readonly uint _port = port;
    private readonly string? _password = password;
    private Process _process;

    public void StartVncClient()
    {
        var vncClient = Path.Combine(AppContext.BaseDirectory, "Resources", UltraVncViewer.VncClient);
        _process = new Process();
        _process.StartInfo = new ProcessStartInfo
        {
            FileName = vncClient
        };
        if (_password != null)
        {
            _process.StartInfo.ArgumentList.Add("-password");
            _process.StartInfo.ArgumentList.Add(_password);
        }
        // The host:port argument is added last, after any password pair.
        _process.StartInfo.ArgumentList.Add($"{_host}:{_port}");
        _process.Start();
    }
}
