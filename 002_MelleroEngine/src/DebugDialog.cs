namespace Mellero.Engine
{
    /// <summary>
    /// The test play's debug log window; LogEntry.LogType is the kind of a line GameMain.PushLog writes.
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
        }
    }
}
