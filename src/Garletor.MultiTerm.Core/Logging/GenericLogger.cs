using System;
using System.Runtime.CompilerServices;
using log4net;

namespace Garletor.MultiTerm.Core.Logging
{
    /// <summary>
    /// Hands out log4net loggers and traces entry to and exit from methods at debug level.
    /// </summary>
    public static class GenericLogger
    {
        /// <summary>
        /// The logger named after the type.
        /// </summary>
        public static ILog GetLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }

        /// <summary>
        /// Logs that the calling method starts.
        /// </summary>
        public static void LogFunctionEntry(this ILog logger, [CallerMemberName] string method = "")
        {
            if (logger.IsDebugEnabled)
                logger.Debug("Entering " + method);
        }

        /// <summary>
        /// Logs that the calling method ends.
        /// </summary>
        public static void LogFunctionExit(this ILog logger, [CallerMemberName] string method = "")
        {
            if (logger.IsDebugEnabled)
                logger.Debug("Leaving " + method);
        }
    }
}
