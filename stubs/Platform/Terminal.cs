// Stand-in for the ticket machine terminal's hardware: platform.txt beside TM1.exe describes the
// terminal, and each hardware call prints one line "[terminal] ..." to the console.
using System;
using System.Collections.Generic;
using System.IO;

namespace Platform
{
    public static class Terminal
    {
        /// <summary>
        /// The Key=Value lines of platform.txt (CpuBoard, Iopsu, PowerControl, IsHandheld, Os).
        /// </summary>
        public static Dictionary<string, string> Describe()
        {
            var description = new Dictionary<string, string>();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform.txt");
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string[] parts = line.Split(new[] { '=' }, 2);
                if (parts.Length == 2)
                    description[parts[0].Trim()] = parts[1].Trim();
            }
            return description;
        }

        public static void SetBacklight(byte level)
        {
            Console.WriteLine("[terminal] backlight " + level);
        }

        public static void HideTaskBar()
        {
            Console.WriteLine("[terminal] task bar hidden");
        }

        public static void OpenI2C(string board)
        {
            Console.WriteLine("[terminal] I2C opened for " + board);
        }

        public static void Suspend(int state, TimeSpan time)
        {
            Console.WriteLine("[terminal] suspend state " + state + " for " + time.TotalSeconds + " s");
        }

        public static void SetUsbClient(bool enabled, bool ce6)
        {
            Console.WriteLine("[terminal] USB client " + (enabled ? "enabled" : "disabled") + (ce6 ? " (CE6)" : ""));
        }

        public static void SetActiveSync(bool enabled)
        {
            Console.WriteLine("[terminal] ActiveSync " + (enabled ? "enabled" : "disabled"));
        }
    }
}
