/*
 * Writes each log entry as one line to the Trace listeners, with the default listener also writing
 * to the given file; ClearLogs does nothing.
 */
using System.Diagnostics;

namespace TalroRix.Contexer
{
    class TraceLogSink : ILogSink
    {
        public TraceLogSink(string logPath)
        {
            var t = (DefaultTraceListener)Trace.Listeners["Default"];
            t.LogFileName = logPath;
        }

        public void Add(LogEntry log)
        {
            Trace.WriteLine(log.ToLogString());
        }

        public void ClearLogs()
        {
        }
    }
}
