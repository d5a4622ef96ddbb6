/*
 * Tests the in-process MainForm through UDP datagrams shaped "Kind|Sender|data" sent to its
 * SdReader port. Each test pumps Windows Forms events until the effect appears or a timeout
 * passes. The tests cover the status popup on key presses, suspend requests and bad messages,
 * connection results and live beats sent to the watchdog port, and a forced reset of a separate
 * TM1.exe process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Configuration;
using Hardware;
using HttpClient2;
using Interfaces.Device;
using Logging;
using TM1.Device;
using Xunit;

namespace TM1.Tests
{
    public class SdReaderTests
    {
        [Fact]
        public void KeyPressesShowTheStatusPopupOnceTheBacklightIsOnAndOnlyClearItWhileItIsShown()
        {
            // Takes the text of the first Label placed directly on the form, which these asserts
            // read as the status popup, or null when there is none.
            Func<Form, string> popup = form => form.Controls.OfType<Label>().Select(label => label.Text).FirstOrDefault();
            using (MainForm form = Tm1.ShowMainForm())
            {
                Tm1.Send(Tm1.SdReaderPort, "HardKeyPressDetected|SdReader|Paper low");
                Assert.True(Tm1.Pump(() => popup(form) == "Paper low"));
                // With a popup already shown, the next press clears it instead of showing "Jam".
                Tm1.Send(Tm1.SdReaderPort, "HardKeyPressDetected|SdReader|Jam");
                Assert.True(Tm1.Pump(() => popup(form) == null));
                // A press with no data shows nothing, so the next one shows its popup.
                Tm1.Send(Tm1.SdReaderPort, "HardKeyPressDetected|SdReader|");
                Tm1.Send(Tm1.SdReaderPort, "HardKeyPressDetected|SdReader|Jam");
                Assert.True(Tm1.Pump(() => popup(form) == "Jam"));
            }
            // In Dark mode the form starts with the backlight off.
            using (MainForm form = Tm1.ShowMainForm("Dark"))
            {
                Assert.True(Desktop.BacklightIsOff);
                Tm1.Send(Tm1.SdReaderPort, "HardKeyPressDetected|SdReader|Paper low");
                // The press only wakes the backlight. The 300 ms of pumping with a condition that
                // is never true gives a popup time to appear, and none does.
                Assert.True(Tm1.Pump(() => !Desktop.BacklightIsOff));
                Tm1.Pump(() => false, 300);
                Assert.Null(popup(form));
            }
        }

        [Fact]
        public void SuspendFollowsItsDataAndTheBoardWhileBadMessagesAreLoggedAndDropped()
        {
            // Locked because the logging hook may be called from threads other than the test's.
            var log = new List<string>();
            LogManager.SetHook(line =>
                {
                    lock (log)
                        log.Add(line);
                });
            // Each message is followed by a purge of the HTTP pool; once that is reported, the
            // message before it has been handled.
            Func<string, string> handle = datagram =>
                {
                    // A fresh capture for each message, so the returned text holds only this
                    // message's console lines.
                    Func<string> console = Tm1.CaptureConsole();
                    Tm1.Send(Tm1.SdReaderPort, datagram);
                    Tm1.Send(Tm1.SdReaderPort, "PurgeHttpPool|SdReader|");
                    Assert.True(Tm1.Pump(() => console().Contains("[http] connection pool purged")));
                    return console();
                };
            try
            {
                using (Tm1.ShowMainForm())
                {
                    // A handheld Em9200 allows suspend. "30,*" gives 30 s and empty data falls
                    // back to 60 s. A non-numeric time, an unknown kind and a malformed datagram
                    // each suspend nothing and leave a log line. With default hardware info even
                    // valid data suspends nothing.
                    DeviceHelper.SetInfo(new HwInfo { CpuBoard = CpuBoardKind.Em9200, IsHandheld = true });
                    Assert.Contains("suspend state 1 for 30 s", handle("Suspend|SdReader|30,*"));
                    Assert.Contains("suspend state 1 for 60 s", handle("Suspend|SdReader|"));
                    Assert.DoesNotContain("suspend", handle("Suspend|SdReader|x,*"));
                    Assert.DoesNotContain("suspend", handle("Suspend|SdReader|30,NoSuchKind"));
                    Assert.DoesNotContain("suspend", handle("Garbage"));
                    DeviceHelper.SetInfo(new HwInfo());
                    Assert.DoesNotContain("suspend", handle("Suspend|SdReader|30,*"));
                }
            }
            finally
            {
                // Restores the log hook and a real stdout, so later tests neither log into this
                // list nor write into a dead capture.
                LogManager.SetHook(null);
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            }
            Assert.Contains(log, line => line.Contains("FormatException"));
            Assert.Contains(log, line => line.Contains("NoSuchKind"));
            Assert.Contains(log, line => line.Contains("Garbage"));
        }

        [Fact]
        public void ConnectionResultsFromTheThresholdUpAndLiveBeatsReachTheWatchdogPort()
        {
            using (Tm1.ShowMainForm())
            using (var watchdog = new UdpClient(new IPEndPoint(IPAddress.Loopback, Tm1.WatchdogPort)))
            {
                // A missing datagram then fails the test with a socket exception after 5 s instead
                // of blocking forever.
                watchdog.Client.ReceiveTimeout = 5000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                TM1.Configuration.Application.GetApplication().CustomizedSettings[CS.ConnectionSignalSizeThreshold] = "100";
                // 99 is below the threshold of 100, so only the result at 100 is sent, and it must
                // be the first datagram the watchdog sees.
                NetworkUtils.SignalConnectionResultDelegate(false, 99);
                NetworkUtils.SignalConnectionResultDelegate(true, 100);
                Assert.Equal("ConnectionAttemptResult|Tm1|True,100", Encoding.UTF8.GetString(watchdog.Receive(ref from)));
                LiveBeat.Start(50);
                Assert.Equal("LiveBeat|Tm1|", Encoding.UTF8.GetString(watchdog.Receive(ref from)));
                // Stops the beats so they don't reach the watchdog port of later tests.
                LiveBeat.Shutdown();
            }
        }

        [Fact]
        public void ForceTm1ResetExitsWithoutTheShutdownApp()
        {
            var output = new List<string>();
            string folder = Tm1.CopyApp(config => config);
            using (var tm1 = Tm1.Start(folder, output))
            {
                // The backlight line marks the started process as far enough along to receive the
                // reset message on port 15001.
                Assert.True(Tm1.Logged(output, "[terminal] backlight"));
                Tm1.Send(15001, "ForceTm1Reset|SdReader|");
                Assert.True(tm1.WaitForExit(15000));
                Assert.Equal(0, tm1.ExitCode);
                // The process exits with code 0 and the shutdown app, which writes shutdownapp.log
                // when it runs, was not started.
                Assert.False(File.Exists(Path.Combine(folder, "shutdownapp.log")));
            }
        }
    }
}
