/*
 * Starts the shutdown app, logs the last shutdown kind from the key/value store, and passes the
 * ActiveSync switch to Terminal.
 */
using System;
using System.Diagnostics;
using System.IO;
using Logging;
using Platform;

namespace Evrevex.SystemInit
{
    public static class Helper
    {
        private static readonly Logger Log = LogManager.GetLogger(typeof(Helper));

        public static bool HasLaunchedShutdownApp { get; private set; }

        /// <summary>
        /// Starts the shutdown app beside TM1.exe with the request: "shutdown" or "restart".
        /// </summary>
        public static void LaunchShutdownApp(string request)
        {
            Log.Info("Launching shutdown app: " + request);
            // UseShellExecute false starts the file directly, with the request as its only
            // argument; if Process.Start throws, HasLaunchedShutdownApp stays false.
            Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shutdownapp"), request) { UseShellExecute = false });
            HasLaunchedShutdownApp = true;
        }

        public static void LogShutdownReason()
        {
            // Needs KeyValueStore.Init first; a missing entry logs an empty kind.
            Log.Info("Last shutdown kind: " + KeyValueStore.GetString("LastShutdownKind"));
        }

        public static void CorrectSystemAppEvents(bool enabled)
        {
            Terminal.SetActiveSync(enabled);
        }
    }
}
