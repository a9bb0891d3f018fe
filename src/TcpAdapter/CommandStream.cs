/*
 * Writes each command as UTF-8 text and flushes, and cuts replies out of the incoming bytes at the
 * stop characters. Read gathers bytes in _pending until the stop bytes appear, parses the text
 * before them into key and value, and keeps later bytes for the next Read. A stream that closes
 * first gives an IncompleteCommand; no stop within five seconds gives a TimeoutException. Dispose
 * also disposes the stream passed in.
 */
using System.Text;

namespace Remote2ControlLib.TcpAdapter;

/// <summary>
/// Writes commands to and reads replies from the controller's stream, framed as
/// Start + Key [+ Delimiter + Value] + Stop.
/// </summary>
public class CommandStream(Stream stream) : IDisposable
{
    private static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(5);

    private readonly Stream _stream = stream;
    /// <summary>
    /// A chunk may hold the end of one reply and the start of the next; the rest waits here.
    /// </summary>
    private readonly MemoryStream _pending = new MemoryStream();

    public string StartChars { get; set; } = string.Empty;
    public string StopChars { get; set; } = string.Empty;
    public string Delimiter { get; set; } = string.Empty;

    public async Task WriteAsync(Command command)
    {
        var text = command.Value == null
            ? $"{StartChars}{command.Key}{StopChars}"
            : $"{StartChars}{command.Key}{Delimiter}{command.Value}{StopChars}";
        var bytes = Encoding.UTF8.GetBytes(text);
        await _stream.WriteAsync(bytes).ConfigureAwait(false);
        await _stream.FlushAsync().ConfigureAwait(false);
    }

    public async Task<Command> Read(CancellationToken cancellationToken)
    {
        var stop = Encoding.UTF8.GetBytes(StopChars);
        var buffer = new byte[1024];
        int stopIndex;
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The five seconds cover the whole call, not each chunk.
        timeout.CancelAfter(ReadTimeout);

        // Bytes are searched, not decoded text, so a character split across chunks stays whole;
        // the span stops at Length because GetBuffer can be longer.
        while ((stopIndex = _pending.GetBuffer().AsSpan(0, (int)_pending.Length).IndexOf(stop)) < 0)
        {
            int read;
            try
            {
                read = await _stream.ReadAsync(buffer, timeout.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                // Reached only when the caller has not cancelled, so the cancel came from the
                // timer.
                throw new TimeoutException($"No reply within {ReadTimeout.TotalSeconds} seconds.");
            }

            if (read == 0)
            {
                // Zero bytes means the peer closed; only the key of the partial text is kept.
                var partial = Parse(TakePending((int)_pending.Length));
                return new IncompleteCommand(partial.Key);
            }
            _pending.Write(buffer, 0, read);
        }

        // From "@PA9.9\r\n@PA1" this takes "@PA9.9", drops "\r\n" and keeps "@PA1"; Parse then
        // gives PA9 and 9.
        var reply = TakePending(stopIndex);
        TakePending(stop.Length);
        return Parse(reply);
    }

    private string TakePending(int count)
    {
        var data = _pending.GetBuffer();
        var text = Encoding.UTF8.GetString(data, 0, count);
        var rest = data.AsSpan(count, (int)_pending.Length - count).ToArray();
        _pending.SetLength(0);
        _pending.Write(rest);
        return text;
    }

    private Command Parse(string reply)
    {
        if (StartChars.Length > 0 && reply.StartsWith(StartChars))
        {
            reply = reply.Substring(StartChars.Length);
        }

        // Only the first delimiter splits: "PA1.2.5" gives key PA1 and value 2.5.
        var split = Delimiter.Length > 0 ? reply.IndexOf(Delimiter, StringComparison.Ordinal) : -1;
        return split < 0
            ? new Command(reply)
            : new Command(reply.Substring(0, split), reply.Substring(split + Delimiter.Length));
    }

    public void Dispose()
    {
        _stream.Dispose();
        _pending.Dispose();
    }
}
