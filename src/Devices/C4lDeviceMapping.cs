/*
 * Builds parameter key strings for a controller and turns key/value dictionaries read back for
 * those keys into SMTP, Ethernet, e-mail and NTP settings objects. Each key is a prefix plus a
 * number, such as "PA132". The static *Commands methods list the keys to fetch, and the matching
 * To* method expects a dictionary holding a value for each of them. The To* methods index the
 * dictionary directly, so a key absent from it raises KeyNotFoundException, and numeric fields go
 * through int.Parse, which throws on non-numeric text. Ethernet keys are shifted by a per-port
 * offset table, and the e-mail subject key is numbered by a value the caller passes in.
 */
using System;
using System.Collections.Generic;

namespace Remote2ControlLib.Devices
{
    public class C4lDeviceMapping
    {
        /// <summary>
        /// Prefix for numeric parameter keys; every "PA" key here is this prefix followed by a
        /// constant, or a constant plus an offset, e.g. SMTP_HOST gives "PA135".
        /// </summary>
        internal const string CONFIG_PREFIX = "PA";

        // Projekt
        internal const int PROJECT_NR = 1;
        internal const int SERIEN_NR = 9;

        // Sprache
        internal const int LANGUAGE = 5;

        // Software-Version
        internal const int SOFTWARE_VERSION = 0;

        // Systemzeit
        internal const string SYSTEM_TIME = "SC";

        // Ethernet
        const int ETH_IP_V4 = 101;
        const int ETH_PORT = 111;
        const int ETH_SUBNET = 102;
        const int ETH_GATEWAY = 103;

        // Freigaben
        const int PERM_PA = 112;
        const int PERM_TA = 113;
        const int PERM_VA = 114;
        const int PERM_DI = 115;
        const int PERM_DO = 116;
        const int PERM_AI = 117;
        const int PERM_AO = 118;
        const int PERM_EV = 119;
        const int PERM_DL = 120;
        const int PERM_FE = 121;
        const int PERM_SC = 122;
        const int PER_X_NA = 0; // N.A.
        const int PER_X_R = 1;  // Read
        const int PER_X_RW = 2;  // Read/Write

        // Werte für Routing (nur Ethernet 2)
        const int ETH2_IS_ROUTING = 300;

        


        // SMTP
        const int SMTP_ENABLED = 132;
        const int SMTP_HOST = 135;
        const int SMTP_PORT = 131;
        const int SMTP_USER = 137;
        const int SMTP_PASSWORD = 138;

        // EMAIL
        const string MAIL_PREFIX = "TP";
        const int MAIL_SUBJECT = 140;
        const int MAIL_FROM = 133;
        const int MAIL_TO = 134;

        // NTP
        const int NTP_PORT = 145;
        const int NTP_SERVER = 146;
        /// <summary>
        /// Added to every Ethernet and permission number and indexed by the eth argument: port 0
        /// uses the base numbers, port 1 adds 100 and port 2 adds 150. An eth outside 0–2 throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static int[] ETH_OFFSET = { 0, 100, 150 };
        /// <summary>
        /// Keys for the SMTP settings that ToSMTPConfig reads, in the order enabled, host, port,
        /// user, password.
        /// </summary>
        public static List<string> SMTPConfigCommands()
        {
            return new List<string>() {
                $"{CONFIG_PREFIX}{SMTP_ENABLED}",
                $"{CONFIG_PREFIX}{SMTP_HOST}",
                $"{CONFIG_PREFIX}{SMTP_PORT}",
                $"{CONFIG_PREFIX}{SMTP_USER}",
                $"{CONFIG_PREFIX}{SMTP_PASSWORD}",
            };
        }

        public SMTPConfig ToSMTPConfig(Dictionary<string, string> mapping)
        {
            SMTPConfig smtpConfig = new SMTPConfig();
            // Only the exact text "1" counts as enabled; anything else, including "true", gives
            // false.
            smtpConfig.Enabled = mapping[$"{CONFIG_PREFIX}{SMTP_ENABLED}"] == "1";
            smtpConfig.Host = mapping[$"{CONFIG_PREFIX}{SMTP_HOST}"];
            smtpConfig.Port = int.Parse(mapping[$"{CONFIG_PREFIX}{SMTP_PORT}"]);
            smtpConfig.User = mapping[$"{CONFIG_PREFIX}{SMTP_USER}"];
            // mask the password if the controller returns an encrypted password (decryption with GPG)
            if (mapping[$"{CONFIG_PREFIX}{SMTP_PASSWORD}"].StartsWith("gpg --decrypt"))
            {
                smtpConfig.Password = "*********";
            }
            return smtpConfig;
        }

        /// <summary>
        /// Lists the 15 address and permission keys for one Ethernet port, each a base number plus
        /// ETH_OFFSET[eth]. For eth 1 this gives PA201, PA211, PA202, PA203, then PA212 through
        /// PA222. For eth 2 the same run starts at PA251 and ends at PA272, followed by PA300.
        /// </summary>
        public static List<string> EthernetConfigCommands(int eth)
        {
            int offset = ETH_OFFSET[eth];
            List<string> ethernetConfigCommands = new List<string>
            {
                $"{CONFIG_PREFIX}{ETH_IP_V4 + offset}",
                $"{CONFIG_PREFIX}{ETH_PORT + offset}",
                $"{CONFIG_PREFIX}{ETH_SUBNET + offset}",
                $"{CONFIG_PREFIX}{ETH_GATEWAY + offset}",
                $"{CONFIG_PREFIX}{PERM_PA + offset}",
                $"{CONFIG_PREFIX}{PERM_TA + offset}",
                $"{CONFIG_PREFIX}{PERM_VA + offset}",
                $"{CONFIG_PREFIX}{PERM_DI + offset}",
                $"{CONFIG_PREFIX}{PERM_DO + offset}",
                $"{CONFIG_PREFIX}{PERM_AI + offset}",
                $"{CONFIG_PREFIX}{PERM_AO + offset}",
                $"{CONFIG_PREFIX}{PERM_EV + offset}",
                $"{CONFIG_PREFIX}{PERM_DL + offset}",
                $"{CONFIG_PREFIX}{PERM_FE + offset}",
                $"{CONFIG_PREFIX}{PERM_SC + offset}",
            };
            // only Ethernet 2 has routing option!
            if (eth == 2)
            {
                // The routing key is not shifted by the offset, so it stays PA300 whatever the
                // port.
                ethernetConfigCommands.Add($"{CONFIG_PREFIX}{ETH2_IS_ROUTING}");
            }

            return ethernetConfigCommands;
        }

        /// <summary>
        /// Reads one port's settings from a dictionary filled for the keys of
        /// EthernetConfigCommands with the same eth. A different eth looks up other numbers and
        /// throws for keys that were never fetched.
        /// </summary>
        public EthernetConfig ToEthernetConfig(Dictionary<string, string> mapping, int eth)
        {
            EthernetConfig ethernetConfig = new EthernetConfig();
            int offset = ETH_OFFSET[eth];
            ethernetConfig.EthPortNumber = eth;
            ethernetConfig.IPv4 = mapping[$"{CONFIG_PREFIX}{ETH_IP_V4 + offset}"];
            ethernetConfig.TcpPort = int.Parse(mapping[$"{CONFIG_PREFIX}{ETH_PORT + offset}"]);
            // Interpolation turns a null value into an empty string, so Subnet and Gateway are
            // never null after these lines.
            ethernetConfig.Subnet = $"{mapping[$"{CONFIG_PREFIX}{ETH_SUBNET + offset}"]}";
            ethernetConfig.Gateway = $"{mapping[$"{CONFIG_PREFIX}{ETH_GATEWAY + offset}"]}";

            // The routing key is only requested for port 2, so for ports 0 and 1 the dictionary
            // normally lacks it and Routing is set to true. When the key is present, only "1"
            // means true.
            if (mapping.ContainsKey($"{CONFIG_PREFIX}{ETH2_IS_ROUTING}"))
            {
                ethernetConfig.Routing = mapping[$"{CONFIG_PREFIX}{ETH2_IS_ROUTING}"] == "1";
            }
            else
            {
                ethernetConfig.Routing = true;
            }

            PermissionConfig permissions = new PermissionConfig();
            permissions.PA = int.Parse(mapping[$"{CONFIG_PREFIX}{PERM_PA + offset}"]);
            // Two property names differ from their constants: the PERM_TA value goes to TP here,
            // and further down PERM_FE goes to FC.
            permissions.TP = int.Parse(mapping[$"{CONFIG_PREFIX}{PERM_TA + offset}"]);
            permissions.VA = int.Parse(mapping[$"{CONFIG_PREFIX}{PERM_VA + offset}"]);
            permissions.DI = int.Parse(mapping[$"{CONFIG_PREFIX}{PERM_DI + offset}"]);
            permissions.DO = int.Parse(mapping[$"{CONFIG_PREFIX}{PERM_DO + offset}"]);
            permissions.AI = int.Parse(mapping[$"{CONFIG_PREFIX}{PERM_AI + offset}"]);
            permissions.AO = int.Parse(mapping[$"{CONFIG_PREFIX}{PERM_AO + offset}"]);
            permissions.EV = int.Parse(mapping[$"{CONFIG_PREFIX}{PERM_EV + offset}"]);
            permissions.DL = int.Parse(mapping[$"{CONFIG_PREFIX}{PERM_DL + offset}"]);
            permissions.FC = int.Parse(mapping[$"{CONFIG_PREFIX}{PERM_FE + offset}"]);
            permissions.SC = int.Parse(mapping[$"{CONFIG_PREFIX}{PERM_SC + offset}"]);
            ethernetConfig.PermissionConfig = permissions;
            return ethernetConfig;
        }

        /// <summary>
        /// Returns the keys for the subject parameter PA140 and the language PA5. ToEMailConfig
        /// reads neither of them; it takes the subject key number as its languageCoordinates
        /// argument instead.
        /// </summary>
        public static List<string> EMailCoordinatesCommands()
        {
            return new List<string>() {
                $"{CONFIG_PREFIX}{MAIL_SUBJECT}",
                $"{CONFIG_PREFIX}{LANGUAGE}",
            };
        }

        /// <summary>
        /// Sender and recipient keys plus a "TP" text key numbered by languageCoordinates, e.g. an
        /// argument of 200 gives "TP200". ToEMailConfig must get the same number to find that
        /// entry.
        /// </summary>
        public static List<string> EMailConfigCommands(int languageCoordinates)
        {
            return new List<string>() {
                $"{CONFIG_PREFIX}{MAIL_FROM}",
                $"{CONFIG_PREFIX}{MAIL_TO}",
                $"{MAIL_PREFIX}{languageCoordinates}",
            };
        }

        public EMailConfig ToEMailConfig(Dictionary<string, string> mapping, int languageCoordinates)
        {
            return new EMailConfig()
            {
                From = mapping[$"{CONFIG_PREFIX}{MAIL_FROM}"],
                To = mapping[$"{CONFIG_PREFIX}{MAIL_TO}"],
                Subject = mapping[$"{MAIL_PREFIX}{languageCoordinates}"],
            };
        }

        public static List<string> NTPConfigCommands()
        {
            return new List<string>() {
                $"{CONFIG_PREFIX}{NTP_SERVER}",
                $"{CONFIG_PREFIX}{NTP_PORT}",
            };
        }

        /// <summary>
        /// A negative port marks NTP as disabled, while port 0 and above count as enabled. The
        /// parsed port is kept in both cases.
        /// </summary>
        public NTPConfig ToNTPConfig(Dictionary<string, string> mapping)
        {
            int port = int.Parse(mapping[$"{CONFIG_PREFIX}{NTP_PORT}"]);
            return new NTPConfig()
            {
                Enabled = port >= 0,
                Server = mapping[$"{CONFIG_PREFIX}{NTP_SERVER}"],
                Port = port
            };
        }
    }
}
