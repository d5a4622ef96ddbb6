/*
 * Covers startup and configuration: the splash screen and the shutdown kind stored on start, a
 * second TM1.exe giving way to a running one, the rules for looking up settings, key-value
 * persistence across Init calls, and hardware details read from platform.txt and stored in the
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Configuration;
using Evrevex;
using Hardware;
using Interfaces.Device;
using Microsoft.Win32;
using Xunit;
using Application = TM1.Configuration.Application;

namespace TM1.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartFillsTheFormWithTheSplashScreenAndLeavesTheShutdownUnknown()
        {
            // Deleting the store first makes sure the asserted value was written by this start and
            // not left over from an earlier run.
            File.Delete(Path.Combine(Tm1.Bin, "kvs.txt"));
            using (MainForm form = Tm1.ShowMainForm())
            {
                // The splash is the form's first control and fills its whole client area.
                var splash = Assert.IsType<TM_Screens.SplashScreen>(form.Controls[0]);
                Assert.Equal(form.ClientSize, splash.Size);
                Assert.Equal("1.0.0.0", splash.Controls["Version"].Text);
                Assert.Contains("LastShutdownKind=UNKNOWN_SHUTDOWN", File.ReadAllLines(Path.Combine(Tm1.Bin, "kvs.txt")));
            }
        }

        [Fact]
        public void SecondInstanceExitsAtOnceWhileTheFirstRuns()
        {
            var output = new List<string>();
            string folder = Tm1.CopyApp(config => config);
            using (var first = Tm1.Start(folder, output))
            {
                Assert.True(Tm1.Logged(output, "Starting TM1"));
                using (var second = Tm1.Start(folder, new List<string>()))
                    Assert.True(second.WaitForExit(10000));
                Assert.False(first.HasExited);
                first.Kill();
                first.WaitForExit();
            }
        }

        [Fact]
        public void SettingsFollowTheirRules()
        {
            var settings = Application.GetApplication();
            // A missing mandatory setting throws, and the message names the setting.
            var missing = Assert.ThrowsAny<Exception>(() => settings.SettingMandatory("NoSuchSetting"));
            Assert.Contains("NoSuchSetting", missing.Message);

            settings.CustomizedSettings["Dimmed"] = "1";
            settings.CustomizedSettings["Dimmed_Handheld"] = "2";
            settings.CustomizedSettings["Tapped"] = "false";
            settings.CustomizedSettings["Tapped_Handheld"] = "true";
            // The "_Handheld" variant is used for handheld hardware and the plain key for fixed
            // hardware: here true and false.
            Assert.True(Application.SettingHwDependentMandatoryBool("Tapped", HwKind.Handheld));
            Assert.False(Application.SettingHwDependentMandatoryBool("Tapped", HwKind.Fixed));
            // After switching to handheld hardware, the plain lookup of "Dimmed" returns the
            // handheld value 2, not 1.
            settings.ChangeHwDependentSettings(new HwInfo { CpuBoard = CpuBoardKind.Em9200, IsHandheld = true });
            Assert.Equal(2, settings.SettingMandatoryInt("Dimmed"));

            settings.CustomizedSettings["Dimmed"] = "dim";
            // A value that is not an integer gives the supplied default instead of throwing.
            Assert.Equal(7, settings.SettingIntSafe("Dimmed", 7));
            Assert.Equal(Color.FromArgb(0x00, 0x33, 0x66), settings.ColourMandatory(ConfigColors.formheader_background));
        }

        [Fact]
        public void StoredValuesSurviveANewInit()
        {
            File.Delete(Path.Combine(Tm1.Bin, "survive.txt"));
            // With file persistence a value set before a new Init is read back after it. An Init
            // with no persistence starts with an empty store.
            KeyValueStore.Init(true, KvsPersistence.File, "survive.txt", false);
            KeyValueStore.SetString("Kind", "CLEAN");
            KeyValueStore.Init(true, KvsPersistence.File, "survive.txt", false);
            Assert.Equal("CLEAN", KeyValueStore.GetString("Kind"));
            KeyValueStore.Init(true, KvsPersistence.None, "survive.txt", false);
            Assert.Null(KeyValueStore.GetString("Kind"));
        }

        [Fact]
        public void SniffedHardwareComesBackFromTheRegistry()
        {
            string platform = Path.Combine(Tm1.Bin, "platform.txt");
            File.WriteAllLines(platform, new[] { "CpuBoard=Em9200", "IsHandheld=true", "Os=EmbeddedV6" });
            try
            {
                // The false argument means no error if the key is absent, so the sniff starts from
                // a clean registry.
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Evrevex\HwInfo", false);
                Sniffer.SniffAndPersist();
                HwInfo stored = Sniffer.GetFromRegistry();
                Assert.Equal(HwKind.Handheld, stored.GetHwKind());
                Assert.Equal(OsVersion.EmbeddedV6, stored.Os);
                // platform.txt has no Iopsu line, so the stored value is Unknown.
                Assert.Equal(IOPSUVersion.Unknown, stored.Iopsu);
            }
            finally
            {
                // Removed so later tests don't see this hardware.
                File.Delete(platform);
            }
        }
    }
}
