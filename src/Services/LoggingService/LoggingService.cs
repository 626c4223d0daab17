/*
 * Sends each message to an application logger and a portal logger, either of which may be null and
 * is then skipped. Errors reach the portal as critical messages with the exception text and stack
 * trace, which are empty for a null exception.
 */
using System;
using Fenvaza.Interface.v1.ApplicationLogger;
using Fenvaza.Pathfinder.Services.LoggingService.PortalLogger;

namespace Fenvaza.Pathfinder.Services.LoggingService
{
    public class LoggingService : ILoggingService
    {
        private IApplicationLogger applicationLogger;
        private IPortalLogger portalLogger;

        public LoggingService(IApplicationLogger applicationLogger = null)
        {
            SetApplicationLogger(applicationLogger);
        }

        public void Log(string message)
        {
            applicationLogger?.Log(message);
            portalLogger?.Log(message);
        }

        public void LogError(string logMessage, Exception exception)
        {
            applicationLogger?.LogError(logMessage, exception);
            portalLogger?.LogCritical($"ERROR: {logMessage} {exception} CallStack: {exception?.StackTrace}");
        }

        /// <summary>
        /// The message before the swap goes to the old logger and the one after it to the new one;
        /// when called from the constructor, the first message has no application logger to reach.
        /// </summary>
        public void SetApplicationLogger(IApplicationLogger applicationLogger)
        {
            Log("Setting new Application logger");
            this.applicationLogger = applicationLogger;
            Log("New Application logger set");
        }

        public void SetPortalLogger(IPortalLogger portalLogger)
        {
            Log("Setting new Portal logger");
            this.portalLogger = portalLogger;
        }
    }
}
