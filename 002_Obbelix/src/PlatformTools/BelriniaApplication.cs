/*
 * Applies process-wide Windows Forms setup once: Russian culture for the thread and application,
 * GDI+ text rendering off by default, and visual styles on Windows NT 5.1 or later. A second
 * construction throws.
 */
using System;
using System.Drawing.Printing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace PlatformTools {
    public sealed class BelriniaApplication {

        /// <summary>
        /// Путь нативов по умолчанию.
        /// </summary>
        public const string NATIVES_DEFAULT = "";
        /// <summary>
        /// Нативы отключены.
        /// </summary>
        public const string NATIVES_DISABLED = null;


        private static BelriniaApplication instance;
        /// <summary>
        /// Инициализация новой платформы.
        /// </summary>
        /// <param name="nativesRelativePath">Путь к нативам относительно текущей папки.</param>
        public BelriniaApplication(string nativesRelativePath)
        {
            const string CURRENT_LCID = "ru-RU";
            Thread.CurrentThread.CurrentCulture = new CultureInfo(CURRENT_LCID);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(CURRENT_LCID);
            Application.CurrentCulture = new CultureInfo(CURRENT_LCID);

            if (instance != null) 
                throw new InvalidOperationException("Application already initialized!");
            instance = this;

            // Windows Forms throws if this runs after the first window exists, so Program
            // constructs this before the form.
            Application.SetCompatibleTextRenderingDefault(false);

            if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                // Version 5.0 fails both tests and 6.0 passes the first, so only 5.1 and later get
                // visual styles.
                if ((Environment.OSVersion.Version.Major > 5) || (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1))
                    Application.EnableVisualStyles();
            }
        }
    }
}
