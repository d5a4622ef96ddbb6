/*
 * Sends a live beat to the watchdog from a System.Threading timer on a thread-pool thread. The
 * first beat comes one period after Start, then one every period. Start must run before Shutdown.
 */
using System;
using System.Threading;
using Evrevex.InterApp;
using Logging;

namespace TM1
{
    /// <summary>
    /// Tells the watchdog every period that TM1 lives.
    /// </summary>
    public static class LiveBeat
    {
        private static readonly Logger Log = LogManager.GetLogger(typeof(LiveBeat));
        private static Timer _timer;

        public static bool ExtendedLog;

        public static void Start(int periodMs)
        {
            _timer = new Timer(Beat, null, periodMs, periodMs);
        }

        public static void Shutdown()
        {
            _timer.Dispose();
        }

        private static void Beat(object state)
        {
            // A failed send is only logged, so the exception does not escape the timer thread and
            // the next period tries again.
            try
            {
                InterAppCommsHelper.FromTm1Writer.SendLiveBeat();
                if (ExtendedLog)
                    Log.Debug("Live beat sent");
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
