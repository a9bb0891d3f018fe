namespace Remote2ControlLib.TcpAdapter;

/// <summary>
/// Framing of the controller's command protocol, e.g. "@", "\r\n" and "." for "@PA145.123\r\n".
/// </summary>
public class DeviceProtocol
{
    public string StartChars { get; set; }
    public string StopChars { get; set; }
    public string Delimiter { get; set; }
}
