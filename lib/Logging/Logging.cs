/*
 * Wraps log4net loggers so that each message, after going to log4net, can also be passed to one
 * process-wide hook. LogManager creates the wrappers and holds the hook; every Logger method
 * funnels through Write with its log4net level.
 */
using System;
using log4net;

namespace Logging
{
    public static class LogManager
    {
        internal static Action<string> Hook;

        public static Logger GetLogger(Type type)
        {
            return new Logger(log4net.LogManager.GetLogger(type));
        }

        public static Logger GetLogger(string name)
        {
            return new Logger(log4net.LogManager.GetLogger(name));
        }

        /// <summary>
        /// Every message logged after this call is handed to the hook too.
        /// </summary>
        public static void SetHook(Action<string> hook)
        {
            // Replaces any earlier hook; null stops forwarding.
            Hook = hook;
        }
    }

    public class Logger
    {
        private readonly ILog _log;

        internal Logger(ILog log)
        {
            _log = log;
        }

        public void Debug(string message)
        {
            Write(_log.Debug, message, null);
        }

        public void Info(string message)
        {
            Write(_log.Info, message, null);
        }

        public void Warn(string message)
        {
            Write(_log.Warn, message, null);
        }

        public void Error(string message)
        {
            Write(_log.Error, message, null);
        }

        public void Error(Exception ex)
        {
            // Logs the exception's message as the text, with the exception attached.
            Write(_log.Error, ex.Message, ex);
        }

        public void Error(string message, Exception ex)
        {
            Write(_log.Error, message, ex);
        }

        public void LogCriticalError(string message, Exception ex)
        {
            Write(_log.Fatal, message, ex);
        }

        private static void Write(Action<object, Exception> log, string message, Exception ex)
        {
            log(message, ex);
            // The hook is read once into a local, so a SetHook between the check and the call
            // can't make the call on null.
            Action<string> hook = LogManager.Hook;
            if (hook != null)
                hook(ex == null ? message : message + Environment.NewLine + ex);
        }
    }
}
