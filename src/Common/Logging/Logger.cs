using System;
using System.Diagnostics;

namespace Logging
{
    /// <summary>
    /// Categories of the internal log, under the names the callers use.
    /// </summary>
    public enum InternalLogCategory
    {
        Trace,
        Debug,
        DEBUG,
        DEBUG_LOG,
        DEBUG_DETAIL,
        DebugInfo,
        Diagnostic,
        Method,
        General,
        Normal,
        Info,
        INFO,
        Information,
        InternalLogCategory_Info,
        Warning,
        WARNING,
        Error,
        ERROR,
        ERROR_LOG,
        NORMAL_ERROR,
        InternalLogCategory_Error,
        Exception
    }

    /// <summary>
    /// Writes the library's internal log.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Writes one line of the internal log through System.Diagnostics.Trace.
        /// </summary>
        public static void LogInternalMessage(InternalLogCategory category, string message, string className, string methodName)
        {
            try
            {
                Trace.WriteLine(string.Format("{0:o} [{1}] {2}.{3}: {4}", DateTime.Now, category, className, methodName, message));
            }
            catch
            {
            }
        }
    }
}
