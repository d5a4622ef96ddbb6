/*
 * Loads the app's XML settings once into a Hashtable of key to value and serves them typed. Every
 * static property and helper goes through GetApplication, so the first of them loads the file.
 * ChangeHwDependentSettings then lets the hardware kind's suffixed keys replace the plain ones in
 * that table. Typed getters fall back to a default or, for the mandatory ones, throw when a key is
 * missing; they also throw when present text doesn't parse.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Configuration;
using Evrevex;
using Evrevex.InterApp;
using Interfaces.Device;

namespace TM1.Configuration
{
    /// <summary>
    /// The settings of Configs/&lt;name&gt;.config beside TM1.exe.
    /// </summary>
    public class Application : IConfigProvider
    {
        public enum UIMode { Normal, Dark }

        /// <summary>
        /// Must be set before the first successful load; once the settings are loaded, they aren't
        /// read again for a new name.
        /// </summary>
        internal static string ConfigName = SharedConfiguration.Constants.AppExeNameTm1;
        private static Application _application;

        public Hashtable CustomizedSettings { get; private set; }

        public static string InitError { get; private set; }

        /// <summary>
        /// Loads the settings on the first call, and again on each call while that fails: then
        /// InitError keeps the message and null is returned.
        /// </summary>
        public static Application GetApplication()
        {
            if (_application == null)
            {
                try
                {
                    var document = new XmlDocument();
                    document.Load(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs"), ConfigName + ".config"));
                    var settings = new Hashtable();
                    foreach (XmlElement setting in document.SelectNodes("/configuration/appSettings/add"))
                        settings[setting.GetAttribute("key")] = setting.GetAttribute("value");
                    _application = new Application { CustomizedSettings = settings };
                    InitError = null;
                }
                catch (Exception ex)
                {
                    // _application stays null, so the next call tries the file again.
                    InitError = ex.Message;
                }
            }
            return _application;
        }

        public static bool IsExtendedLoggingHttpClient
        {
            get { return GetApplication().SettingBool(CS.ExtendedLoggingHttpClient, false); }
        }

        public static UIMode UIModeSetting
        {
            get { return SettingEnum(CS.UIMode, UIMode.Normal); }
        }

        public static KvsPersistence KVSPersistenceSetting
        {
            get { return SettingEnum(CS.KVSPersistence, KvsPersistence.File); }
        }

        public static int ConnectionSignalSizeThreshold
        {
            get { return GetApplication().SettingIntSafe(CS.ConnectionSignalSizeThreshold, 0); }
        }

        public static global::Business.VehicleLabelMode VehicleLabelModeSetting
        {
            get { return SettingEnum(CS.VehicleLabelMode, global::Business.VehicleLabelMode.FleetNumber); }
        }

        /// <summary>
        /// The setting key_&lt;kind&gt; where present, else the mandatory key.
        /// </summary>
        public static bool SettingHwDependentMandatoryBool(string key, HwKind kind)
        {
            string value = GetApplication().Setting(key + "_" + kind, null);
            // With key StatusPopupEnabled on handheld hardware, StatusPopupEnabled_Handheld is
            // read first; if it is absent, StatusPopupEnabled must be present.
            return value == null ? GetApplication().SettingMandatoryBool(key) : bool.Parse(value);
        }

        private static T SettingEnum<T>(string key, T defaultValue)
        {
            // Names match case-insensitively: UIMode "dark" gives Dark. An absent key parses the
            // default's name, and an unknown name throws ArgumentException.
            return (T)Enum.Parse(typeof(T), GetApplication().Setting(key, defaultValue.ToString()), true);
        }

        public string Setting(string key, string defaultValue)
        {
            // A missing key gives null from the Hashtable, hence the default.
            return (string)CustomizedSettings[key] ?? defaultValue;
        }

        public string SettingMandatory(string key)
        {
            string value = Setting(key, null);
            if (value == null)
                throw new ApplicationException("Missing mandatory setting: " + key);
            return value;
        }

        public bool SettingBool(string key, bool defaultValue)
        {
            string value = Setting(key, null);
            // bool.Parse takes True or False in any case and throws on anything else, such as 1.
            return value == null ? defaultValue : bool.Parse(value);
        }

        public bool SettingMandatoryBool(string key)
        {
            return bool.Parse(SettingMandatory(key));
        }

        public int SettingMandatoryInt(string key)
        {
            return int.Parse(SettingMandatory(key));
        }

        /// <summary>
        /// The default when the setting is missing or not a number.
        /// </summary>
        public int SettingIntSafe(string key, int defaultValue)
        {
            int value;
            // int.TryParse fails on null as well as on text like "abc", so both give the default.
            return int.TryParse(Setting(key, null), out value) ? value : defaultValue;
        }

        public Color Colour(ConfigColors colour, Color defaultColour)
        {
            string value = Setting(colour.ToString(), null);
            // FromHtml takes a form such as #FF0000 or a known colour name.
            return value == null ? defaultColour : ColorTranslator.FromHtml(value);
        }

        public Color ColourMandatory(ConfigColors colour)
        {
            return ColorTranslator.FromHtml(SettingMandatory(colour.ToString()));
        }

        /// <summary>
        /// Each setting key_&lt;kind&gt; of this hardware's kind replaces the setting key.
        /// </summary>
        public void ChangeHwDependentSettings(HwInfo hwInfo)
        {
            string suffix = "_" + hwInfo.GetHwKind();
            // ToList copies the matching keys first, since writing to the Hashtable while
            // enumerating its keys would throw. On fixed hardware, a key BacklightOnSetting_Fixed
            // copies its value over BacklightOnSetting; with an unknown board the suffix is
            // _Unknown.
            foreach (string key in CustomizedSettings.Keys.Cast<string>().Where(key => key.EndsWith(suffix)).ToList())
                CustomizedSettings[key.Substring(0, key.Length - suffix.Length)] = CustomizedSettings[key];
        }
    }
}
