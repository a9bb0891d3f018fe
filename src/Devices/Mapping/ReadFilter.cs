/*
 * Pairs each field of a field-to-code mapping with the answer to its code, leaving out fields
 * answered with null or "error.db_read"; a code absent from rawCommands throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Linq;

namespace Remote2ControlLib.Devices.Mapping
{
    internal static class ReadFilter
    {
        public static Dictionary<string, string> TranslateMapping(IEnumerable<KeyValuePair<string, string>> mapping, IDictionary<string, string> rawCommands)
        {
            return mapping.Select(kp => new KeyValuePair<string, string>(kp.Key, rawCommands[kp.Value]))
            .Where(x => x.Value != null && !x.Value.Equals("error.db_read"))
            .ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
