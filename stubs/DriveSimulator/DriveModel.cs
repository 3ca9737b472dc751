// Part of the drive simulator, which stands in for the servo drive with its safety module (a device).
// This file holds the simulator's whole state: the drive registers and servo-on, the module's firmware
// version, model name, serial number, passwords and login level, and per safety MCU the parameter images
// and the alarms. Every access goes through DriveServer, which holds Sync.
using System;
using System.Collections.Generic;
using System.IO;

namespace DriveSimulator
{
    /// <summary>
    /// The drive's Modbus map and forward target (shared with the configurator's DeviceCOMM, which keeps
    /// its own copy of these numbers). Drive parameter Pg.nnn is register (g &lt;&lt; 8) + nnn.
    /// </summary>
    public static class DriveMap
    {
        public const int REG_DRIVE_ALARM = 0x0001;      // P0.001: drive alarm code, 0 = none
        public const int REG_P1_100 = 0x0164;           // P1.100: safety card setting, X = lowest hex digit
        public const int REG_STATION_ID = 0x0300;       // P3.000: the drive's Modbus station id

        public const byte FC_READ_HOLDING_REGISTERS = 0x03;
        public const byte FWD_FUNCTION_CODE = 0x64;     // forward a safety frame to the module
        public const byte FWD_ADDR_TYPE = 0x01;         // target type: option module
        public const byte FWD_ADDR = 0x01;              // target address: the safety module
        public const byte STATION_WILDCARD = 0xFF;      // the drive answers this unit id whatever its station

        public const byte EXC_ILLEGAL_FUNCTION = 0x01;
        public const byte EXC_ILLEGAL_ADDRESS = 0x02;
        public const byte EXC_ILLEGAL_VALUE = 0x03;
    }

    /// <summary>Images of one safety MCU, keyed by group address (0x3000 + 0x20 * g).</summary>
    public class McuState
    {
        /// <summary>Committed images, what a read returns. Created from the factory images (else zeros) on first use.</summary>
        public readonly Dictionary<int, uint[]> Saved = new Dictionary<int, uint[]>();
        private readonly Dictionary<int, uint[]> defaults;

        /// <summary>Downloaded images waiting for a saving request (accept commits, cancel drops).</summary>
        public readonly Dictionary<int, uint[]> Pending = new Dictionary<int, uint[]>();

        /// <summary>Current alarm code (0 = none) and the five last alarms, newest first.</summary>
        public uint AlarmCurrent;
        public readonly uint[] AlarmHistory = new uint[5];

        /// <summary>Makes code the current alarm and enters it at the top of the history.</summary>
        public void RaiseAlarm(uint code)
        {
            AlarmCurrent = code;
            System.Array.Copy(AlarmHistory, 0, AlarmHistory, 1, AlarmHistory.Length - 1);
            AlarmHistory[0] = code;
        }

        public McuState(Dictionary<int, uint[]> defaults)
        {
            this.defaults = defaults;
        }

        public uint[] GetSaved(int groupAddress)
        {
            uint[] image;
            if (!Saved.TryGetValue(groupAddress, out image))
            {
                uint[] factory;
                image = defaults.TryGetValue(groupAddress, out factory) ? (uint[])factory.Clone() : new uint[16];
                Saved[groupAddress] = image;
            }
            return image;
        }
    }

    /// <summary>State of the simulated drive and its safety module.</summary>
    public class DriveModel
    {
        public readonly object Sync = new object();

        // Drive
        public int Station = 1;
        public int P1_100 = 0x0001;                     // X digit 1: IO type safety module
        public int DriveAlarm = 0;

        public bool ServoOn;                            // downloads answer exception 9, resets exception 98

        // Safety module
        public uint FirmwareVersion = 0x1001;           // names the model data folder V1001
        public string ModelName = "ACS3-SF0301";        // hidden group GENERAL
        public string SerialNumber = "SF03010000001";   // hidden group SERIAL_NO
        public readonly string[] Passwords = new string[3];   // levels 1..3, null = not set
        public int AuthorityLevel;                      // level of the last login, 0 = none
        public readonly McuState[] Mcu;                 // [0] MCU A, [1] MCU B

        /// <summary>Factory images of the safety and FSoE groups: the model's default values and their group checksum.</summary>
        private readonly Dictionary<int, uint[]> defaults = new Dictionary<int, uint[]>();

        /// <summary>A module as it leaves the factory, with the defaults of the Config.pcf beside the program.</summary>
        public DriveModel()
        {
            Mcu = new McuState[] { new McuState(defaults), new McuState(defaults) };
            LoadDefaults(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.pcf"));
        }

        /// <summary>
        /// Reads a model's Config.pcf: in its sections [Config_P..] (safety groups) and [Config_O..] (FSoE
        /// groups) each item gives its group "(5)", slot "(6)" and default value "(10)".
        /// </summary>
        private void LoadDefaults(string configFile)
        {
            string section = "";
            foreach (string line in File.ReadAllLines(configFile))
            {
                if (line.StartsWith("[")) section = line;
                else if ((section.StartsWith("[Config_P") || section.StartsWith("[Config_O")) && line.Contains("(10)"))
                {
                    int group = SafetyModule.GROUP_BASE + 0x20 * (int)Field(line, 5);
                    uint[] image;
                    if (!defaults.TryGetValue(group, out image)) defaults[group] = image = new uint[16];
                    image[Field(line, 6)] = (uint)Field(line, 10);
                }
            }
            foreach (uint[] image in defaults.Values) image[15] = SafetyModule.ImageChecksum(image);
        }

        /// <summary>The number between the markers "(n)" and "(n+1)" of a Config.pcf item.</summary>
        private static long Field(string line, int n)
        {
            int start = line.IndexOf("(" + n + ")") + n.ToString().Length + 2;
            return long.Parse(line.Substring(start, line.IndexOf("(" + (n + 1) + ")") - start));
        }

        /// <summary>Value of a drive holding register; false for an address the drive does not have.</summary>
        public bool ReadRegister(int address, out ushort value)
        {
            switch (address)
            {
                case DriveMap.REG_DRIVE_ALARM: value = (ushort)DriveAlarm; return true;
                case DriveMap.REG_P1_100: value = (ushort)P1_100; return true;
                case DriveMap.REG_STATION_ID: value = (ushort)Station; return true;
            }
            value = 0;
            return false;
        }
    }
}
