/*
 * One forwarded connection, from a source address and port to a destination.
 */
namespace M2M_Broker_Config.Models;

public class PortForwardConfig {
	public String SourceIp { get; set; }
	public int SourcePort { get; set; }
	public String DestinationIp { get; set; }
	public int DestinationPort { get; set; }
	public String Description { get; set; }
}
