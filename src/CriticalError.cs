/*
 * Shows a borderless form over the whole primary screen with the stop reason, the error message,
 * the driver id and the app version, plus a countdown label and Reset and Shutdown buttons. A
 * one-second Windows Forms timer ticks on the UI thread and lowers the count. When the count
 * reaches zero it runs the reset action. Either button runs its own action through Run, which
 * stops the timer first, so a pressed button is never followed by a reset from a later tick.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TM1
{
    /// <summary>
    /// Full screen: why TM1 stopped, and a countdown to the reset action; Shutdown and Reset
    /// buttons run their actions at once.
    /// </summary>
    public class CriticalError : Form
    {
        public class CriticalErrorInfo
        {
            /// <summary>
            /// Starting seconds, checked only after each decrement: 3 shows 3, then 2, 1 and 0, and
            /// resets on the third tick, while 0 or less still waits one tick and then resets.
            /// </summary>
            public int Countdown;
            public Action ShutdownAction;
            public Action ResetAction;
            public string Reason;
            public string ErrorMessage;
            public bool FromMainThread;
            /// <summary>
            /// Null is shown as "none".
            /// </summary>
            public Guid? DriverId;
            public string AppVersion;
        }

        private readonly Label _countdown = new Label { Dock = DockStyle.Bottom, TextAlign = ContentAlignment.MiddleCenter };
        private readonly Timer _timer = new Timer { Interval = 1000 };
        private int _secondsLeft;

        private CriticalError(CriticalErrorInfo info)
        {
            _secondsLeft = info.Countdown;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            Text = "Critical error";
            // Added first, so in Windows Forms docking it is laid out last and takes whatever
            // space the three bottom-docked controls leave.
            Controls.Add(new Label
                {
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Text = info.Reason + Environment.NewLine + Environment.NewLine + info.ErrorMessage + Environment.NewLine + Environment.NewLine +
                           "Driver: " + (info.DriverId.HasValue ? info.DriverId.ToString() : "none") + Environment.NewLine + "Version: " + info.AppVersion
                });
            Controls.Add(_countdown);
            Controls.Add(NewButton("Reset", info.ResetAction));
            // Added last, so docked first: Shutdown sits at the very bottom, Reset above it and
            // the countdown above Reset.
            Controls.Add(NewButton("Shutdown", info.ShutdownAction));
            // Fills the label before the first tick, which comes one second later.
            ShowCountdown();
            _timer.Tick += (sender, e) =>
                {
                    _secondsLeft--;
                    ShowCountdown();
                    if (_secondsLeft <= 0)
                        Run(info.ResetAction);
                };
            _timer.Start();
        }

        /// <summary>
        /// Shows the critical error and returns at once.
        /// </summary>
        public static void Show(CriticalErrorInfo info)
        {
            // Non-modal, so the caller continues while the form stays open.
            new CriticalError(info).Show();
        }

        private TM1.Controls.Button NewButton(string text, Action action)
        {
            // Name matches the caption, so callers can find the button with Controls["Shutdown"]
            // or Controls["Reset"].
            var button = new TM1.Controls.Button { Text = text, Name = text, Dock = DockStyle.Bottom, Height = 60 };
            button.Click += (sender, e) => Run(action);
            return button;
        }

        private void ShowCountdown()
        {
            _countdown.Text = "Reset in " + _secondsLeft + " s";
        }

        private void Run(Action action)
        {
            // Stopping first means a reset action that leaves the form open gets no further ticks.
            // A null action throws here, so every action that can be reached needs a value.
            _timer.Stop();
            action();
        }
    }
}
