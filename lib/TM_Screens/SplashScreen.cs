using System.Drawing;
using System.Windows.Forms;
using TM1.Controls;

namespace TM_Screens
{
    /// <summary>
    /// The first screen: a header with the app's name, and the version in a label named Version.
    /// </summary>
    public class SplashScreen : UserControl
    {
        public SplashScreen()
        {
            Controls.Add(new Label { Name = "Version", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            Controls.Add(new FormHeader { Text = SharedConfiguration.Constants.AppExeNameTm1, Dock = DockStyle.Top });
        }
    }
}
