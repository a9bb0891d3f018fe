// Stand-in for the client of the vendor's cloud device service, which no registry serves: only
// what CloudDeviceProvider calls.
namespace M2MControlDogClient.Client;

public class Configuration
{
    /// <summary>
    /// Address of the cloud device service, e.g. "http://127.0.0.1:5000".
    /// </summary>
    public string BasePath { get; set; }
}
