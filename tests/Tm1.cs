/*
 * Helpers shared by the tests. ShowMainForm points the ports and UI mode at test values and shows
 * a MainForm in this process. Pump runs its message loop until a condition holds. Send delivers
 * UTF-8 datagrams to a loopback port, and CaptureConsole collects stdout. CopyApp, Start and
 * Logged run a real TM1.exe under mono from a private copy of the app and watch its output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Configuration;
using Evrevex.InterApp;
using Application = TM1.Configuration.Application;

namespace TM1.Tests
{
    /// <summary>
    /// Runs TM1 as the program joins it: a MainForm shown in this process, or a TM1.exe process.
    /// </summary>
    internal static class Tm1
    {
        /// <summary>
        /// The test output folder, which holds TM1.exe, its config and the files the other tests
        /// write.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        // This process listens on ports of its own, so that TM1.exe processes keep theirs.
        public const int SdReaderPort = 15101;
        public const int WatchdogPort = 15102;

        /// <summary>
        /// Ports and UI mode are set in the shared customized settings before the form is
        /// constructed, and DefaultPorts reads from the same settings object.
        /// </summary>
        public static MainForm ShowMainForm(string uiMode = "Normal")
        {
            var settings = Application.GetApplication().CustomizedSettings;
            settings[CS.PortFromSdReader] = SdReaderPort.ToString();
            settings[CS.PortFromTm1] = WatchdogPort.ToString();
            settings[CS.UIMode] = uiMode;
            DefaultPorts.ConfigProvider = Application.GetApplication();
            var form = new MainForm(new string[0]);
            form.Show();
            // Waits up to 5 s for the first control. The result is ignored, so a form still empty
            // after the timeout is returned anyway.
            Pump(() => form.Controls.Count > 0);
            return form;
        }

        /// <summary>
        /// Polls every 10 ms and runs DoEvents in between, so UI-thread work such as timers and
        /// posted handlers goes ahead. The final check means a condition that turns true at the
        /// deadline still counts. With a condition that is never true it simply pumps for the given
        /// time.
        /// </summary>
        public static bool Pump(Func<bool> until, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < milliseconds)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        public static Func<string> CaptureConsole()
        {
            var text = new StringWriter();
            TextWriter writer = TextWriter.Synchronized(text);
            // Stdout stays redirected until something resets it, which the callers do in their
            // finally blocks.
            Console.SetOut(writer);
            return () =>
                {
                    // Locks the same object the synchronized writer locks on for each write, so a
                    // read doesn't interleave with a write from another thread.
                    lock (writer)
                        return text.ToString();
                };
        }

        public static void Send(int port, string datagram)
        {
            // A new client for each datagram. No reply is awaited.
            using (var client = new UdpClient())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(datagram);
                client.Send(bytes, bytes.Length, "127.0.0.1", port);
            }
        }

        /// <summary>
        /// A folder of its own with TM1.exe and what it needs, its config edited.
        /// </summary>
        public static string CopyApp(Func<string, string> editConfig)
        {
            // A new GUID-named folder for each call, so parallel or repeated runs never share
            // files or a lock.
            string folder = Path.Combine(Path.GetTempPath(), "tm1-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Configs"));
            foreach (string file in new[] { "TM1.exe", "log4net.dll", "libcoredll.so", "shutdownapp" })
                File.Copy(Path.Combine(Bin, file), Path.Combine(folder, file));
            string config = Path.Combine("Configs", "TM1.config");
            // editConfig gets the text of the test folder's TM1.config and returns the text to
            // write. Passing config => config copies it unchanged.
            File.WriteAllText(Path.Combine(folder, config), editConfig(File.ReadAllText(Path.Combine(Bin, config))));
            return folder;
        }

        public static Process Start(string folder, List<string> output)
        {
            // Runs under mono with stdout redirected. Lines are added asynchronously under a lock,
            // including the null that marks the end of the stream.
            var process = Process.Start(new ProcessStartInfo("mono", Path.Combine(folder, "TM1.exe")) { UseShellExecute = false, RedirectStandardOutput = true });
            process.OutputDataReceived += (sender, e) =>
                {
                    lock (output)
                        output.Add(e.Data);
                };
            process.BeginOutputReadLine();
            return process;
        }

        public static bool Logged(List<string> output, string text)
        {
            return Pump(() =>
                {
                    lock (output)
                        return output.Exists(line => line != null && line.Contains(text));
                }, 20000);
        }
    }
}
