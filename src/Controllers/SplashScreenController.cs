/*
 * Shows the runtime version in the screen's child named Version; RunTime must be initialised
 * first.
 */
using System.Windows.Forms;
using TM1.Configuration;
using TM1.Interfaces;

namespace TM1.Controllers
{
    public class SplashScreenController : IController
    {
        public void Start(Control screen, object data)
        {
            screen.Controls["Version"].Text = RunTime.GetRunTime().Version;
        }
    }
}
