using System;

namespace Fenvaza.Pathfinder.Services.LoggingService
{
    /// <summary>
    /// Static facade over the registered logging service, so any class can log without holding a
    /// reference to it.
    /// </summary>
    internal static class Log
    {
        /// <summary>
        /// Resolved on every call, so after a registry reset the newly registered service is used.
        /// </summary>
        private static ILoggingService loggingService => FenvazaServices.GetService<ILoggingService>();

        public static void Info(string logMessage)
        {
            loggingService.Log(logMessage);
        }

        public static void Error(string logMessage, Exception exception = null)
        {
            loggingService.LogError(logMessage, exception);
        }
    }
}
