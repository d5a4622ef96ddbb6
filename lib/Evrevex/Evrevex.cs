/*
 * Reads start-up overrides, keeps persisted key/value pairs, detects a maintenance boot marker and
 * reads the device id from the registry. The store file and the marker both sit under
 * FolderHelper.StorageRoot, so the storage root must be set before KeyValueStore.Init and
 * HasBootedForMaintenance are called. Overrides are read from disk again on every call; the store
 * reads its file only at Init.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Logging;
using Microsoft.Win32;
using Utilities;

namespace Evrevex
{
    public enum KvsPersistence { None, File }

    /// <summary>
    /// The overrides of Overrides.txt beside TM1.exe, a Name=Value line each.
    /// </summary>
    public static class OverrideHelper
    {
        public const string CeLogFlushEnabled = "CeLogFlushEnabled";
        public const string CeLogFlushEnabledHH = "CeLogFlushEnabledHH";
        public const string CeLogFlushEnabledV2 = "CeLogFlushEnabledV2";
        public const string CeLogFlushZone = "CeLogFlushZone";
        public const string EnableUsbPortClient = "EnableUsbPortClient";
        public const string ExtendedLoggingKvOps = "ExtendedLoggingKvOps";
        public const string LogScreenTaps = "LogScreenTaps";
        public const string LogToDbgOut = "LogToDbgOut";
        public const string StorageRoot = "StorageRoot";

        /// <summary>
        /// The override's value, or null when it is absent.
        /// </summary>
        public static string GetOverride(string name)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Overrides.txt");
            if (!File.Exists(path))
                return null;
            // The '=' in the prefix keeps names that start alike apart: for a line
            // CeLogFlushEnabledHH=1, GetOverride("CeLogFlushEnabled") does not match. The first
            // matching line wins, and its value is trimmed.
            return File.ReadAllLines(path).Where(line => line.StartsWith(name + "=")).Select(line => line.Substring(name.Length + 1).Trim()).FirstOrDefault();
        }

        public static bool GetOverrideBool(string name)
        {
            string value = GetOverride(name);
            // Only 1, or true in any case, counts as true; an absent override, 0, yes or any other
            // text is false.
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Values that outlive a run: with File persistence a key=value text file in the storage root,
    /// rewritten on each set; with None only in memory.
    /// </summary>
    public static class KeyValueStore
    {
        private static readonly Logger Log = LogManager.GetLogger(typeof(KeyValueStore));
        /// <summary>
        /// Every method locks on this dictionary, so Init, SetString and GetString from several
        /// threads don't interleave.
        /// </summary>
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        private static string _file;
        private static bool _extendedLogging;

        public static void Init(bool loadStored, KvsPersistence persistence, string fileName, bool extendedLogging)
        {
            lock (Values)
            {
                Values.Clear();
                _extendedLogging = extendedLogging;
                // With None, _file stays null and SetString never writes, so values last only for
                // this process.
                _file = persistence == KvsPersistence.File ? Path.Combine(FolderHelper.StorageRoot, fileName) : null;
                if (loadStored && _file != null && File.Exists(_file))
                {
                    // Each line splits at its first '=', so a value may hold '='. Lines without
                    // '=' are skipped, and a later line with the same key wins.
                    foreach (string[] pair in File.ReadAllLines(_file).Select(line => line.Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2))
                        Values[pair[0]] = pair[1];
                }
                if (_extendedLogging)
                    Log.Debug("KVS init " + persistence + " " + _file + ": " + Values.Count + " values");
            }
        }

        public static void SetString(string key, string value)
        {
            lock (Values)
            {
                Values[key] = value;
                if (_file != null)
                    File.WriteAllLines(_file, Values.Select(pair => pair.Key + "=" + pair.Value).ToArray());
                if (_extendedLogging)
                    Log.Debug("KVS set " + key + "=" + value);
            }
        }

        public static string GetString(string key)
        {
            lock (Values)
            {
                string value;
                Values.TryGetValue(key, out value);
                if (_extendedLogging)
                    Log.Debug("KVS get " + key + "=" + value);
                // A missing key gives null.
                return value;
            }
        }
    }

    public static class MaintenanceBoot
    {
        public static bool HasBootedForMaintenance()
        {
            // A file named MaintenanceBoot in the storage root marks the boot; its contents are
            // not read.
            return File.Exists(Path.Combine(FolderHelper.StorageRoot, "MaintenanceBoot"));
        }
    }

    public static class DeviceKeyHelper
    {
        /// <summary>
        /// The id the background app leaves in the registry, else Guid.Empty.
        /// </summary>
        public static Guid GetDeviceId()
        {
            object deviceId = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Evrevex", "DeviceId", null);
            // A stored value that isn't in a Guid format makes the Guid constructor throw
            // FormatException.
            return deviceId == null ? Guid.Empty : new Guid(deviceId.ToString());
        }
    }
}
