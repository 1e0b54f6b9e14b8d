using System;
using System.Threading;
using PlatformTools.ext;

static partial class Program
{
    private sealed partial class CallbackHolder
    {
        private static volatile bool quitting;

        /// <summary>
        /// Quit hook: ends the single-instance watch and lets the program quit.
        /// </summary>
        public bool OnQuit()
        {
            quitting = true;
            singleInstanceEvent?.Set();
            return true;
        }

        /// <summary>
        /// Background job started with the program: each time another copy started against the
        /// same database signals the shared event, the exit handlers bring this copy's window
        /// back.
        /// </summary>
        public void WatchOtherInstances()
        {
            EventWaitHandle instanceEvent = singleInstanceEvent;
            while (instanceEvent != null && instanceEvent.WaitOne() && !quitting)
            {
                Action handlers = exitHandlers;
                if (handlers != null && GuiHelper.MainForm != null)
                    ProcessHelper.Invoke(handlers, false);
            }
        }
    }
}
