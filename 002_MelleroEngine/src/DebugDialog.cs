using System;
using System.Collections.Generic;

namespace Mellero.Engine
{
    /// <summary>
    /// The test play's debug log: the last MAX_LOG entries pushed through GameMain.PushLog.
    /// </summary>
    public class DebugDialog : DebugBaseDialog
    {
        public class LogEntry
        {
            public enum LogType
            {
                INFO,
                EVENT,
                SHEET,
            }

            public LogType type;
            public string sender;
            public string message;
            // False for entries pushed by plugin scripts.
            public bool isSystem;
            public DateTime time = DateTime.Now;
        }

        const int MAX_LOG = 1000;
        public static readonly List<LogEntry> sLogs = new List<LogEntry>();

        internal static void PushLog(LogEntry entry)
        {
            lock (sLogs)
            {
                sLogs.Add(entry);
                if (sLogs.Count > MAX_LOG)
                    sLogs.RemoveAt(0);
            }
        }
    }
}
