using System;
using System.Diagnostics;

namespace JallavexUpgradeProject.Logger
{
    public static class LoggerManager
    {
        public const string Source = "Jallavex";

        /// <summary>
        /// Writes to the event log under the source "Jallavex", as the rest of the code logs. Under
        /// Mono the log is kept only with MONO_EVENTLOG_TYPE set (local:folder keeps it in files).
        /// A log that cannot be written goes to the standard error instead.
        /// </summary>
        public static void WriteMessage(string message, EventLogEntryType type)
        {
            try
            {
                EventLog.WriteEntry(Source, message, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(type + ": " + message + " (event log: " + e.Message + ")");
            }
        }
    }
}
