/*
 * Translates one digital output port between a DigitalOutputPortConfig and the controller's codes.
 * Mapping rebuilds the field-to-code table for the port and language offset on each call. Commands
 * gives its codes to read, ToConfig reads answers through ReadFilter, and FromConfig returns
 * code-value pairs to write. With port 2 and offset 2000 this is DO2, PA411 to PA413 and TP2412.
 */
using System.Collections.Generic;

namespace Remote2ControlLib.Devices.Mapping
{
    /// <summary>
    /// Same layout as the digital input mapper, with codes starting at 401 and a Follow code.
    /// </summary>
    public class DigitalOutputPortConfigMapper : IConfigMapper<DigitalOutputPortConfig>
    {
        const string CONFIG_PREFIX = "PA";
        const string DIGITAL_PREFIX = "DO";
        const string TEXT_CONFIG_PREFIX = "TP";

        private const int DIGITAL_OFFSET = 10;
        private readonly int portNumber;
        private readonly int languageOffset;

        const int DO_MODE = 401;
        const int DO_NAME = 402;
        const int DO_FOLLOW = 403;

        private Dictionary<string, string> Mapping()
        {
            // Ports lie 10 codes apart, so port 2's Follow is 403 + 10 = PA413.
            int offset = (portNumber - 1) * DIGITAL_OFFSET;
            return new Dictionary<string, string>() {
                 { "Value", $"{DIGITAL_PREFIX}{portNumber}" },
                 { "NameFallback", $"{CONFIG_PREFIX}{DO_NAME + offset}" },
                 { "NameLocalized", $"{TEXT_CONFIG_PREFIX}{DO_NAME + offset + languageOffset}" },
                 { "Mode", $"{CONFIG_PREFIX}{DO_MODE + offset}" },
                 { "Follow", $"{CONFIG_PREFIX}{DO_FOLLOW + offset}" },
            };
        }

        public DigitalOutputPortConfigMapper(int portNumber, int languageOffset)
        {
            this.portNumber = portNumber;
            this.languageOffset = languageOffset;
        }

        /// <summary>
        /// Includes the DO code, so reading covers the live state that FromConfig leaves out.
        /// </summary>
        public ICollection<string> Commands { get { return Mapping().Values; } }

        /// <summary>
        /// Value is not written.
        /// </summary>
        public IDictionary<string, string> FromConfig(DigitalOutputPortConfig cfg)
        {
            var mapping = Mapping();
            return new Dictionary<string, string>()
            {
                 { mapping["NameLocalized"], cfg.NameLocalized },
                 { mapping["NameFallback"], cfg.NameFallback },
                 { mapping["Mode"], cfg.Mode.ToString() },
                 { mapping["Follow"], cfg.Follow.ToString() },
            };
        }

        public DigitalOutputPortConfig ToConfig(IDictionary<string, string> rawCommands)
        {
            // A Mode or Follow answer dropped by ReadFilter makes its indexer throw
            // KeyNotFoundException; a dropped localized name only gives null.
            var translated = ReadFilter.TranslateMapping(Mapping(), rawCommands);
            // Only the answer "1" makes Value true.
            return new DigitalOutputPortConfig
            {
                Direction = Direction.Output,
                PortNumber = portNumber,
                Value = translated["Value"] == "1",
                NameFallback = translated["NameFallback"],
                NameLocalized = translated.GetValueOrDefault("NameLocalized"),
                Mode = int.Parse(translated["Mode"]),
                Follow = int.Parse(translated["Follow"]),
            };
        }
    }
}
