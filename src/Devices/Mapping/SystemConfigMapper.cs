/*
 * Translates the controller's system settings between a SystemConfig and its codes, taking the
 * prefix and most code numbers from C4lDeviceMapping. Commands lists the codes to read, ToConfig
 * collects their answers through ReadFilter, and FromConfig pairs the writable fields with their
 * codes. In the tests these codes are PA0, PA1, PA5, PA9, SC and PA12.
 */
using System.Collections.Generic;
using static Remote2ControlLib.Devices.C4lDeviceMapping;

namespace Remote2ControlLib.Devices.Mapping
{
    /// <summary>
    /// Maps the controller's system codes; only project number, language and system time are
    /// written back.
    /// </summary>
    public class SystemConfigMapper : IConfigMapper<SystemConfig>
    {
        /// <summary>
        /// The same code C4LDevice checks for GMP; "1" means GMP is on.
        /// </summary>
        const int CAN_GMP = 12;

        private Dictionary<string, string> Mapping()
        {
            // The system time code goes in without the parameter prefix; the tests send it as SC.
            return new Dictionary<string, string>() {
                 { "Software", $"{CONFIG_PREFIX}{SOFTWARE_VERSION}" },
                 { "ProjectNumber", $"{CONFIG_PREFIX}{PROJECT_NR}" },
                 { "Language", $"{CONFIG_PREFIX}{LANGUAGE}" },
                 { "SerialNumber", $"{CONFIG_PREFIX}{SERIEN_NR}" },
                 { "SystemTime", SYSTEM_TIME },
                 { "CanGmp", $"{CONFIG_PREFIX}{CAN_GMP}" },
            };
        }

        public ICollection<string> Commands { get { return Mapping().Values; } }

        public IDictionary<string, string> FromConfig(SystemConfig cfg)
        {
            var mapping = Mapping();
            return new Dictionary<string, string>()
            {
                 { mapping["ProjectNumber"], cfg.ProjectNumber },
                 { mapping["Language"], cfg.Language },
                 { mapping["SystemTime"], cfg.SystemTime },
            };
        }

        public SystemConfig ToConfig(IDictionary<string, string> rawCommands)
        {
            // A dropped answer for any field but CanGmp leaves its key out, and the indexer below
            // throws KeyNotFoundException; a missing CanGmp reads as false.
            var translated = ReadFilter.TranslateMapping(Mapping(), rawCommands);
            return new SystemConfig
            {
                Software = translated["Software"],
                ProjectNumber = translated["ProjectNumber"],
                Language = translated["Language"],
                SerialNumber = translated["SerialNumber"],
                SystemTime = translated["SystemTime"],
                CanGmp = translated.GetValueOrDefault("CanGmp") == "1",
            };
        }
    }
}
