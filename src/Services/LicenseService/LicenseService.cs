/*
 * Keeps IsLicensed in line with the portal's license answer. It checks at construction if already
 * connected, and again each time the connection comes up. Losing the connection does not reset the
 * flag.
 */
using Fenvaza.Pathfinder.Services.ConnectionService;
using Fenvaza.Pathfinder.Services.LoggingService;
using Fenvaza.Pathfinder.Services.PortalSelectionService;

namespace Fenvaza.Pathfinder.Services.LicenseService
{
    public class LicenseService : ILicenseService
    {
        const int optionRendario_3D = 11;

        IConnectionService ConnectionService => FenvazaServices.GetService<IConnectionService>();
        
        IPortalSelectionService portalSelectionService => FenvazaServices.GetService<IPortalSelectionService>();

        public LicenseService()
        {
            ConnectionService.IsConnectedChanged += ConnectionService_IsConnectedChanged;

            if (ConnectionService.IsConnected)
            {
                CheckLicense();                
            }
        }

        private void ConnectionService_IsConnectedChanged(object sender, System.EventArgs e)
        {
            if(ConnectionService.IsConnected)
            {
                CheckLicense();
            }
        }

        /// <summary>
        /// Only an Error result marks the option unlicensed; any other return code counts as
        /// licensed.
        /// </summary>
        private void CheckLicense()
        {
            Log.Info("Checking Pathfinder license");
            
            if (portalSelectionService.TEVB_CheckLicenseKey(optionRendario_3D) == portalSelectionService.Error)
            {
                Log.Error("Invalid Pathfinder License Key");
                IsLicensed = false;
                return;
            }

            Log.Info("Pathfinder License OK");
            IsLicensed = true;
        }

        public bool IsLicensed { get; set; }
    }
}
