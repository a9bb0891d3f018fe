using System.Collections.Generic;

namespace Remote2ControlLib.Devices.Mapping{
	/// <summary>
	/// Converts between raw command name/value pairs and a typed config; Commands lists the keys it
	/// uses.
	/// </summary>
	interface IConfigMapper<Config>{
		ICollection<System.String> Commands{get;}
		Config ToConfig(IDictionary<System.String,System.String> rawCommands);
		IDictionary<System.String,System.String> FromConfig(Config config);
	}

}
