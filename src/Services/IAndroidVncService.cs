/*
 * Contract for installing, starting and stopping a VNC server on a remote Android device, exposing
 * its local port and password.
 */
using System;
using System.Threading.Tasks;

namespace Remote2ControlLib.Services;

public interface IAndroidVncService {

	public Task<bool> StartVncOnRemote();
	public Task<bool> StopVncOnRemote();

	public uint LocalVncPort { get; }
	public String Password { get; }
	public Task<bool> IsVncAppInstalledAsync();
	public Task<bool> InstallVncOnRemoteAsync();

}
