/*
 * Forwards messages to a single NLog logger and gates each call on two static flags. EnabledLog
 * must be true for anything to be logged, and Debug-level calls also need IsLogDebug. Both flags
 * start false, so nothing is logged until they are set, which LSettings.LoadSettings does from the
 * settings file.
 */
using System;
using NLog;

namespace Logging
{
    public static class Logger
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used as the message text when an exception is logged without one of its own.
        /// </summary>
        private const string defaultMessage = "Exception:";
        public static bool IsLogDebug { get; set; }
        public static bool EnabledLog { get; set; }
        /// <summary>
        /// Behaves exactly like Debug(string): it logs at Debug level and needs both flags.
        /// </summary>
        public static void AddMessage(string message)
            {
            if (EnabledLog && IsLogDebug)
                Log.Debug(message);    
        }
        /// <summary>
        /// Logs at Error level with the fixed prefix and ignores IsLogDebug.
        /// </summary>
        public static void AddMessage(Exception ex)
            {
            if(EnabledLog)
                Log.Error(defaultMessage, ex);
        }               
        public static void Trace(string message)
        {
            if (EnabledLog)
            Log.Trace(message);
        }
        public static void Debug(string message)
            {
            if (EnabledLog && IsLogDebug)
                Log.Debug(message);
        }
        public static void Info(string message)
            {
            if (EnabledLog)
                Log.Info(message);
            }
        public static void Warn(string message)
        {
            if (EnabledLog)
                Log.Warn(message);
        }
        public static void Error(string message)
        {
            if (EnabledLog)
                Log.Error(message);
        }
        public static void Fatal(string message)
        {
            if (EnabledLog)
                Log.Fatal(message);
        }
        public static void Trace(Exception ex, string message = defaultMessage)
        {
            if (EnabledLog)
                Log.Trace(message, ex);
        }
        /// <summary>
        /// Of the exception overloads, only this one also requires IsLogDebug.
        /// </summary>
        public static void Debug(Exception ex, string message = defaultMessage)
        {
            if (EnabledLog && IsLogDebug)
                Log.Debug(message, ex);
        }
        public static void Info(Exception ex, string message = defaultMessage)
        {
            if (EnabledLog)
                Log.Info(message, ex);   
        }
        public static void Warn(Exception ex, string message = defaultMessage)
        {
            if (EnabledLog)
                Log.Warn(message, ex);
        }
        public static void Error(Exception ex, string message = defaultMessage)
        {
            if (EnabledLog)
                Log.Error(message, ex);
        }
        public static void Fatal(Exception ex, string message = defaultMessage)
        {
            if (EnabledLog)
                Log.Fatal(message, ex);
        }
    }
}
