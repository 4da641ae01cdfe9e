/*
 * Keeps in memory the log entries whose CanBeShow is true, and can write all of them to the
 * Windows Application event log as a single error entry.
 */
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

namespace TalroRix.Contexer
{
    class MemoryLogSink : ILogSink
    {
        List<LogEntry> _exceptions = new List<LogEntry>();

        public MemoryLogSink()
        {
        }

        public void Add(LogEntry log)
        {
            if (log.CanBeShow)
                _exceptions.Add(log);
        }

        public void ClearLogs()
        {
            _exceptions.Clear();
        }

        internal void WriteToEventLog()
        {
            StringBuilder sb = new StringBuilder();
            foreach (LogEntry log in this._exceptions)
            {
                sb.AppendLine(log.ToLogString());
            }

            // An event source named after the product is registered in the Application log on
            // first use; EventLog.CreateEventSource needs administrative rights.
            if (!EventLog.SourceExists(Startup.ProductName))
            {
                EventLog.CreateEventSource(Startup.ProductName, "Application");
            }

            EventLog.WriteEntry(Startup.ProductName, sb.ToString(),
                EventLogEntryType.Error);
        }
    }
}
