/*
 * Backs up the text codes as they are: Commands lists the 2000 codes in order, and ToConfig copies
 * every answer, "error.db_read" included, since it skips ReadFilter. FromConfig hands back the
 * stored dictionary itself, not a copy.
 */
using System.Collections.Generic;
using System.Linq;

namespace Remote2ControlLib.Devices.Mapping
{
    /// <summary>
    /// Reads the text block of both languages, TP1000 (German) to TP2999 (English).
    /// </summary>
    public class TemplateBackupConfigMapper : IConfigMapper<TemplateBackupConfig>
    {
        public ICollection<string> Commands { get { return Enumerable.Range(1000, 2000).Select(i => $"TP{i}").ToList(); } }

        public TemplateBackupConfig ToConfig(IDictionary<string, string> rawCommands)
        {
            return new TemplateBackupConfig { Values = new Dictionary<string, string>(rawCommands) };
        }

        public IDictionary<string, string> FromConfig(TemplateBackupConfig cfg)
        {
            return cfg.Values;
        }
    }
}
