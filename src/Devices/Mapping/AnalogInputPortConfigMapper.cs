/*
 * Converts between one analog input's settings and the device's parameter keys. Mapping builds,
 * for a 1-based port number, a table from property name to key, each key numbered base plus
 * (portNumber - 1) * 50. Commands exposes those keys for fetching, ToConfig turns the fetched
 * values back into an AnalogInputPortConfig, and FromConfig builds key/value pairs for writing.
 * The table is rebuilt on every call from the constructor's port and language offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Remote2ControlLib.Devices.Mapping
{
    public class AnalogInputPortConfigMapper : IConfigMapper<AnalogInputPortConfig>
    {
        const string CONFIG_PREFIX = "PA";
        const string ANALOG_PREFIX = "VA";
        const string TEXT_CONFIG_PREFIX = "TP";

        private const int ANALOG_OFFSET = 50;
        private readonly int portNumber;
        private readonly int languageOffset;

        // Mode/Format
        const int AI_MODE = 501;
        const int AI_FLAG_LOW = 503;
        const int AI_FLAG_HIGH = 504;
        const int AI_ELECTRICAL_UNIT = 505;
        const int AI_DAEMPFUNG = 506;

        // AI-DP-Parameter
        const int AI_DP_NAME = 507;
        const int AI_DP_UNIT = 508;
        const int AI_DP_RANGE = 509;
        const int AI_DP_OFFSET = 510;

        // Grenzwerte
        const int AI_ALARM_LL = 514;
        const int AI_ALARM_L = 517;
        const int AI_ALARM_H = 520;
        const int AI_ALARM_HH = 523;

        /// <summary>
        /// Worked case for port 2 and languageOffset 1000: offset is 50, so Value is "VA2",
        /// NameFallback "PA557", NameLocalized "TP1557", Mode "PA551" and Attenuation "PA556". Only
        /// the localized name key uses the language offset.
        /// </summary>
        private Dictionary<string, string> Mapping()
        {
            int offset = (portNumber - 1) * ANALOG_OFFSET;
            return new Dictionary<string, string>() {
                 { "Value", $"{ANALOG_PREFIX}{portNumber}" },
                 { "NameFallback",   $"{CONFIG_PREFIX}{AI_DP_NAME + offset}" },
                 { "NameLocalized", $"{TEXT_CONFIG_PREFIX}{AI_DP_NAME + offset + languageOffset}" },
                 { "Unit",    $"{CONFIG_PREFIX}{AI_DP_UNIT + offset}" },
                 { "Range",   $"{CONFIG_PREFIX}{AI_DP_RANGE + offset}" },
                 { "Mode", $"{CONFIG_PREFIX}{AI_MODE + offset}" },
                 { "ElectricalUnit",  $"{CONFIG_PREFIX}{AI_ELECTRICAL_UNIT + offset}" },
                 {"MinValue", $"{CONFIG_PREFIX}{AI_FLAG_LOW + offset}"},
                 {"MaxValue", $"{CONFIG_PREFIX}{AI_FLAG_HIGH + offset}"},
                 {"Offset", $"{CONFIG_PREFIX}{AI_DP_OFFSET + offset}"},
                 {"AlarmLowLow", $"{CONFIG_PREFIX}{AI_ALARM_LL + offset}"},
                 {"AlarmLow", $"{CONFIG_PREFIX}{AI_ALARM_L + offset}"},
                 {"AlarmHigh", $"{CONFIG_PREFIX}{AI_ALARM_H + offset}"},
                 {"AlarmHighHigh", $"{CONFIG_PREFIX}{AI_ALARM_HH + offset}"},
                 {"Attenuation", $"{CONFIG_PREFIX}{AI_DAEMPFUNG + offset}"},
            };
        }

        


        /// <summary>
        /// portNumber is 1-based, since port 1 gives offset 0; languageOffset shifts only the
        /// localized name key.
        /// </summary>
        public AnalogInputPortConfigMapper(int portNumber, int languageOffset)
        {
            this.portNumber = portNumber;
            this.languageOffset = languageOffset;
        }

        private Dictionary<string, string> ObjectMapping { get { return Mapping(); } }

        /// <summary>
        /// All 15 keys, including the VA value key, which FromConfig never writes.
        /// </summary>
        public ICollection<string> Commands { get { return ObjectMapping.Values; } }

        // IGNORE ERROR
        private Dictionary<string, string> TranslateMapping(IEnumerable<KeyValuePair<string, string>> mapping, IDictionary<string, string> rawCommands)
        {
            // Looks up each mapped key in rawCommands and throws KeyNotFoundException if one was
            // not fetched. It then drops entries whose value is null or the text "error.db_read",
            // leaving property names mapped to the remaining values.
            return mapping.Select(kp => new KeyValuePair<string, string>(kp.Key, rawCommands[kp.Value]))
            .Where(x => x.Value != null && !x.Value.Equals("error.db_read"))
            .ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Produces the 14 parameter pairs to write and leaves out the Value key. Attenuation is
        /// multiplied by 10, so 2.5 becomes "25".
        /// </summary>
        public IDictionary<string, string> FromConfig(AnalogInputPortConfig cfg)
        {
            var mapping = Mapping();
            IDictionary<string, string> rawCommands = new Dictionary<string, string>()
            {
                 { mapping["Unit"], cfg.Unit },
                 { mapping["NameLocalized"], cfg.NameLocalized },
                 { mapping["NameFallback"], cfg.NameFallback },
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
                 { mapping["Attenuation"], (cfg.Attenuation * 10).ToString() }
            };
            return rawCommands;
        }

        /// <summary>
        /// Every field except NameLocalized is read with the indexer, so a field dropped by
        /// TranslateMapping throws KeyNotFoundException. A missing localized name only leaves
        /// NameLocalized null, and DisplayName then falls back. Attenuation is divided by 10,
        /// turning "15" into 1.5.
        /// </summary>
        public AnalogInputPortConfig ToConfig(IDictionary<string, string> rawCommands)
        {
            Dictionary<string, string> mapping = Mapping();
            var translated = TranslateMapping(mapping, rawCommands);
            return new AnalogInputPortConfig
            {
                Direction = Direction.Input,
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
                Attenuation = double.Parse(translated["Attenuation"]) / 10,
            };
        }
    }
}
