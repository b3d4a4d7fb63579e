/*
 * Names log rotation modes: automatic, by size, hourly or daily.
 */
namespace Belveza.Diagnostics.Loggers
{
    public enum LogRotateOptions
    {
        Auto, Size, Hourly, Daily
    }
}
