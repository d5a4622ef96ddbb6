/*
 * Finds out the terminal's hardware, stores it under a registry key and reads it back.
 * SniffAndPersist and GetFromRegistry share Read, which fills an HwInfo by property name from a
 * lookup, so the registry values are named after HwInfo's properties. DeviceHelper keeps the
 * chosen HwInfo, and I2C opens the bus for a board.
 */
using System;
using System.Reflection;
using Interfaces.Device;
using Microsoft.Win32;
using Platform;

namespace Hardware
{
    public static class Sniffer
    {
        private const string RegistryPath = @"Software\Evrevex\HwInfo";

        /// <summary>
        /// Describes the hardware from the terminal and persists it in the registry, a value a
        /// property.
        /// </summary>
        public static HwInfo SniffAndPersist()
        {
            var description = Terminal.Describe();
            HwInfo info = Read(name => description.ContainsKey(name) ? description[name] : null);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryPath))
            {
                foreach (PropertyInfo property in typeof(HwInfo).GetProperties())
                    key.SetValue(property.Name, property.GetValue(info, null).ToString());
            }
            return info;
        }

        /// <summary>
        /// The persisted hardware; what is missing is Unknown or false.
        /// </summary>
        public static HwInfo GetFromRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath))
            {
                // With the subkey missing, key is null and every property keeps its default.
                return Read(name => key == null ? null : key.GetValue(name));
            }
        }

        private static HwInfo Read(Func<string, object> valueOf)
        {
            var info = new HwInfo();
            foreach (PropertyInfo property in typeof(HwInfo).GetProperties())
            {
                object value = valueOf(property.Name);
                if (value != null)
                    property.SetValue(info, property.PropertyType.IsEnum
                                                ? Enum.Parse(property.PropertyType, value.ToString(), true)
                                                : Convert.ChangeType(value, property.PropertyType), null);
            }
            return info;
        }
    }

    public static class DeviceHelper
    {
        /// <summary>
        /// Null until SetInfo is called.
        /// </summary>
        public static HwInfo Info { get; private set; }

        public static void SetInfo(HwInfo info)
        {
            Info = info;
        }
    }

    public static class I2C
    {
        public static void Init(CpuBoardKind board)
        {
            Terminal.OpenI2C(board.ToString());
        }
    }
}
