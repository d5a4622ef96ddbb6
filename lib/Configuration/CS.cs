/*
 * Names the setting keys and colour keys read from the app's XML config. Each key string equals
 * its constant's name, and the Hashtable lookup in Application.Setting is case-sensitive, so the
 * config's key attribute must match exactly.
 */
namespace Configuration
{
    /// <summary>
    /// The keys of the settings in Configs/TM1.config.
    /// </summary>
    public static class CS
    {
        /// <summary>
        /// The string value is the key that is looked up, so renaming a constant keeps its key, but
        /// changing the string leaves the old config entry unread.
        /// </summary>
        public const string BacklightOffSetting = "BacklightOffSetting";
        public const string BacklightOnSetting = "BacklightOnSetting";
        public const string BacklightOnSetting_HH = "BacklightOnSetting_HH";
        public const string ButtonClickOnMouseDown = "ButtonClickOnMouseDown";
        public const string ButtonEnableMouseUpWorkaroundWhenClickOnDown = "ButtonEnableMouseUpWorkaroundWhenClickOnDown";
        public const string ConnectionPoolSize = "ConnectionPoolSize";
        public const string ConnectionSignalSizeThreshold = "ConnectionSignalSizeThreshold";
        public const string CriticalErrorCountDownIdle = "CriticalErrorCountDownIdle";
        public const string ExtendedLoggingHttpClient = "ExtendedLoggingHttpClient";
        public const string IndicateTicketIssueOnFareButton = "IndicateTicketIssueOnFareButton";
        public const string IOPSUVersionOverride = "IOPSUVersionOverride";
        public const string KVSDbFilename = "KVSDbFilename";
        public const string KVSPersistence = "KVSPersistence";
        public const string MaintenanceBootDimSetting = "MaintenanceBootDimSetting";
        public const string MoneySymbol = "MoneySymbol";
        public const string PortFromSdReader = "PortFromSdReader";
        public const string PortFromTm1 = "PortFromTm1";
        public const string SmartCardIdentifierPrintedMaskLength = "SmartCardIdentifierPrintedMaskLength";
        public const string StatusPopupEnabled = "StatusPopupEnabled";
        public const string StreamUploadsBiggerThan = "StreamUploadsBiggerThan";
        /// <summary>
        /// Its value is parsed case-insensitively into Application.UIMode by SettingEnum, and is
        /// Normal when absent.
        /// </summary>
        public const string UIMode = "UIMode";
        public const string UseStandardTextBoxForTextPanel = "UseStandardTextBoxForTextPanel";
        public const string VehicleLabelMode = "VehicleLabelMode";
    }

    /// <summary>
    /// The colour settings: a colour's key is its name, its value an HTML colour.
    /// </summary>
    public enum ConfigColors
    {
        /// <summary>
        /// Application.Colour and ColourMandatory use the member's name from ToString as the key,
        /// so renaming a member renames the config key it reads; Background reads the key
        /// Background.
        /// </summary>
        Background,
        button_background,
        button_selectbackground,
        button_text,
        formheader_background,
        formheader_text,
        alphanum_button_background,
        alphanum_button_selectbackground,
        alphanum_button_text
    }
}
