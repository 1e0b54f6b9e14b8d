using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    /// <summary>
    /// Процесс программы: its end, restart and the primary (UI) thread.
    /// </summary>
    public static class ProcessHelper
    {
        private static readonly Thread primaryThread = Thread.CurrentThread;
        private static Func<bool> quitHook;

        public static bool IsPrimaryThread => Thread.CurrentThread == primaryThread;

        /// <summary>
        /// The hook asked before a Quit; false from it cancels the quit.
        /// </summary>
        public static void SetupQuitHook(Func<bool> hook)
        {
            quitHook = hook;
        }

        /// <summary>
        /// Ends the process at once.
        /// </summary>
        public static void Terminate()
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Ends the program once the quit hook agrees.
        /// </summary>
        public static void Quit()
        {
            if (quitHook == null || quitHook())
                Application.Exit();
        }

        public static void Restart() => throw new NotImplementedException();
        public static void Sleep(int milliseconds) => throw new NotImplementedException();
        public static void ThreadIdle() => throw new NotImplementedException();
        public static void Invoke(Action action, bool showLog) => throw new NotImplementedException();
        public static bool ExecuteProgramAsync(string fileName, string arguments, Dictionary<string, string> environment) => throw new NotImplementedException();
        public static int ExecuteProgram(string fileName, string arguments, Dictionary<string, string> environment, ref string output) => throw new NotImplementedException();
        public static int ExecuteProgram(string fileName, string arguments, Dictionary<string, string> environment) => throw new NotImplementedException();
    }
}
