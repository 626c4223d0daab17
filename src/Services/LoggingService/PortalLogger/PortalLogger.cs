/*
 * Forwards log and critical messages to the portal, prefixing each with "[Fenvaza.PathFinder]" and
 * passing empty strings and zero for the remaining arguments.
 */
using Fenvaza.Pathfinder.Services.PortalSelectionService;

namespace Fenvaza.Pathfinder.Services.LoggingService.PortalLogger
{
    public class PortalLogger : IPortalLogger
    {
        private IPortalSelectionService portalSelectionService => FenvazaServices.GetService<IPortalSelectionService>();

        public void Log(string message)
        {
            portalSelectionService.LogPortal($"[Fenvaza.PathFinder] {message}", "", "", 0);
        }

        public void LogCritical(string message)
        {
            portalSelectionService.LogCritical($"[Fenvaza.PathFinder] {message}", "", "", 0);
        }
    }
}
