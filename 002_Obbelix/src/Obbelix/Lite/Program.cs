/*
 * Sets up the platform with natives disabled before any window, then runs the launcher form.
 */
using PlatformTools;
using System;
using System.Windows.Forms;

namespace Obbelix.Lite
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            new BelriniaApplication(BelriniaApplication.NATIVES_DISABLED);
            Application.Run(new LauncherForm());
        }
    }
}
