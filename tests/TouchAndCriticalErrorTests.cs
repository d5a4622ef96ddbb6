/*
 * Tests the touch message filter that Program registers, in-process against a MainForm. Also tests
 * the critical error path, once end to end in a TM1.exe whose config lacks a mandatory setting and
 * once by pressing the Shutdown button on a CriticalError form. The shutdown app's effect is read
 * from the shutdownapp.log it writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Controllers.Business;
using Logging;
using TM1.Device;
using Xunit;

namespace TM1.Tests
{
    public class TouchAndCriticalErrorTests
    {
        [Fact]
        public void TouchFilterDropsDoubleClicksCountsButtonUpsAndLogsTaps()
        {
            // The filter that Program registers with Application2.
            var filter = (OpenNETCF.Windows.Forms.IMessageFilter)Activator.CreateInstance(typeof(MainForm).Assembly.GetType("TM1.Program+TouchMessageFilter"), true);
            // True from PreFilterMessage means the filter swallowed the message.
            Func<int, bool> dropped = msg =>
                {
                    var message = new Microsoft.WindowsCE.Forms.Message { Msg = msg };
                    return filter.PreFilterMessage(ref message);
                };
            var log = new List<string>();
            LogManager.SetHook(log.Add);
            try
            {
                using (Tm1.ShowMainForm("Dark"))
                {
                    MainForm.LogTaps = true;
                    // In Dark mode the first message is swallowed. The second passes but leaves
                    // the backlight off, and the third passes and turns it on.
                    Assert.True(dropped(515));
                    Assert.False(dropped(513));
                    Assert.True(Desktop.BacklightIsOff);
                    Assert.False(dropped(514));
                    Assert.False(Desktop.BacklightIsOff);
                }
            }
            finally
            {
                // Reset even if an assert fails, so later tests neither log taps nor feed this
                // list.
                MainForm.LogTaps = false;
                LogManager.SetHook(null);
            }
            // With LogTaps on, each of the three messages leaves a log line: DBLCLICK, then DOWN
            // and UP with two integer coordinates that may be negative.
            Assert.Contains(log, line => line.Contains("DBLCLICK"));
            Assert.Contains(log, line => Regex.IsMatch(line, @"DOWN -?\d+ -?\d+"));
            Assert.Contains(log, line => Regex.IsMatch(line, @"UP -?\d+ -?\d+"));
        }

        [Fact]
        public void MissingSettingShowsTheCriticalErrorThenRestartsThroughTheShutdownApp()
        {
            var output = new List<string>();
            // Removes the ConnectionPoolSize setting and sets the idle countdown to 1 s. The
            // missing setting triggers the critical error, whose reset starts the shutdown app,
            // which writes "restart".
            string folder = Tm1.CopyApp(config => Regex.Replace(config.Replace("<add key=\"ConnectionPoolSize\" value=\"4\" />", ""),
                                                                "CriticalErrorCountDownIdle\" value=\"\\d+", "CriticalErrorCountDownIdle\" value=\"1"));
            using (var tm1 = Tm1.Start(folder, output))
            {
                Assert.True(tm1.WaitForExit(30000));
                Assert.True(Tm1.Logged(output, "Critical uncaught exception:Missing mandatory setting: ConnectionPoolSize"));
                Assert.Equal("restart", File.ReadAllText(Path.Combine(folder, "shutdownapp.log")).Trim());
            }
        }

        [Fact]
        public void ShutdownButtonStartsTheShutdownAppWithShutdown()
        {
            string log = Path.Combine(Tm1.Bin, "shutdownapp.log");
            File.Delete(log);
            // A 60 s countdown keeps the timer from running the reset, which is null here, before
            // the click.
            CriticalError.Show(new CriticalError.CriticalErrorInfo { Countdown = 60, ShutdownAction = () => PowerProcessHelper.ShowPowerFailShutdown("Critical error") });
            var criticalError = System.Windows.Forms.Application.OpenForms.OfType<CriticalError>().Last();
            ((System.Windows.Forms.Button)criticalError.Controls["Shutdown"]).PerformClick();
            Assert.True(Tm1.Pump(() => File.Exists(log) && File.ReadAllText(log).Trim() == "shutdown"));
        }
    }
}
