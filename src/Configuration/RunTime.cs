/*
 * Holds run-wide state in a single RunTime created by InitRuntimeAndConfig: the version, the
 * modes, the driver and access to the settings. GetRunTime returns null before that call.
 * SessionStatsInMemory gives a session an ID.
 */
using System;
using TM1.Interfaces.Session;

namespace TM1.Configuration
{
    public class RunTime
    {
        private static RunTime _runTime;

        public string Version { get; set; }
        public bool ProductionMode { get; set; }
        public bool RtcBadAtStartup { get; set; }

        /// <summary>
        /// The signed on driver; null until one signs on.
        /// </summary>
        public global::Business.Driver Driver { get; set; }

        public Application ApplicationData
        {
            get { return Application.GetApplication(); }
        }

        public static RunTime GetRunTime()
        {
            return _runTime;
        }

        public static void InitRuntimeAndConfig(string appName)
        {
            _runTime = new RunTime { Version = typeof(RunTime).Assembly.GetName().Version.ToString() };
            Application.ConfigName = appName;
            // Loads Configs/<appName>.config now, so InitError is set early if the load fails.
            Application.GetApplication();
        }
    }

    public class SessionStatsInMemory : ISessionStats
    {
        public SessionStatsInMemory(Guid deviceId, Guid id, DateTime started)
        {
            ID = id;
        }

        public Guid ID { get; private set; }
    }
}
