// Stand-in for the maker's crash reporting, which can't be had: the exception goes to the local
// log file of Debugging instead of the maker's servers.
using System;

namespace Logging
{
    public static class LoggingSentry
    {
        public static void CaptureExceptionAndMessage(Exception exception)
        {
            Debugging.Write($"{exception.GetType().FullName}: {exception.Message}{Environment.NewLine}{exception.StackTrace}");
        }
    }
}
