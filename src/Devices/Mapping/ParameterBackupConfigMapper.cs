using System.Collections.Generic;
using System.Linq;

namespace Remote2ControlLib.Devices.Mapping
{
    /// <summary>
    /// Reads the whole parameter block PA0 to PA999; the answers are kept as they came.
    /// </summary>
    public class ParameterBackupConfigMapper : IConfigMapper<ParameterBackupConfig>
    {
        public ICollection<string> Commands { get { return Enumerable.Range(0, 1000).Select(i => $"PA{i}").ToList(); } }

        public ParameterBackupConfig ToConfig(IDictionary<string, string> rawCommands)
        {
            return new ParameterBackupConfig { Values = new Dictionary<string, string>(rawCommands) };
        }

        public IDictionary<string, string> FromConfig(ParameterBackupConfig cfg)
        {
            return cfg.Values;
        }
    }
}
