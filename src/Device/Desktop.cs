using System.Drawing;
using System.Windows.Forms;
using Platform;

namespace TM1.Device
{
    public class Desktop
    {
        private static byte _onLevel;
        private static byte _offLevel;

        public static bool BacklightIsOff { get; private set; }

        /// <summary>
        /// Places the main form at the screen's origin, and keeps the backlight levels.
        /// </summary>
        public static void Init(Form mainForm, byte onLevel, byte offLevel)
        {
            mainForm.Location = Point.Empty;
            _onLevel = onLevel;
            _offLevel = offLevel;
        }

        /// <summary>
        /// The backlight is off when set at or below the off level.
        /// </summary>
        public static void SetBackLight(byte level)
        {
            Terminal.SetBacklight(level);
            BacklightIsOff = level <= _offLevel;
        }

        public static void SetBackLightOn()
        {
            SetBackLight(_onLevel);
        }

        public static void SetBackLightToOffValue()
        {
            SetBackLight(_offLevel);
        }

        public static void HideTaskBar()
        {
            Terminal.HideTaskBar();
        }

        public static Size GetScreenSize()
        {
            return Screen.PrimaryScreen.Bounds.Size;
        }
    }
}
