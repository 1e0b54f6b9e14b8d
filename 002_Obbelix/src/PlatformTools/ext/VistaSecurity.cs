using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    /// <summary>
    /// Windows UAC: the shield on a button, the administrator check and the elevated restart.
    /// </summary>
    public static class VistaSecurity
    {
        private const int BCM_SETSHIELD = 0x160C;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// UAC exists on Windows NT 6.0 (Vista) and later.
        /// </summary>
        public static bool Supported
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
        }

        public static bool IsAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts this program again with administrator rights; false when the user refused.
        /// </summary>
        public static bool RestartElevated()
        {
            try
            {
                Process.Start(new ProcessStartInfo(Application.ExecutablePath) { Verb = "runas", UseShellExecute = true });
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the UAC shield on a button with FlatStyle.System.
        /// </summary>
        public static void SetButtonIconUAC(Button button)
        {
            SendMessage(button.Handle, BCM_SETSHIELD, IntPtr.Zero, new IntPtr(1));
        }
    }
}
