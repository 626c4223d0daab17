/*
 * Writes plain and error log entries, and accepts the application and portal loggers to which
 * output can be routed.
 */
using Fenvaza.Pathfinder.Services.LoggingService.PortalLogger;
using System;
using Fenvaza.Interface.v1.ApplicationLogger;

namespace Fenvaza.Pathfinder.Services.LoggingService
{
    public interface ILoggingService
    {
        void Log(string message);
        void LogError(string logMessage, Exception exception);
        void SetApplicationLogger(IApplicationLogger applicationLogger);
        void SetPortalLogger(IPortalLogger portalLogger);
    }
}
