/*
 * Small helpers used across the app: string and number formatting, registry writes, the storage
 * root, USB client switching, the process id, a clock check, property listing and guarded
 * thread-pool work. FolderHelper's root starts as the app's base directory and is read by the
 * key/value store and the maintenance check.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Logging;
using Microsoft.Win32;
using Platform;

namespace Utilities
{
    public static class StringUtils
    {
        public static string MoneySymbol;

        /// <summary>
        /// "key=value, ..." sorted by key.
        /// </summary>
        public static string HashtableToString(Hashtable table)
        {
            // Keys are sorted ordinally by their text: {b=2, a=1} gives "a=1, b=2", and an empty
            // table gives an empty string.
            return string.Join(", ", table.Keys.Cast<object>().OrderBy(key => key.ToString(), StringComparer.Ordinal).Select(key => key + "=" + table[key]));
        }

        /// <summary>
        /// A decimal int, or a hex one that starts with 0x.
        /// </summary>
        public static int Parse(string value)
        {
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.Parse(value.Substring(2), NumberStyles.HexNumber);
            // Without the prefix, "42" gives 42 and "1F" throws.
            return int.Parse(value);
        }
    }

    public static class RegistryUtils
    {
        public static void SetHklm(string path, string name, object value, RegistryValueKind kind)
        {
            // CreateSubKey opens the key, first creating it and any missing parents.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue(name, value, kind);
            }
        }
    }

    public static class FolderHelper
    {
        private static string _storageRoot = AppDomain.CurrentDomain.BaseDirectory;

        public static string StorageRoot
        {
            get { return _storageRoot; }
        }

        public static void SetStorageRoot(string storageRoot)
        {
            // Must be called before KeyValueStore.Init, since Init builds its file path from the
            // root at that moment.
            _storageRoot = storageRoot;
        }
    }

    public static class UsbUtils
    {
        public static void EnableUsbPortClient(bool ce6)
        {
            Terminal.SetUsbClient(true, ce6);
        }

        public static void DisableUsbPortClient(bool ce6)
        {
            Terminal.SetUsbClient(false, ce6);
        }
    }

    public static class MemoryHelper
    {
        public static int GetApplicationPid()
        {
            return Process.GetCurrentProcess().Id;
        }
    }

    public static class DateTimeHelper
    {
        /// <summary>
        /// The clock is not before TM1.exe was built.
        /// </summary>
        public static bool IsRtcReasonable()
        {
            // Compares local now to the write time of the file of the assembly that holds this
            // class; a clock reset to an earlier date gives false.
            return DateTime.Now >= File.GetLastWriteTime(typeof(DateTimeHelper).Assembly.Location);
        }
    }
}

namespace Utilities.Reflection
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// "Name: value", a line a property.
        /// </summary>
        public static string GetHumanReadablePropertyList(object value)
        {
            // Covers public instance properties only; a null value prints as nothing after the
            // colon.
            return string.Join(Environment.NewLine, value.GetType().GetProperties().Select(property => property.Name + ": " + property.GetValue(value, null)));
        }
    }
}

namespace Utilities.Threading
{
    public static class ThreadPoolProcessor
    {
        private static readonly Logger Log = LogManager.GetLogger(typeof(ThreadPoolProcessor));

        /// <summary>
        /// Runs the callback on the thread pool, and logs what it throws.
        /// </summary>
        public static void QueueUserWorkItem(WaitCallback callback, object state)
        {
            ThreadPool.QueueUserWorkItem(s =>
                {
                    try
                    {
                        // Without this catch, an exception escaping a thread pool callback would
                        // end the process; here it is logged and only the work item ends.
                        callback(s);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }, state);
        }
    }
}
