/*
 * Entry point. It enforces a single instance with a named mutex, configures log4net and
 * thread-pool limits, starts LiveBeat, installs a touch message filter and runs MainForm. An
 * exception escaping the message loop is logged and shown on a critical-error screen offering
 * shutdown and reset actions. The main thread then keeps pumping messages until the shutdown app
 * has launched. The filter drops double-click messages and treats each left-button-up as a touch.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using OpenNETCF.Windows.Forms;
using OpenNETCF.Threading;
using System.Runtime.InteropServices;
using Logging;
using Microsoft.WindowsCE.Forms;
using Configuration;
using System.IO;

namespace TM1
{
    static class Program
    {
        private static readonly Logger Log = LogManager.GetLogger(typeof(Program));
        [DllImport("coredll.dll")]
        private static extern uint GetMessagePos();

        // MTA needed for HTTP connection pool
        [MTAThread]
        static void Main(string[] args)
        {
            // Only one instance rules
            bool createdNew;
            // If another instance already holds the mutex, this process exits at once without
            // logging.
            NamedMutex namedMutex = new NamedMutex(true, "TM1_App_Mutex", out createdNew);
            if (!createdNew)
            {
                return;
            }

            // Logging init
            InitLog4Net();
            Log.Debug("------------------------------------------------------------------------------------------------");

            // This handler only logs and cannot stop the runtime from terminating.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            
            int workerThreads;
            int completionPortThreads;
            ThreadPool.GetMaxThreads(out workerThreads, out completionPortThreads);
            Log.Debug(String.Format("Max threads in threadpool: {0} worker, {1} I/O", workerThreads, completionPortThreads));

            // Caps the pool at 45 worker and 500 I/O threads; the limits are logged before and
            // after so the change is visible.
            ThreadPool.SetMaxThreads(45, 500);
            ThreadPool.GetMaxThreads(out workerThreads, out completionPortThreads);
            Log.Debug(String.Format("Max threads in threadpool: {0} worker, {1} I/O", workerThreads, completionPortThreads));


            // Started before the form, and shut down only when Run returns normally.
            TM1.LiveBeat.Start(30000);

            var msgFilter = new TouchMessageFilter();
            try
            {
                OpenNETCF.Windows.Forms.Application2.AddMessageFilter(msgFilter);
                OpenNETCF.Windows.Forms.Application2.Run(new MainForm(args));
                LiveBeat.Shutdown();

                // Keeps the mutex object reachable until the message loop ends, so it cannot be
                // collected during the run.
                GC.KeepAlive(namedMutex);
            }
            catch (Exception ex)
            {
                Log.LogCriticalError("Critical uncaught exception:" + ex.Message, ex);

                // Both lookups catch their own exceptions, because configuration or run time may
                // not be initialised when the crash happened.
                Guid? driverId = GetDriverId();
                string appVersion = GetVersion();

                // The countdown uses the configured idle value when the app is idle, and 7
                // otherwise.
                CriticalError.Show(new
                    CriticalError.CriticalErrorInfo
                    {
                        Countdown = TM1.State.AppState.IsIdle ? Configuration.Application.GetApplication().SettingMandatoryInt(CS.CriticalErrorCountDownIdle) : 7,
                        ShutdownAction = () =>  global::Controllers.Business.PowerProcessHelper.ShowPowerFailShutdown("Critical error"),
                        ResetAction = () => global::Controllers.Business.PowerProcessHelper.ShowPowerFailReset("Critical error", global::Controllers.PowerFailScreenActionKind.ExitAppWithAutoRestart),
                        Reason = "Unfortunately an error has occurred. Please report this to Evrevex.  Apologies for the inconvenience.",
                        ErrorMessage = ex.Message,
                        FromMainThread = true,
                        DriverId = driverId,
                        AppVersion = appVersion
                    });


                // Busy-waits with DoEvents so the error screen stays responsive; Main returns once
                // the shutdown app has launched.
                while (!Evrevex.SystemInit.Helper.HasLaunchedShutdownApp)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Returns '?' if the run time version cannot be read.
        /// </summary>
        private static string GetVersion()
        {
            try
            {
                return TM1.Configuration.RunTime.GetRunTime().Version;
            }
            catch(Exception )
            {
                return "?";
            }
        }

        /// <summary>
        /// Non-Exception objects are ignored, and any failure while logging is swallowed because
        /// the process may be terminating.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = e.ExceptionObject as Exception;
                if (ex == null)
                    return;

                Log.LogCriticalError("Root unhandled exception, CLR terminating:"+e.IsTerminating, ex);
            }
            catch
            {
                // do nothing - nothing to be done
            }
        }

        /// <summary>
        /// Returns null both when no driver is set and when the run time cannot be read.
        /// </summary>
        private static Guid? GetDriverId()
        {
            try
            {
                return TM1.Configuration.RunTime.GetRunTime().Driver == null
                                             ? (Guid?)null
                                             : TM1.Configuration.RunTime.GetRunTime().Driver.ID;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses Configs\&lt;exe name&gt;.config beside the executable only if its text mentions
        /// Log4NetConfigurationSectionHandler. Otherwise log4net's default application
        /// configuration is used. QuietMode suppresses log4net's internal diagnostics.
        /// </summary>
        private static void InitLog4Net()
        {
            string codebase = Assembly.GetExecutingAssembly().GetName().CodeBase;
            string appPath = Path.GetDirectoryName(new Uri(codebase).LocalPath);
            string configFolder = Path.Combine(appPath, "Configs");
            string log4netconfigfile = Path.Combine(configFolder, SharedConfiguration.Constants.AppExeNameTm1 + ".config");
            bool isOurConfigFile = false;
            if (File.Exists(log4netconfigfile))
            {
                try
                {
                    using (var sr = File.OpenText(log4netconfigfile))
                    {
                        if (sr.ReadToEnd().Contains("Log4NetConfigurationSectionHandler"))
                        {
                            isOurConfigFile = true;
                        }
                    }
                }
                catch { /* not much we can do */}
            }

            if (isOurConfigFile)
            {
                log4net.Config.XmlConfigurator.Configure(new FileInfo(log4netconfigfile));
            }
            else
            {
                log4net.Config.XmlConfigurator.Configure();
            }
            log4net.Util.LogLog.QuietMode = true;
        }

        /// <summary>
        /// Pre-filters every message in the run loop; returning true discards the message and false
        /// lets it through.
        /// </summary>
        private class TouchMessageFilter : OpenNETCF.Windows.Forms.IMessageFilter
        {
            public bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m)
            {
                try
                {
                    {
                        if (MainForm.LogTaps)
                        {
                            if (m.Msg == 513) // 201 LBUTTONDOWN
                            {
                                // GetMessagePos packs x in the low 16 bits and y in the high 16
                                // bits as signed values; for example 0x00A00050 gives x 80 and y
                                // 160.
                                uint pos = Program.GetMessagePos();
                                short lo = (short)(pos & 0xFFFF);
                                short hi = (short)(pos >> 16);

                                Log.Debug("================ DOWN " + lo + " " + hi);
                            }
                            if (m.Msg == 515) // 203 LBUTTONDBLCLK
                            {
                                Log.Debug("================ DBLCLICK");
                            }

                            if (m.Msg == 514) // 202 LBUTTONUP
                            {
                                uint pos = Program.GetMessagePos();
                                short lo = (short)(pos & 0xFFFF);
                                short hi = (short)(pos >> 16);

                                Log.Debug("================ UP " + lo + " " + hi);
                            }
                        }

                        // https://social.msdn.microsoft.com/Forums/windowsapps/en-US/c9a541b3-ce2b-45d9-bda7-2859524b482e/windows-phone-touching-on-screen-button-acts-like-a-long-press-click?forum=wpdevelop

                        // touch -> Down + Dblclick, Touch+hold is LabelEdit (left down followed by right down) TOO - disable this by filtering out LbuttonDblClick events
                        if (m.Msg == 515) // WM_LBUTTONDBLCLK
                            return true;

                        // Each left-button-up counts as a touch and is still passed on to the
                        // control.
                        if (m.Msg == 514)
                        {
                            global::Controllers.Business.ProcessHelper.ProcessTouchEvent();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                // Every message except the double-click falls through to here and is delivered,
                // including after a logged exception.
                return false;
            }
        }
    }
}
