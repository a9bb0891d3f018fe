/*
 * Contract for a component that launches a VNC client viewer.
 */
namespace Remote2ControlLib.Services.VncClient;

public interface IVncViewer{
	void StartVncClient();
}
