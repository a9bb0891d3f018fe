/*
 * Plain data objects for digital and analog port settings and for key/value parameter backups,
 * filled and read by the port mappers. Input and output variants add only their extra fields to a
 * shared base.
 */
using System;
using System.Collections.Generic;

namespace Remote2ControlLib.Devices
{
    public class DigitalPortConfig
    {
        public Direction Direction { get; set; }
        /// <summary>
        /// Shows the localized name unless it is null or empty; in that case the fallback name is
        /// used.
        /// </summary>
        public string DisplayName { get { return String.IsNullOrEmpty(NameLocalized) ? NameFallback : NameLocalized; } }
        public string NameLocalized { get; set; }
        public string NameFallback { get; set; }
        public int PortNumber { get; set; }
        public bool Value { get; set; }
        public int Mode { get; set; }
    }

    public class DigitalInputPortConfig : DigitalPortConfig
    {
        public int RisingEdge { get; set; }
        public int FallingEdge { get; set; }
        public string Unit { get; set; }
    }

    public class DigitalOutputPortConfig : DigitalPortConfig
    {
        public int Follow { get; set; }
    }

    public class AnalogPortConfig
    {
        public Direction Direction { get; set; }
        public int PortNumber { get; set; }
        /// <summary>
        /// Kept as the raw text read from the device, unlike the parsed integer fields below.
        /// </summary>
        public string Value { get; set; }
        public string DisplayName { get { return System.String.IsNullOrEmpty(NameLocalized) ? NameFallback : NameLocalized; } }
        public string NameLocalized { get; set; }
        public string NameFallback { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Held in real units; the analog mappers store it on the device multiplied by 10, so 1.5
        /// travels as "15".
        /// </summary>
        public double Attenuation { get; set; }
        public int ElectricalUnit { get; set; }
        public int Mode { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Range { get; set; }
        public int Offset { get; set; }
        public int AlarmLowLow { get; set; }
        public int AlarmLow { get; set; }
        public int AlarmHigh { get; set; }
        public int AlarmHighHigh { get; set; }

    }

    public class AnalogInputPortConfig : AnalogPortConfig
    {
    }

    public class AnalogOutputPortConfig : AnalogPortConfig
    {
        public int Follow { get; set; }
    }

    public class ParameterBackupConfig
    {
        /// <summary>
        /// Starts as an empty dictionary, so callers can add raw key/value pairs without a null
        /// check.
        /// </summary>
        public IDictionary<string, string> Values = new Dictionary<string, string>();
    }

    public class TemplateBackupConfig
    {
        public IDictionary<string, string> Values = new Dictionary<string, string>();
    }
}
