/*
 * Touch controls whose colours come from static defaults, which must be set before the controls
 * are made. Button swaps to the selected colours on mouse down and back on mouse up, and can raise
 * Click on mouse down. The other classes only hold statics for colours, options and a desktop
 * reference.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TM1.Controls
{
    /// <summary>
    /// A touch screen button: the selected colours while pressed, and optionally the click on
    /// mouse down.
    /// </summary>
    public class Button : System.Windows.Forms.Button
    {
        public static Color DefaultUnSelectedBackColor;
        public static Color DefaultSelectedBackColor;
        public static Color DefaultSelectedForeColor;
        public static bool UseMouseDown;
        public static bool UseMouseUpWorkaround;

        private Color _unselectedForeColor;
        private bool _dropNextClick;

        public Button()
        {
            // Only the back colour is set here; the fore colour is recorded at each press so that
            // mouse up can restore it.
            BackColor = DefaultUnSelectedBackColor;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _unselectedForeColor = ForeColor;
            BackColor = DefaultSelectedBackColor;
            ForeColor = DefaultSelectedForeColor;
            base.OnMouseDown(e);
            if (UseMouseDown)
            {
                // Calls the base OnClick, not this class's, so the drop flag can't swallow this
                // click.
                base.OnClick(EventArgs.Empty);
                // The click of the mouse up that follows is then dropped.
                _dropNextClick = UseMouseUpWorkaround;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            BackColor = DefaultUnSelectedBackColor;
            ForeColor = _unselectedForeColor;
            base.OnMouseUp(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // Only one click is dropped; after that, clicks pass again.
            if (_dropNextClick)
                _dropNextClick = false;
            else
                base.OnClick(e);
        }
    }

    public class FormHeader : Label
    {
        public static new Color DefaultBackColor;
        public static Color DefaultTextColor;

        public FormHeader()
        {
            // The statics are read at construction, so changing them later doesn't recolour
            // existing headers.
            BackColor = DefaultBackColor;
            ForeColor = DefaultTextColor;
            TextAlign = ContentAlignment.MiddleCenter;
        }
    }

    public class FareButton : Button
    {
        public static bool IndicateFareUsed;
    }

    public class NumberPad : UserControl
    {
        public static Color DefaultUnSelectedBackColor;
        public static Color DefaultSelectedBackColor;
        public static Color DefaultUnSelectedForeColor;
        public static TM1.Device.Desktop Desktop;
    }

    public class TextPanel : Panel
    {
        public static bool UseStandardTextBox;
    }

    public static class TextEditHelper
    {
        public static TM1.Device.Desktop Desktop;
    }
}
