using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    /// <summary>
    /// Процесс программы: its end, restart, the primary (UI) thread and the programs it runs.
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

        /// <summary>
        /// Starts a new copy of the program with the same arguments, then ends this one, once the
        /// quit hook agrees as for a Quit. Under Mono the process is the mono runtime, so the entry
        /// assembly's path goes first.
        /// </summary>
        public static void Restart()
        {
            if (quitHook != null && !quitHook())
                return;
            string[] args = Environment.GetCommandLineArgs();
            string fileName = Assembly.GetEntryAssembly().Location;
            var arguments = new StringBuilder();
            if (Type.GetType("Mono.Runtime") != null)
            {
                arguments.Append(Quote(fileName));
                fileName = Process.GetCurrentProcess().MainModule.FileName;
            }
            for (int i = 1; i < args.Length; i++)
                arguments.Append(arguments.Length > 0 ? " " : string.Empty).Append(Quote(args[i]));

            Process.Start(new ProcessStartInfo(fileName, arguments.ToString()) { UseShellExecute = false });
            Terminate();
        }

        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// On the primary (UI) thread pumps the pending messages and yields a millisecond;
        /// elsewhere only sleeps a millisecond.
        /// </summary>
        public static void ThreadIdle()
        {
            if (IsPrimaryThread)
                Application.DoEvents();
            Thread.Sleep(1);
        }

        /// <summary>
        /// Runs the action synchronously on the main form's UI thread (directly when already there
        /// or when there is no main form). showLog = log an exception before it propagates.
        /// </summary>
        public static void Invoke(Action action, bool showLog)
        {
            try
            {
                Form form = GuiHelper.MainForm;
                if (form == null || !form.InvokeRequired)
                    action();
                else
                    form.Invoke(action);
            }
            catch (Exception ex) when (showLog)
            {
                Logging.Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Starts the program without waiting; false when it could not start.
        /// </summary>
        public static bool ExecuteProgramAsync(string fileName, string arguments, Dictionary<string, string> environment)
        {
            try
            {
                var info = new ProcessStartInfo(fileName, arguments ?? string.Empty);
                if (environment != null)
                {
                    info.UseShellExecute = false;
                    foreach (KeyValuePair<string, string> variable in environment)
                        info.EnvironmentVariables[variable.Key] = variable.Value;
                }
                using (Process.Start(info))
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, fileName);
                return false;
            }
        }

        /// <summary>
        /// Runs the program to its end: its exit code, with its standard output and error text in
        /// output; -1 (and the reason in output) when it could not start.
        /// </summary>
        public static int ExecuteProgram(string fileName, string arguments, Dictionary<string, string> environment, ref string output)
        {
            var info = new ProcessStartInfo(fileName, arguments ?? string.Empty)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (environment != null)
            {
                foreach (KeyValuePair<string, string> variable in environment)
                    info.EnvironmentVariables[variable.Key] = variable.Value;
            }

            Process process;
            try
            {
                process = Process.Start(info);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, fileName);
                output = ex.Message;
                return -1;
            }

            using (process)
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public static int ExecuteProgram(string fileName, string arguments, Dictionary<string, string> environment)
        {
            string output = null;
            return ExecuteProgram(fileName, arguments, environment, ref output);
        }

        private static string Quote(string argument)
        {
            return "\"" + argument.Replace("\"", "\\\"") + "\"";
        }
    }
}
