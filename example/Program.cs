// Reads the system settings of every controller in a device list file:
// dotnet run --project example -- example/devices.json
using M2M_Broker_Config.DeviceRepository.Provider;
using Remote2ControlLib.Devices;
using Remote2ControlLib.TcpAdapter;

// The device list path is the first argument, or devices.json in the working directory when none
// is given.
var provider = new JsonFileDeviceProvider(args.Length > 0 ? args[0] : "devices.json");
var repository = await provider.LoadAsync();

foreach (var device in repository.Devices)
{
    var tcp = device.DeviceTcp;
    var protocol = new DeviceProtocol
    {
        StartChars = tcp.StartCommand,
        StopChars = tcp.StopCommand,
        Delimiter = tcp.Delimiter,
    };
    // No token function is passed; in the tests a controller with GMP on then makes calls throw
    // NotImplementedException.
    var controller = new C4LDevice(tcp.Host, (uint)tcp.Port, protocol, null);
    // Devices are queried one after another, so an exception from one ends both the loop and the
    // program.
    var system = await controller.GetSystemConfigAsync();

    Console.WriteLine($"{device.Name} ({tcp.Host}:{tcp.Port})");
    Console.WriteLine($"  Software:      {system.Software}");
    Console.WriteLine($"  Project:       {system.ProjectNumber}");
    Console.WriteLine($"  Serial number: {system.SerialNumber}");
    Console.WriteLine($"  Language:      {system.Language}");
    Console.WriteLine($"  System time:   {system.SystemTime}");
    Console.WriteLine($"  GMP:           {system.CanGmp}");
}
