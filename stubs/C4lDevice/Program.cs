// Starts the controller stand-in: dotnet run --project stubs/C4lDevice -- <port> <KEY=VALUE file>
using C4lDevice;

var port = args.Length > 0 ? int.Parse(args[0]) : 5050;
var table = args.Length > 1 ? ControllerStandIn.LoadTable(args[1]) : new Dictionary<string, string>();
using var controller = new ControllerStandIn(table, port);
Console.WriteLine($"Controller stand-in listening on 127.0.0.1:{controller.Port}");
await Task.Delay(Timeout.Infinite);
