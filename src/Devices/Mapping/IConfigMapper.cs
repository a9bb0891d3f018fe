/*
 * Contract for converting between raw string command maps and a typed configuration object.
 */
using System.Collections.Generic;

namespace Remote2ControlLib.Devices.Mapping{
	interface IConfigMapper<TConfig>{
		ICollection<string> Commands{get;}
		TConfig ToConfig(IDictionary<string,string> rawCommands);
		IDictionary<string,string> FromConfig(TConfig config);
	}

}
