// Stand-in for the controller: listens on a loopback TCP port and answers the command protocol
// "@KEY\r\n" (read), "@KEY.VALUE\r\n" (write) and "@FCnn\r\n" (function code) from a table of codes.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace C4lDevice;

public class ControllerStandIn : IDisposable
{
    private const string Start = "@";
    private const string Stop = "\r\n";
    private const string Delimiter = ".";

    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stop = new CancellationTokenSource();

    public ConcurrentDictionary<string, string> Table { get; }

    /// <summary>
    /// Every frame received, without start and stop characters, in order.
    /// </summary>
    public ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();

    /// <summary>
    /// This many connections are closed after their first frame, without a reply.
    /// </summary>
    public int DropConnections { get; set; }

    /// <summary>
    /// Frames with these codes get no reply, as from a device that does not know them.
    /// </summary>
    public HashSet<string> Unanswered { get; } = new HashSet<string>();

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public ControllerStandIn(IDictionary<string, string> table, int port = 0)
    {
        Table = new ConcurrentDictionary<string, string>(table);
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = ServeAsync();
    }

    public static Dictionary<string, string> LoadTable(string path)
    {
        return File.ReadAllLines(path)
            .Where(line => line.Contains('='))
            .Select(line => line.Split('=', 2))
            .ToDictionary(kv => kv[0].Trim(), kv => kv[1]);
    }

    private async Task ServeAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_stop.Token);
            }
            catch (Exception)
            {
                return;
            }
            using (client)
            {
                try
                {
                    await ServeConnectionAsync(client.GetStream());
                }
                catch (IOException)
                {
                }
            }
        }
    }

    private async Task ServeConnectionAsync(NetworkStream stream)
    {
        var pending = new StringBuilder();
        var buffer = new byte[4096];
        bool drop = DropConnections > 0;
        if (drop)
        {
            DropConnections--;
        }
        int read;
        while ((read = await stream.ReadAsync(buffer, _stop.Token)) > 0)
        {
            pending.Append(Encoding.UTF8.GetString(buffer, 0, read));
            int end;
            while ((end = pending.ToString().IndexOf(Stop, StringComparison.Ordinal)) >= 0)
            {
                var frame = pending.ToString(0, end);
                pending.Remove(0, end + Stop.Length);
                if (frame.StartsWith(Start))
                {
                    frame = frame.Substring(Start.Length);
                }
                Received.Enqueue(frame);
                if (drop)
                {
                    return;
                }
                if (Unanswered.Contains(frame))
                {
                    continue;
                }
                var reply = Encoding.UTF8.GetBytes(Start + Answer(frame) + Stop);
                await stream.WriteAsync(reply, _stop.Token);
            }
        }
    }

    private string Answer(string frame)
    {
        var split = frame.IndexOf(Delimiter, StringComparison.Ordinal);
        if (frame.StartsWith("FC"))
        {
            return frame;
        }
        if (split >= 0)
        {
            Table[frame.Substring(0, split)] = frame.Substring(split + Delimiter.Length);
            return frame;
        }
        return frame + Delimiter + Table.GetValueOrDefault(frame, "error.db_read");
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }
}
