/*
 * Hosts the application's full-screen form, whose Load handler runs an ordered startup and then
 * hands the form to the screen factory to show the splash screen. The startup loads hardware info,
 * configuration, HTTP and logging hooks, device registry changes, the key-value store, and
 * backlight and control colour defaults. Hardware info is loaded and possibly overridden before
 * DeviceHelper.SetInfo, because later steps such as the button mode, I2C init and backlight level
 * read DeviceHelper.Info. Inter-app messages from the SD reader channel are either acted on
 * directly on the raising thread or marshalled to the form's thread with BeginInvoke. The
 * registry, process and message helpers catch and log their own failures, so one failing step does
 * not stop startup.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using CodeScales.Http;
using Configuration;
using Controllers.Business;
using Hardware;
using HttpClient2;
using Interfaces.Device;
using Logging;
using Microsoft.Win32;
using TM1.Controllers;
using TM1.Controls;
using TM1.Device;
using TM1.Interfaces;
using TM1.Interfaces.Session;
using TM1.Properties;
using Evrevex;
using Evrevex.InterApp;
using Evrevex.SystemInit;
using TM1.Factories;
using System.Runtime.InteropServices;
using Utilities;
using Utilities.Threading;
using Desktop = TM1.Device.Desktop;
using Logger = Logging.Logger;
using Application = TM1.Configuration.Application;
using RunTime = TM1.Configuration.RunTime;
using Configs = Configuration.CS;

namespace TM1
{
    /// <summary>
    /// Main window passed to Application2.Run by Program; it implements IMessage with an empty
    /// Message method.
    /// </summary>
    public class MainForm : Form, IMessage
    {
        /// <summary>
        /// Command-line arguments from Main, searched by GetArg.
        /// </summary>
        private readonly string[] _args;
        private static readonly Logger Log = LogManager.GetLogger(typeof(MainForm));
        /// <summary>
        /// Separate logger named HttpClient that receives the HttpClient2 log output routed to it
        /// in MainForm_Load.
        /// </summary>
        private static readonly Logger HttpLog = LogManager.GetLogger("HttpClient");
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Native debug-output call used by DebugOutput when the LogToDbgOut override hooks logging
        /// into it.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern void NKDbgPrintfW(string str);
        /// <summary>
        /// Set during Load from the LogScreenTaps override and read by Program's TouchMessageFilter
        /// on every pre-filtered message; it is static so the filter can reach it without a form
        /// reference.
        /// </summary>
        public static bool LogTaps;

        public MainForm(string[] args)
        {
            InitializeComponent();
            Text = "TM1";

            _args = args;
            GotFocus += new EventHandler(MainForm_GotFocus);

            // Subscribing in the constructor means messages can arrive before Load has run.
            Evrevex.InterApp.InterAppCommsHelper.FromSdReader.MessageReceived += FromSdReader_MessageReceived;
        }

        /// <summary>
        /// Runs on whatever thread raises the inter-app event. Only hard-key presses are marshalled
        /// to the form's thread, while the other kinds call helpers directly. Any parse or helper
        /// exception is caught and logged, and unlisted message kinds are ignored.
        /// </summary>
        private void FromSdReader_MessageReceived(MessageKind messagekind, AppKind fromapp, string data)
        {
            try
            {
                switch (messagekind)
                {
                    case MessageKind.HardKeyPressDetected:
                        // BeginInvoke queues SDTouched onto the form's thread without blocking the
                        // sender.
                        BeginInvoke(new Action(() =>
                            {
                                 SDTouched(data);
                            }));
                            break;
                    case MessageKind.ForceTm1Reset:
                            PowerProcessHelper.ShowPowerFailReset("Exit App", global::Controllers.PowerFailScreenActionKind.ExitAppOnly);
                            break;
                    case MessageKind.Suspend:
                        // Data has the form 'seconds[,hw]'. Example: '30,*' on an Em9200 board
                        // gives a 30 second press time with suspend allowed for any hardware kind;
                        // '30' alone keeps the handheld default. Empty data uses 60 seconds and
                        // the handheld flag.
                        int buttonPressTime = 60;
                        bool supportsSuspendResume = DeviceHelper.Info.IsHandheld;
                        if (!string.IsNullOrEmpty(data))
                        {
                            string[] parts = data.Split(',');
                            // int.Parse throws on non-numeric text; the outer catch logs it and no
                            // suspend happens.
                            buttonPressTime = int.Parse(parts[0]);
                            if (parts.Length > 1)
                            {
                                // A second part replaces the handheld test entirely: suspend then
                                // needs an Em9200 CPU board and either '*' or a case-insensitive
                                // hardware-kind name equal to this device's kind. A name that is
                                // not an HwKind makes Enum.Parse throw into the outer catch.
                                supportsSuspendResume = (DeviceHelper.Info.CpuBoard == CpuBoardKind.Em9200) &&
                                                        (parts[1] == "*" || (HwKind)Enum.Parse(typeof(HwKind), parts[1], true) == DeviceHelper.Info.GetHwKind());

                            }
                        }
                        if (supportsSuspendResume)
                        {
                            // The press time is passed as a TimeSpan, so 30 becomes 30 seconds.
                            PowerProcessHelper.DoSuspendPower(1, TimeSpan.FromSeconds(buttonPressTime));
                        }
                        break;
                    case MessageKind.PurgeHttpPool:
                        CodeScales.Http.HttpClient.PurgeConnectionPool();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Handles a hard-key press in stages. The touch is always registered, then one of three
        /// things happens: stop if the backlight was off, dismiss a status popup that is already
        /// showing, or show a popup built from the data.
        /// </summary>
        private void SDTouched(string data)
        {
            // Sampled before the touch is processed so the decision reflects the backlight state
            // at the moment of the press.
            bool backlightWasOff = Desktop.BacklightIsOff;

            // Touch
            ProcessHelper.ProcessTouchEvent();

            // Backlight off -> nothing more to do
            if (backlightWasOff)
                return;

            // Backlight on, but popup is shown -> just clear it
            if (Factories.Screen.GetFactory().StatusPopupShown())
            {
                Factories.Screen.GetFactory().PopupTouchedOutside();
                return;
            }

            // Popup can be shown
            if (!string.IsNullOrEmpty(data) &&
                TM1.Configuration.Application.GetApplication().SettingMandatoryBool(Configs.StatusPopupEnabled))
            {
                // Valid SD report event (not UNKNOWN)
                ProcessHelper.ShowStatusPopup(data);
            }
        }

        /// <summary>
        /// Satisfies IMessage; messages passed here are discarded.
        /// </summary>
        public void Message(string message)
        {
            // Not implemented
        }

        /// <summary>
        /// Hides the cursor each time the form gains focus; failures are logged rather than thrown.
        /// </summary>
        private void MainForm_GotFocus(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = null;
                Cursor.Hide();
            }
            catch (Exception exce)
            {
                Log.Error("Cursor exception", exce);
            }
        }

        /// <summary>
        /// Order matters, because later steps read state set by earlier ones. Configuration must be
        /// initialised before any GetApplication call, and DeviceHelper.SetInfo must come before
        /// the hardware-dependent settings, I2C and backlight. The screen factory is initialised
        /// last, so the first screen sees every static default set above.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Hooked before any other logging so every later line is mirrored to the native debug
            // output.
            if (OverrideHelper.GetOverrideBool(OverrideHelper.LogToDbgOut))
                LogManager.SetHook(DebugOutput);

            // This version string is logged here and later stored in RunTime.Version.
            Assembly ca =Assembly.GetExecutingAssembly();
            string info = ca.GetName().Version.ToString();
            Log.Info("Starting TM1 ("+info+")");
                Log.Debug("PID:" + MemoryHelper.GetApplicationPid());

            HwInfo hwInfo;
            // Any argument containing 'debug' sniffs the hardware and persists it; otherwise the
            // copy previously stored in the registry is used.
            if (GetArg("debug") != null)
            {
                // Sniff specific (maint)
                Log.Debug("Sniffing hardware");
                hwInfo = Sniffer.SniffAndPersist();
            }
            else
            {
                // Get from registry
                Log.Debug("Loading hardware info");
                hwInfo = Sniffer.GetFromRegistry();
            }

            // Init run time and config
            RunTime.InitRuntimeAndConfig(SharedConfiguration.Constants.AppExeNameTm1);
            // On an init error the loop polls GetApplication and sleeps 3 seconds per pass. Trace:
            // retries 3, 2 and 1 each pass the test and sleep; at 0 the failure is logged and the
            // loop breaks, so at most 3 sleeps (about 9 seconds) are spent.
            if (!String.IsNullOrEmpty(Application.InitError))
            {
                // Errors reading configs - potential memory limitation issue. Retry a few times
                Log.Error("Init error:" + Application.InitError);
                int retries = 3;
                while (TM1.Configuration.Application.GetApplication() == null)
                {
                    if (retries-- <= 0)
                    {
                        Log.Error("FAIL init config:" + Application.InitError);
                        break;
                    }
                    System.Threading.Thread.Sleep(3000);
                }
            }

            // Recall extended logging
            LiveBeat.ExtendedLog = TM1.Configuration.Application.GetApplication().SettingBool("ExtendedLogWD", false);

            // Hands the application configuration to DefaultPorts as its config source.
            DefaultPorts.ConfigProvider = TM1.Configuration.Application.GetApplication();

            // HTTP logging
            if (Application.IsExtendedLoggingHttpClient)
            {
                // Debug output is routed only when extended HTTP logging is configured; info
                // output below is always routed, but at debug level.
                HttpClient2.Logger.DebugAction = s=> HttpLog.Debug(s);
                HttpClient2.Logger.ExtendedLogging = true;
            }
            HttpClient2.Logger.InfoAction = s => HttpLog.Debug(s);

            // Init HTTP
            CodeScales.Http.HttpClient.SetConnectionPoolLimit(TM1.Configuration.Application.GetApplication().SettingMandatoryInt(Configs.ConnectionPoolSize));
            // Network results reach SignalConnectionResultDelegate, which forwards only large
            // enough attempts to the other app.
            NetworkUtils.SignalConnectionResultDelegate = SignalConnectionResultDelegate;

            // Streaming
            NetworkUtils.StreamUploadsBiggerThan = TM1.Configuration.Application.GetApplication().SettingMandatoryInt(Configs.StreamUploadsBiggerThan);

            // Force IOPSU v1 through config
            var forceIopsuVersionOnOp = TM1.Configuration.Application.GetApplication().SettingMandatory(Configs.IOPSUVersionOverride);
            // A value of '1' forces IOPSU v1 and register-based power control, overriding what was
            // sniffed or loaded, before the info is published.
            if (forceIopsuVersionOnOp == "1")
            {
                Log.Debug("Config setting IOPSU to v1");
                hwInfo.Iopsu = IOPSUVersion.V1;
                hwInfo.PowerControl = PowerControlKind.ThroughIopsuRegister;
            }
            
            // From here on DeviceHelper.Info holds the possibly overridden hardware info, and
            // ChangeHwDependentSettings receives the same object.
            DeviceHelper.SetInfo(hwInfo);
            Application.GetApplication().ChangeHwDependentSettings(hwInfo);

            // Log settings
            LogAppSettings();

            // Button press mode
            bool clickOnMouseDown=Application.SettingHwDependentMandatoryBool(Configs.ButtonClickOnMouseDown, DeviceHelper.Info.GetHwKind());
            // With clicks on mouse down, the pen double-tap settings are shrunk so two quick taps
            // are not merged into a double click.
            if (clickOnMouseDown)
                DisableDblClickInRegistry();
            
            // Fix SD card issue
            ApplyRegistrySDFixes();

            // Enable CE logging
            StartCeLogFlushIfEnabled(hwInfo);

            // Turns on tap logging in Program's message filter.
            LogTaps = OverrideHelper.GetOverrideBool(OverrideHelper.LogScreenTaps);

            // An override storage root redirects FolderHelper; a missing or empty value keeps the
            // default root.
            string storageRoot = OverrideHelper.GetOverride(OverrideHelper.StorageRoot);
            if (!string.IsNullOrEmpty(storageRoot))
            {
                FolderHelper.SetStorageRoot(storageRoot);
                Log.Debug("Alternative storage root:" + storageRoot);
            }

            I2C.Init(hwInfo.CpuBoard);
         
            // Log device and session id
            LogSessionInfo();

            // Device with broken RTC
            if (!DateTimeHelper.IsRtcReasonable())
            {
                Log.Warn("Device appears to have bad RTC");
                RunTime.GetRunTime().RtcBadAtStartup = true;
            }

            // Must follow configuration init, since it writes RunTime.ProductionMode.
            SetProductionMode();

            RunTime.GetRunTime().Version = info;

            // The key-value store must be ready before the LastShutdownKind write below.
            InitKvStore();

            // Display shutdown reason
            Evrevex.SystemInit.Helper.LogShutdownReason();

            // Store current state as unknown. The shutdown reason handling in Main screen controller will overwrite this when closing TM1 down
            KeyValueStore.SetString("LastShutdownKind", "UNKNOWN_SHUTDOWN");

            // Screen config
            Desktop.HideTaskBar();
            // The form is sized to the full screen after the task bar is hidden, replacing the
            // designer's 240x320.
            ClientSize = Desktop.GetScreenSize();
            // The backlight-on level comes from the handheld setting on handhelds and the standard
            // setting otherwise. All settings are cast to byte in unchecked arithmetic, so a
            // configured 260 would become 4.
            Desktop.Init(this, DeviceHelper.Info.IsHandheld? (byte)Application.GetApplication().SettingMandatoryInt(Configs.BacklightOnSetting_HH) : (byte)Application.GetApplication().SettingMandatoryInt(Configs.BacklightOnSetting), (byte)Application.GetApplication().SettingMandatoryInt(Configs.BacklightOffSetting));

            // Boot for maintenance
            bool maintBoot = MaintenanceBoot.HasBootedForMaintenance();
            Log.Debug("Booted for maintenance:"+maintBoot);
            // Three exclusive cases: a maintenance boot dims to MaintenanceBootDimSetting (5 if
            // unreadable), any non-normal UI mode starts at the off value, and only normal mode
            // turns the backlight fully on.
            if (maintBoot)
            {
                // All we need is enough back light to see if there's any faults - leave finger prints on the screen
                Desktop.SetBackLight((byte)Application.GetApplication().SettingIntSafe(Configs.MaintenanceBootDimSetting, 5));
            }
            else if (Application.UIModeSetting != Application.UIMode.Normal)
            {
                Desktop.SetBackLightToOffValue();
            }
            else 
            {
                Desktop.SetBackLightOn();
            }

            // Could be false for debug purposes. Available for a non-production OP
            ThreadPoolProcessor.QueueUserWorkItem(CorrectSystemAppEventsAndUsbClient, OverrideHelper.GetOverrideBool(OverrideHelper.EnableUsbPortClient));

            // Colours
            BackColor = RunTime.GetRunTime().ApplicationData.Colour(ConfigColors.Background, Color.White);
            // Control defaults are static fields, so they must be set before the screen factory
            // creates any button, number pad or header.
            TM1.Controls.Button.DefaultUnSelectedBackColor = Application.GetApplication().Colour(ConfigColors.button_background, Color.Tomato);
            TM1.Controls.Button.DefaultSelectedBackColor = Application.GetApplication().Colour(ConfigColors.button_selectbackground, Color.White);
            TM1.Controls.Button.DefaultSelectedForeColor = Application.GetApplication().Colour(ConfigColors.button_text, Color.White);
            // Buttons follow the same mouse-down choice that drove the registry double-tap change
            // above.
            TM1.Controls.Button.UseMouseDown=clickOnMouseDown;
            TM1.Controls.Button.UseMouseUpWorkaround = Application.GetApplication().SettingMandatoryBool(Configs.ButtonEnableMouseUpWorkaroundWhenClickOnDown);

            TM1.Controls.FormHeader.DefaultBackColor = Application.GetApplication().ColourMandatory(ConfigColors.formheader_background);
            TM1.Controls.FormHeader.DefaultTextColor = Application.GetApplication().ColourMandatory(ConfigColors.formheader_text);

            TM1.Controls.NumberPad.DefaultUnSelectedBackColor = Application.GetApplication().Colour(ConfigColors.alphanum_button_background, Color.Tomato);
            TM1.Controls.NumberPad.DefaultSelectedBackColor = Application.GetApplication().Colour(ConfigColors.alphanum_button_selectbackground, Color.White);
            TM1.Controls.NumberPad.DefaultUnSelectedForeColor = Application.GetApplication().Colour(ConfigColors.alphanum_button_text, Color.White);

            TM1.Controls.FareButton.IndicateFareUsed = Application.GetApplication().SettingMandatoryBool(Configs.IndicateTicketIssueOnFareButton);

            // Money symbol
            Utilities.StringUtils.MoneySymbol = TM1.Configuration.Application.GetApplication().Setting(Configs.MoneySymbol, "£");

            // Smart card identifier
            Business.Helpers.SmartCardIdentifierFormatter.SmartCardIdentifierPrintedMaskLength = Application.GetApplication().SettingMandatoryInt(Configs.SmartCardIdentifierPrintedMaskLength);
            
            TextPanel.UseStandardTextBox = Application.GetApplication().SettingBool(Configs.UseStandardTextBoxForTextPanel, false);

            Business.Vehicle.LabelMode = Application.VehicleLabelModeSetting;

            // The text editor and number pad helpers each get their own Desktop instance.
            TextEditHelper.Desktop = new Device.Desktop();
            NumberPad.Desktop = new Device.Desktop();

            // 1st screen
            Factories.Screen.GetFactory().Init(this);
            // The factory is initialised with this form before the splash screen is shown as the
            // first screen.
            Factories.Screen.GetFactory().ShowScreen("TM_Screens.SplashScreen", new Controllers.SplashScreenController(), null);
        }

        /// <summary>
        /// Writes SD-related driver registry values, and is skipped when the CPU board is the
        /// default CpuBoardKind value. Each value is written only if its key already exists. An
        /// exception stops the remaining writes and is logged by the catch.
        /// </summary>
        private void ApplyRegistrySDFixes()
        {
            if (DeviceHelper.Info.CpuBoard == default(CpuBoardKind))
                return;

            Log.Debug("START apply SD reg");
            try
            {

                // DisablePowerManagement is set to 1 on the SD memory and MMC class keys and on
                // their High_Capacity subkeys.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"\Drivers\SDCARD\ClientDrivers\Class\SDMemory_Class\High_Capacity", true))
                {
                    if (key != null)
                    {
                        key.SetValue("DisablePowerManagement", 1, RegistryValueKind.DWord);
                        key.Close();
                    }
                }


                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"\Drivers\SDCARD\ClientDrivers\Class\SDMemory_Class", true))
                {
                    if (key != null)
                    {
                        key.SetValue("DisablePowerManagement", 1, RegistryValueKind.DWord);
                        key.Close();
                    }
                }

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"\Drivers\SDCARD\ClientDrivers\Class\MMC_Class\High_Capacity", true))
                {
                    if (key != null)
                    {
                        key.SetValue("DisablePowerManagement", 1, RegistryValueKind.DWord);
                        key.Close();
                    }
                }

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"\Drivers\SDCARD\ClientDrivers\Class\MMC_Class", true))
                {
                    if (key != null)
                    {
                        key.SetValue("DisablePowerManagement", 1, RegistryValueKind.DWord);
                        key.Close();
                    }
                }

                // Both ESDHC built-in driver keys get the same Order value.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"\Drivers\BuiltIn\ESDHC1", true))
                {
                    if (key != null)
                    {
                        key.SetValue("Order", 0x21, RegistryValueKind.DWord);
                        key.Close();
                    }
                }

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"\Drivers\BuiltIn\ESDHC2", true))
                {
                    if (key != null)
                    {
                        key.SetValue("Order", 0x21, RegistryValueKind.DWord);
                        key.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("FAIL apply SD reg", ex);
            }
        }

        /// <summary>
        /// Sink hooked into LogManager; exceptions from the native call are swallowed so a logging
        /// call does not throw from here.
        /// </summary>
        private void DebugOutput(string msg)
        {
            try
            {
                NKDbgPrintfW(msg);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Attempts smaller than Application.ConnectionSignalSizeThreshold are not reported. With a
        /// threshold of 1024, a size of 500 is dropped and a size of 2048 is sent; send failures
        /// are only logged.
        /// </summary>
        private void SignalConnectionResultDelegate(bool ok, int size)
        {
            if (size < Application.ConnectionSignalSizeThreshold)
                return;

            try
            {
                InterAppCommsHelper.FromTm1Writer.SendConnectionAttemptResult(ok, size);
            }
            catch (Exception ex)
            { 
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Sets DblTapTime and DblTapDist to 1 under ControlPanel\Pen, creating the key if it is
        /// absent.
        /// </summary>
        private void DisableDblClickInRegistry()
        {
            Log.Debug("Disabling dbl click in reg");
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"\ControlPanel\Pen", true);
                if (key == null)
                    key = Registry.CurrentUser.CreateSubKey(@"\ControlPanel\Pen");

                key.SetValue("DblTapTime", 1, RegistryValueKind.DWord);
                key.SetValue("DblTapDist", 1, RegistryValueKind.DWord);
                key.Close();
            }
            catch (Exception ex)
            {
                Log.Error("FAIL disable dbl click in reg", ex);
            }
        }

        private void LogAppSettings()
        {
            // Logs only the operator-customised settings, flattened to a single line.
            Log.Debug("Op config: " + StringUtils.HashtableToString(Application.GetApplication().CustomizedSettings));
        }

        private void InitKvStore()
        {
            bool extendedLogging = OverrideHelper.GetOverrideBool(OverrideHelper.ExtendedLoggingKvOps);
            // Uses the KVS persistence setting and the mandatory KVSDbFilename; the
            // ExtendedLoggingKvOps override turns on extra logging of store operations.
            KeyValueStore.Init(true, Application.KVSPersistenceSetting, Application.GetApplication().SettingMandatory(Configs.KVSDbFilename), extendedLogging);
        }

        /// <summary>
        /// Creates a fresh GUID on each start and installs it as the global SessionStats object, so
        /// every run of the app logs its own session id.
        /// </summary>
        private void LogSessionInfo()
        {
            // Log device id and session id - not valid until BG has run
            Log.Info("DeviceId:" + DeviceKeyHelper.GetDeviceId());
            Log.Debug(Environment.NewLine+ Utilities.Reflection.ReflectionUtils.GetHumanReadablePropertyList(DeviceHelper.Info));

            Configuration.SessionStatsInMemory stats = new Configuration.SessionStatsInMemory(DeviceKeyHelper.GetDeviceId(), Guid.NewGuid(),
                                                                  DateTime.UtcNow);
            SessionStats.SetSessionStatsObject(stats);

            // Log session id
            Log.Debug("SessionId:" + stats.ID);
            Log.Debug("Timezone: " + TimeZone.CurrentTimeZone.StandardName);
        }

        /// <summary>
        /// Returns the first argument whose lower-cased text contains name, or null. Matching is by
        /// substring, so 'debug' also matches '/nodebug', and only a lowercase name can match.
        /// </summary>
        private string GetArg(string name)
        {
            foreach (string arg in _args)
            {
                if (arg.ToLower().Contains(name))
                    return arg;
            }
            return null;
        }

        // ReSharper disable InconsistentNaming
        private void SetProductionMode()
        {
            try
            {
                // Expects an argument such as 'InitialView=Production', which both match and set
                // production mode after lower-casing. Other values are ignored. An argument
                // without '=' makes the index throw, and the exception is caught and logged.
                string arg = GetArg("initialview");
                if (arg != null)
                {
                    string initialView = arg.Split('=')[1].ToLower();
                    switch (initialView)
                    {
                        case "production":
                            RunTime.GetRunTime().ProductionMode = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("FAIL parse command line args", ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool worker with the boxed EnableUsbPortClient override. True enables
        /// the USB client port and system app events, and false disables both. Whether the OS is
        /// Embedded V6 is passed on to UsbUtils.
        /// </summary>
        private void CorrectSystemAppEventsAndUsbClient(object usbAndActiveSyncEnabled)
        {
            try
            {
                if ((bool) usbAndActiveSyncEnabled)
                {
                    Log.Debug("Enable USB client port and AS");
                    UsbUtils.EnableUsbPortClient(DeviceHelper.Info.Os == OsVersion.EmbeddedV6);
                    Evrevex.SystemInit.Helper.CorrectSystemAppEvents(true);
                }
                else
                {
                    // Op config
                    Log.Debug("Disable USB client port and AS");
                    UsbUtils.DisableUsbPortClient(DeviceHelper.Info.Os == OsVersion.EmbeddedV6);
                    Evrevex.SystemInit.Helper.CorrectSystemAppEvents(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error("FAIL change usb client status", ex);
            }
        }

        /// <summary>
        /// CE logging is on when the general override is set, or the V2 override on an Em9200
        /// board, or the HH override on a handheld. When off, ZoneCE is zeroed. The flush
        /// executable is looked for first in \windows and then under the storage card in a folder
        /// named for the OS major version (major 6 gives CE6).
        /// </summary>
        private static void StartCeLogFlushIfEnabled(HwInfo hw)
        {
            try
            {
                bool enabled =
                    OverrideHelper.GetOverrideBool(OverrideHelper.CeLogFlushEnabled)
                    || (OverrideHelper.GetOverrideBool(OverrideHelper.CeLogFlushEnabledV2)
                        && hw.CpuBoard == CpuBoardKind.Em9200) || 
                    (OverrideHelper.GetOverrideBool(OverrideHelper.CeLogFlushEnabledHH)
                         && hw.IsHandheld);

                if (!enabled)
                {
                    SetCeLogFlushRegSettings(false, null);
                    return;
                }

                string flushExe = @"\windows\celogflush.exe";
                if (!File.Exists(flushExe))
                {
                    flushExe = @"\storage card\celogflush\CE" + Environment.OSVersion.Version.Major + @"\celogflush.exe";
                }

                Log.Debug("START enable CE log flush");
                // If neither path exists, nothing is started and the CeLog registry values are
                // left as they were.
                if (!File.Exists(flushExe))
                {
                    Log.Error("Log flush exe not found:" + flushExe);
                    return;
                }

                // Registry settings are written before the flush process starts.
                SetCeLogFlushRegSettings(true, OverrideHelper.GetOverride(OverrideHelper.CeLogFlushZone));
                System.Diagnostics.Process.Start(flushExe, null);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// When enabled, writes a storage-card log file name built from a yyyyMMdd_HHmmss timestamp
        /// and FileFlags 1. ZoneCE is then taken from zoneSetting when given, and from the built-in
        /// mask otherwise. When disabled, only ZoneCE is reset to 0 and the other values stay.
        /// </summary>
        private static void SetCeLogFlushRegSettings(bool enabled, string zoneSetting)
        {
            if (enabled)
            {
                string storageCard = @"\storage card";
                string ts = DateTime.Now.ToString("yyyyMMdd_HHmmss");

                RegistryUtils.SetHklm(@"System\CeLog", "FileName", storageCard + @"\celog_" + ts + ".clg", RegistryValueKind.String);
                RegistryUtils.SetHklm(@"System\CeLog", "FileFlags", 1, RegistryValueKind.DWord);

                // app error + debug out, user app lifetime (301), func calls (43), shell lifetime (62),shell experience (63), msgqueue (RT = 76),gwes-msg (438d), smarttouch (111
                int zones = 0x43E3; // 17379
                if (!string.IsNullOrEmpty(zoneSetting))
                    zones = StringUtils.Parse(zoneSetting);

                RegistryUtils.SetHklm(@"System\CeLog", "ZoneCE", zones, RegistryValueKind.DWord);
            }
            else
            {
                RegistryUtils.SetHklm(@"System\CeLog", "ZoneCE", 0, RegistryValueKind.DWord);
            }
        }


        /// <summary>
        /// Disposes designer components only when called from Dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer layout: a borderless form with no control box, whose Load event runs
        /// MainForm_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "TM1";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);

        }
    }
}
