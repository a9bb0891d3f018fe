/*
 * Converts between one analog output's settings and its device parameter keys, in the same shape
 * as the input mapper but with 600-range numbers and an extra Follow parameter. Mapping yields,
 * per 1-based port, a table of property name to key, with numbers shifted by (portNumber - 1) *
 * 50. Commands lists the keys for fetching, ToConfig parses fetched values into an
 * AnalogOutputPortConfig, and FromConfig builds the pairs to write. Each access rebuilds the table
 * from the constructor's port and language offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Remote2ControlLib.Devices.Mapping
{
    public class AnalogOutputPortConfigMapper : IConfigMapper<AnalogOutputPortConfig>
    {
        const string CONFIG_PREFIX = "PA";
        const string ANALOG_PREFIX = "VA";
        const string TEXT_CONFIG_PREFIX = "TP";

        private const int ANALOG_OFFSET = 50;
        private readonly int portNumber;
        private readonly int languageOffset;

        // Mode/Format
        const int AO_MODE = 601;
        const int AO_FLAG_LOW = 603;
        const int AO_FLAG_HIGH = 604;
        const int AO_ELECTRICAL_UNIT = 605;
        const int AO_DAEMPFUNG = 606;

        // AO-DP-Parameter
        const int AO_DP_NAME = 607;
        const int AO_DP_UNIT = 608;
        const int AO_DP_RANGE = 609;
        const int AO_DP_OFFSET = 610;

        const int AO_FOLLOW = 612;

        // Grenzwerte
        const int AO_ALARM_LL = 615;
        const int AO_ALARM_L = 618;
        const int AO_ALARM_H = 621;
        const int AO_ALARM_HH = 624;

        /// <summary>
        /// Worked case for port 3 and languageOffset 0: offset is 100, so Value is "VA3",
        /// NameFallback and NameLocalized are "PA707" and "TP707", Follow is "PA712" and
        /// AlarmHighHigh is "PA724".
        /// </summary>
        private Dictionary<string, string> Mapping()
        {
            int offset = (portNumber - 1) * ANALOG_OFFSET;

            return new Dictionary<string, string>() {
                 { "Value", $"{ANALOG_PREFIX}{portNumber}" },
                 { "NameFallback",   $"{CONFIG_PREFIX}{AO_DP_NAME + offset}" },
                 { "NameLocalized", $"{TEXT_CONFIG_PREFIX}{AO_DP_NAME + offset + languageOffset}" },
                 { "Unit",    $"{CONFIG_PREFIX}{AO_DP_UNIT + offset}" },
                 { "Range",   $"{CONFIG_PREFIX}{AO_DP_RANGE + offset}" },
                 { "Mode", $"{CONFIG_PREFIX}{AO_MODE + offset}" },
                 { "ElectricalUnit",  $"{CONFIG_PREFIX}{AO_ELECTRICAL_UNIT + offset}" },
                 {"MinValue", $"{CONFIG_PREFIX}{AO_FLAG_LOW + offset}"},
                 {"MaxValue", $"{CONFIG_PREFIX}{AO_FLAG_HIGH + offset}"},
                 {"Offset", $"{CONFIG_PREFIX}{AO_DP_OFFSET + offset}"},
                 {"AlarmLowLow", $"{CONFIG_PREFIX}{AO_ALARM_LL + offset}"},
                 {"AlarmLow", $"{CONFIG_PREFIX}{AO_ALARM_L + offset}"},
                 {"AlarmHigh", $"{CONFIG_PREFIX}{AO_ALARM_H + offset}"},
                 {"AlarmHighHigh", $"{CONFIG_PREFIX}{AO_ALARM_HH + offset}"},
                 {"Follow", $"{CONFIG_PREFIX}{AO_FOLLOW + offset}"},
                 {"Attenuation", $"{CONFIG_PREFIX}{AO_DAEMPFUNG + offset}"},
            };

        }

        /// <summary>
        /// Port numbers start at 1, because port 1 gives offset 0; the language offset affects only
        /// the TP name key.
        /// </summary>
        public AnalogOutputPortConfigMapper(int portNumber, int languageOffset)
        {
            this.portNumber = portNumber;
            this.languageOffset = languageOffset;
        }

        private Dictionary<string, string> ObjectMapping { get { return Mapping(); } }

        /// <summary>
        /// All 16 keys, the VA value key among them.
        /// </summary>
        public ICollection<string> Commands { get { return ObjectMapping.Values; } }

        // IGNORE ERROR
        private Dictionary<string, string> TranslateMapping(IEnumerable<KeyValuePair<string, string>> mapping, IDictionary<string, string> rawCommands)
        {
            // Each mapped key must exist in rawCommands or the lookup throws. Entries whose value
            // is null or "error.db_read" are then removed, and the rest are keyed by property
            // name.
            return mapping.Select(kp => new KeyValuePair<string, string>(kp.Key, rawCommands[kp.Value]))
            .Where(x => x.Value != null && !x.Value.Equals("error.db_read"))
            .ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Returns 15 pairs for writing, without the value key. Attenuation goes out multiplied by
        /// 10, e.g. 0.5 as "5".
        /// </summary>
        public IDictionary<string, string> FromConfig(AnalogOutputPortConfig cfg)
        {
            var mapping = Mapping();
            IDictionary<string, string> rawCommands = new Dictionary<string, string>()
            {
                 { mapping["NameLocalized"], cfg.NameLocalized },
                 { mapping["NameFallback"], cfg.NameFallback },
                 { mapping["Unit"], cfg.Unit.ToString() },
                 { mapping["Mode"], cfg.Mode.ToString() },
                 { mapping["ElectricalUnit"], cfg.ElectricalUnit.ToString() },
                 { mapping["MinValue"], cfg.MinValue.ToString() },
                 { mapping["MaxValue"], cfg.MaxValue.ToString() },
                 { mapping["Range"], cfg.Range.ToString() },
                 { mapping["Offset"], cfg.Offset.ToString() },
                 { mapping["AlarmLowLow"], cfg.AlarmLowLow.ToString() },
                 { mapping["AlarmLow"], cfg.AlarmLow.ToString() },
                 { mapping["AlarmHigh"], cfg.AlarmHigh.ToString() },
                 { mapping["AlarmHighHigh"], cfg.AlarmHighHigh.ToString() },
                 { mapping["Follow"], cfg.Follow.ToString() },
                 { mapping["Attenuation"], (cfg.Attenuation * 10).ToString() }
            };
            return rawCommands;
        }

        /// <summary>
        /// Reads every field except NameLocalized with the indexer, so any field removed by
        /// TranslateMapping raises KeyNotFoundException. Non-numeric text makes int.Parse or
        /// double.Parse throw. Attenuation is divided by 10 to undo the scaling in FromConfig.
        /// </summary>
        public AnalogOutputPortConfig ToConfig(IDictionary<string, string> rawCommands)
        {
            Dictionary<string, string> mapping = Mapping();
            var translated = TranslateMapping(mapping, rawCommands);
            return new AnalogOutputPortConfig
            {
                Direction = Direction.Output,
                PortNumber = portNumber,
                Value = translated["Value"],
                NameFallback = translated["NameFallback"],
                NameLocalized = translated.GetValueOrDefault("NameLocalized"),
                Unit = translated["Unit"],
                Mode = int.Parse(translated["Mode"]),
                ElectricalUnit = int.Parse(translated["ElectricalUnit"]),
                MinValue = int.Parse(translated["MinValue"]),
                MaxValue = int.Parse(translated["MaxValue"]),
                Range = int.Parse(translated["Range"]),
                Offset = int.Parse(translated["Offset"]),
                AlarmLowLow = int.Parse(translated["AlarmLowLow"]),
                AlarmLow = int.Parse(translated["AlarmLow"]),
                AlarmHigh = int.Parse(translated["AlarmHigh"]),
                AlarmHighHigh = int.Parse(translated["AlarmHighHigh"]),
                Follow = int.Parse(translated["Follow"]),
                Attenuation = double.Parse(translated["Attenuation"]) / 10,
            };
        }
    }
}
