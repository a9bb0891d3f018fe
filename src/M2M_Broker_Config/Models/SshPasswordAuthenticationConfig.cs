/*
 * User name and password for logging in to an SSH gateway.
 */
namespace M2M_Broker_Config.Models;

public class SshPasswordAuthenticationConfig {
	public String Username { get; set; }
	public String Password { get; set; }
}
