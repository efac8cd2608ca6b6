/*
 * Severity of a log entry; the tests expect Info entries to be left out of the log file.
 */
namespace WELROVO.Data
{
    public enum LogType
    {
        Info,
        Warning,
        Error,
        Fatal
    }
}
