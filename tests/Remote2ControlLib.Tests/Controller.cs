using System.Globalization;
using C4lDevice;
using Remote2ControlLib.Devices;
using Remote2ControlLib.TcpAdapter;

namespace Remote2ControlLib.Tests;

/// <summary>
/// A controller stand-in on a free loopback port, and a C4LDevice joined to it as the device lists
/// join them.
/// </summary>
public sealed class Controller : IDisposable
{
    public static readonly CultureInfo English = new CultureInfo("en-US");

    public ControllerStandIn StandIn { get; }
    public C4LDevice Device { get; }

    public Controller(IDictionary<string, string> table, Func<Task<string>> token = null)
    {
        StandIn = new ControllerStandIn(table);
        var protocol = new DeviceProtocol { StartChars = "@", StopChars = "\r\n", Delimiter = "." };
        Device = new C4LDevice("127.0.0.1", (uint)StandIn.Port, protocol, token);
    }

    /// <summary>
    /// The frames received after the GMP check, in order.
    /// </summary>
    public List<string> Sent => StandIn.Received.Where(frame => frame != "PA12").ToList();

    public void Dispose() => StandIn.Dispose();
}
