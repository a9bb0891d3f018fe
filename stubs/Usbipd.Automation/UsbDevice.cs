// Stand-in for the usbipd-win automation package, which no registry serves: only the type that
// IUsbHub names, with no members, since the library calls none.
namespace Usbipd.Automation;

public class UsbDevice
{
}
