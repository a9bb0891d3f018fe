/*
 * Address of an SSH gateway and the credentials to log in.
 */
namespace M2M_Broker_Config.Models;

public class SshTunnelConfig {
	public String Host { get; set; }
	public int Port { get; set; }
	public SshPasswordAuthenticationConfig Auth { get; set; }
}
