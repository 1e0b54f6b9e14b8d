using System;
using System.Reflection;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    /// <summary>
    /// Сообщения пользователю и главная форма программы.
    /// </summary>
    public static class GuiHelper
    {
        /// <summary>
        /// Заголовок сообщений.
        /// </summary>
        public static string ProductName { get; set; }

        /// <summary>
        /// Главная форма: the first form the program opened.
        /// </summary>
        public static Form MainForm => Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;

        public static void ShowDialog(string text, bool showAsError)
        {
            MessageBox.Show(MainForm, text, ProductName, MessageBoxButtons.OK, showAsError ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }

        /// <summary>
        /// A yes/no question; true when the user answers yes.
        /// </summary>
        public static bool ShowDialogQuery(string text, bool showAsError)
        {
            return MessageBox.Show(MainForm, text, ProductName, MessageBoxButtons.YesNo, showAsError ? MessageBoxIcon.Error : MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public static void EnableDoubleBuffered(Control control)
        {
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(control, true, null);
        }
    }
}
