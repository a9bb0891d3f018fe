/*
 * Starts each VNC viewer against a stub program that writes its arguments to a .args file beside
 * it under Resources, then checks the argument order each viewer uses.
 */
using Remote2ControlLib.Services.VncClient;
using Xunit;

namespace Remote2ControlLib.Tests;

public class VncViewerTests
{
    private static string[] StartedWith(IVncViewer viewer, string program)
    {
        var args = Path.Combine(AppContext.BaseDirectory, "Resources", program + ".args");
        File.Delete(args);
        viewer.StartVncClient();
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!File.Exists(args) && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(50);
        }
        // A short extra wait after the file appears lets the stub finish writing it.
        Thread.Sleep(100);
        return File.ReadAllLines(args);
    }

    [Fact]
    public void TvnViewerGetsHostThenPassword()
    {
        Assert.Equal(new[] { "localhost:5901", "-password=secret" }, StartedWith(new TvnViewer("localhost", 5901, "secret"), "tvnviewer.exe"));
    }

    [Fact]
    public void UltraVncViewerGetsPasswordThenHost()
    {
        Assert.Equal(new[] { "-password", "secret", "localhost:5901" }, StartedWith(new UltraVncViewer("localhost", 5901, "secret"), "UltraVNC/vncviewer.exe"));
    }
}
