/*
 * Translates one digital input port between a DigitalInputPortConfig and the controller's codes.
 * Mapping rebuilds, on each call, the field-to-code table for the port and language offset set in
 * the constructor. Commands gives these codes for reading, ToConfig looks their answers up through
 * ReadFilter, and FromConfig pairs codes with a config's fields for writing. With port 2 and
 * offset 2000 this is DI2, PA311 to PA315 and TP2312.
 */
using System.Collections.Generic;

namespace Remote2ControlLib.Devices.Mapping
{
    /// <summary>
    /// Builds the parameter codes of one digital input; port 1 starts at the base codes and each
    /// further port adds 10.
    /// </summary>
    public class DigitalInputPortConfigMapper : IConfigMapper<DigitalInputPortConfig>
    {
        const string CONFIG_PREFIX = "PA";
        const string DIGITAL_PREFIX = "DI";
        const string TEXT_CONFIG_PREFIX = "TP";

        private const int DIGITAL_OFFSET = 10;
        private readonly int portNumber;
        private readonly int languageOffset;

        const int DI_MODE = 301;
        const int DI_NAME = 302;
        const int DI_UNIT = 303;
        const int DI_RISING_EDGE = 304;
        const int DI_FALLING_EDGE = 305;

        private Dictionary<string, string> Mapping()
        {
            // Port 1 adds 0 and port 3 adds 20, so port 3's fallback name is PA322.
            int offset = (portNumber - 1) * DIGITAL_OFFSET;
            // The localized name adds the language offset to the name code: 302 + 10 + 2000 gives
            // TP2312.
            return new Dictionary<string, string>() {
                 { "Value", $"{DIGITAL_PREFIX}{portNumber}" },
                 { "NameFallback", $"{CONFIG_PREFIX}{DI_NAME + offset}" },
                 { "NameLocalized", $"{TEXT_CONFIG_PREFIX}{DI_NAME + offset + languageOffset}" },
                 { "Mode", $"{CONFIG_PREFIX}{DI_MODE + offset}" },
                 { "Unit", $"{CONFIG_PREFIX}{DI_UNIT + offset}" },
                 { "RisingEdge", $"{CONFIG_PREFIX}{DI_RISING_EDGE + offset}" },
                 { "FallingEdge", $"{CONFIG_PREFIX}{DI_FALLING_EDGE + offset}" },
            };
        }

        public DigitalInputPortConfigMapper(int portNumber, int languageOffset)
        {
            this.portNumber = portNumber;
            this.languageOffset = languageOffset;
        }

        public ICollection<string> Commands { get { return Mapping().Values; } }

        /// <summary>
        /// Value is left out, so the live state is never written back.
        /// </summary>
        public IDictionary<string, string> FromConfig(DigitalInputPortConfig cfg)
        {
            var mapping = Mapping();
            return new Dictionary<string, string>()
            {
                 { mapping["NameLocalized"], cfg.NameLocalized },
                 { mapping["NameFallback"], cfg.NameFallback },
                 { mapping["Mode"], cfg.Mode.ToString() },
                 { mapping["Unit"], cfg.Unit },
                 { mapping["RisingEdge"], cfg.RisingEdge.ToString() },
                 { mapping["FallingEdge"], cfg.FallingEdge.ToString() },
            };
        }

        public DigitalInputPortConfig ToConfig(IDictionary<string, string> rawCommands)
        {
            // ReadFilter drops null and "error.db_read" answers. A dropped required field then
            // makes an indexer below throw KeyNotFoundException, while a dropped NameLocalized
            // only gives null.
            var translated = ReadFilter.TranslateMapping(Mapping(), rawCommands);
            // Value is true only for the answer "1"; int.Parse throws FormatException on text that
            // is not a whole number.
            return new DigitalInputPortConfig
            {
                Direction = Direction.Input,
                PortNumber = portNumber,
                Value = translated["Value"] == "1",
                NameFallback = translated["NameFallback"],
                NameLocalized = translated.GetValueOrDefault("NameLocalized"),
                Mode = int.Parse(translated["Mode"]),
                Unit = translated["Unit"],
                RisingEdge = int.Parse(translated["RisingEdge"]),
                FallingEdge = int.Parse(translated["FallingEdge"]),
            };
        }
    }
}
