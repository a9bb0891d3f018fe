/*
 * Holds device system details as text (project and serial number, language, software and system
 * time) plus two capability flags.
 */
using System;

namespace Remote2ControlLib.Devices
{
    public class SystemConfig
    {
        public String ProjectNumber { get; set; }
        public String SerialNumber { get; set; }
        public String Language { get; set; }
        public String Software { get; set; }
        public String SystemTime { get; set; }
        public String AttachedDevice { get; set; }
        public Boolean CanVUsb { get; set; }
        public Boolean CanGmp { get; set; }
    }
}
