/*
 * Writes normal and critical messages to a portal logger.
 */
namespace Fenvaza.Pathfinder.Services.LoggingService.PortalLogger
{
    public interface IPortalLogger
    {
        void Log(string message);
        void LogCritical(string message);
    }
}
