namespace Remote2ControlLib.TcpAdapter;

/// <summary>
/// One code with an optional value; a command without value reads the code or runs a function.
/// </summary>
public record Command
{
    public string Key { get; set; } = string.Empty;
    public string? Value { get; set; }

    public Command()
    {
    }

    public Command(string key)
    {
        Key = key;
    }

    public Command(string key, string? value) : this(key)
    {
        Value = value;
    }
}

/// <summary>
/// A reply whose connection ended before the stop characters came.
/// </summary>
public record IncompleteCommand : Command
{
    public IncompleteCommand(string key) : base(key)
    {
    }
}
