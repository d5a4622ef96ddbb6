/*
 * Handles power failure and touch events on the terminal. A power fail report is moved onto the UI
 * thread of the first open form and painted full screen. The shutdown app may then be started, and
 * the application's message loops are told to end. Suspend requests pass straight to Terminal, a
 * touch turns a switched-off backlight back on, and status text goes to the screen factory's
 * popup.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evrevex.SystemInit;
using Platform;
using TM1.Device;

namespace Controllers
{
    public enum PowerFailScreenActionKind { ExitAppOnly, ExitAppWithAutoRestart }
}

namespace Controllers.Business
{
    public static class PowerProcessHelper
    {
        public static void ShowPowerFailShutdown(string reason)
        {
            ShowPowerFail(reason, "shutdown");
        }

        public static void ShowPowerFailReset(string reason, PowerFailScreenActionKind kind)
        {
            // ExitAppWithAutoRestart asks the shutdown app to restart; ExitAppOnly passes null, so
            // no shutdown app is started and TM1 just exits.
            ShowPowerFail(reason, kind == PowerFailScreenActionKind.ExitAppWithAutoRestart ? "restart" : null);
        }

        public static void DoSuspendPower(int state, TimeSpan time)
        {
            Terminal.Suspend(state, time);
        }

        /// <summary>
        /// Shows the reason full screen, starts the shutdown app with the request if there is
        /// one, and exits TM1. Runs on the UI thread.
        /// </summary>
        private static void ShowPowerFail(string reason, string shutdownAppRequest)
        {
            // The first open form owns the UI thread; with no form open, the call runs on the
            // caller's thread.
            Form main = System.Windows.Forms.Application.OpenForms.Count > 0 ? System.Windows.Forms.Application.OpenForms[0] : null;
            if (main != null && main.InvokeRequired)
            {
                // Posts the same call to the UI thread and returns at once; the posted call finds
                // InvokeRequired false and does the work.
                main.BeginInvoke(new Action(() => ShowPowerFail(reason, shutdownAppRequest)));
                return;
            }

            var form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = Screen.PrimaryScreen.Bounds, Text = reason };
            form.Controls.Add(new Label { Text = reason, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            form.Show();
            // Refresh paints the form synchronously, so the reason is on screen before the
            // shutdown app starts and Exit closes the forms.
            form.Refresh();

            if (shutdownAppRequest != null)
                Helper.LaunchShutdownApp(shutdownAppRequest);
            System.Windows.Forms.Application.Exit();
        }
    }

    public static class ProcessHelper
    {
        /// <summary>
        /// A touch wakes the backlight when it is off.
        /// </summary>
        public static void ProcessTouchEvent()
        {
            if (Desktop.BacklightIsOff)
                Desktop.SetBackLightOn();
        }

        public static void ShowStatusPopup(string text)
        {
            TM1.Factories.Screen.GetFactory().ShowStatusPopup(text);
        }
    }
}
