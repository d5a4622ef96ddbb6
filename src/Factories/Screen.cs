/*
 * Keeps one shared instance that owns the main form's content: one screen control filling it, and
 * at most one status popup label over it. Init must run before the other calls, since they all use
 * the stored form. ShowScreen builds the screen from a type name, swaps it in and hands it to its
 * controller. The popup calls add, query and remove the label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TM1.Interfaces;

namespace TM1.Factories
{
    /// <summary>
    /// Fills the main form with one screen at a time, and shows the status popup over it.
    /// </summary>
    public class Screen
    {
        private static readonly Screen Factory = new Screen();
        private Form _main;
        private Control _screen;
        private Label _popup;

        public static Screen GetFactory()
        {
            return Factory;
        }

        public void Init(Form main)
        {
            _main = main;
        }

        public void ShowScreen(string typeName, IController controller, object data)
        {
            // The type must have a public parameterless constructor. The true flag makes an
            // unknown name throw instead of returning null.
            var screen = (Control)Activator.CreateInstance(Type.GetType(typeName, true));
            screen.Dock = DockStyle.Fill;
            // The new screen is added before the old one is removed, so the form is never left
            // empty in between.
            _main.Controls.Add(screen);
            if (_screen != null)
            {
                _main.Controls.Remove(_screen);
                _screen.Dispose();
            }
            _screen = screen;
            // The controller starts only after the screen is in place and the old one is disposed.
            controller.Start(screen, data);
        }

        public void ShowStatusPopup(string text)
        {
            // Clears any earlier popup, so a new text replaces it rather than stacking on top.
            PopupTouchedOutside();
            Size size = _main.ClientSize;
            // Centred with a quarter of the width and two thirds of the height as margin: on an
            // 800x480 client area this gives left 100, top 160, width 600 and height 160.
            _popup = new Label { Text = text, BorderStyle = BorderStyle.FixedSingle, BackColor = Color.LightYellow, TextAlign = ContentAlignment.MiddleCenter,
                                 Bounds = new Rectangle(size.Width / 8, size.Height / 3, size.Width * 3 / 4, size.Height / 3) };
            _main.Controls.Add(_popup);
            _popup.BringToFront();
        }

        public bool StatusPopupShown()
        {
            return _popup != null;
        }

        public void PopupTouchedOutside()
        {
            // No-op when nothing is shown, so a touch outside can be reported at any time.
            if (_popup == null)
                return;
            _main.Controls.Remove(_popup);
            _popup.Dispose();
            _popup = null;
        }
    }
}
