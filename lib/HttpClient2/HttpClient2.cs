/*
 * Static hooks through which the HTTP client logs, signals connection results and learns the
 * upload streaming threshold.
 */
using System;

namespace HttpClient2
{
    public static class Logger
    {
        public static Action<string> DebugAction;
        public static Action<string> InfoAction;
        public static bool ExtendedLogging;
    }

    public static class NetworkUtils
    {
        public static Action<bool, int> SignalConnectionResultDelegate;
        public static int StreamUploadsBiggerThan;
    }
}
