/*
 * Reports plug-in health from two shared services: the license check wins, then connection state
 * picks Connected or NotReady, and Hint gives a matching message. The constructor subscribes to
 * connection and detector-readiness changes and raises both StatusChanged and HintChanged for
 * either one, so listeners re-read both properties.
 */
using Fenvaza.Interface.v1.HealthCheck;
using Fenvaza.Pathfinder.Services;
using Fenvaza.Pathfinder.Services.ConnectionService;
using Fenvaza.Pathfinder.Services.LicenseService;
using System;

namespace Fenvaza.Pathfinder.FenvazaModel.HealthCheckModel
{
    public class HealthCheck : IHealthCheck
    {
        /// <summary>
        /// Resolved from the registry on each access, as in Fenvaza.
        /// </summary>
        private IConnectionService ConnectionService => FenvazaServices.GetService<IConnectionService>();
        private ILicenseService LicenseService => FenvazaServices.GetService<ILicenseService>();

        /// <summary>
        /// The getters resolve services from the registry, so Fenvaza builds this object only after
        /// RegisterServices.
        /// </summary>
        public HealthCheck() {
            ConnectionService.IsConnectedChanged += (object sender, EventArgs args) => {
                StatusChanged?.Invoke(this, EventArgs.Empty);
                HintChanged?.Invoke(this, EventArgs.Empty);
            };
            // Detector readiness does not feed Status or Hint directly, but both events still fire
            // so listeners re-read them.
            ConnectionService.Detector.IsDetectorReadyChanged += (object sender, EventArgs args) => {
                StatusChanged?.Invoke(this, EventArgs.Empty);
                HintChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        public HealthStatus Status {
            get {
                // Example: unlicensed but connected still gives NotLicensed, because this check
                // returns first.
                if (!LicenseService.IsLicensed) {
                    return HealthStatus.NotLicensed;
                }

                if (ConnectionService.IsConnected) {
                    return HealthStatus.Connected;
                } else {
                    return HealthStatus.NotReady;
                }
            }
        }

        public event EventHandler StatusChanged;

        public string Hint {
            get {
                if (!LicenseService.IsLicensed) {
                    return "Invalid PathFinder license";
                }

                if (ConnectionService.IsConnected) {
                    return "Connected to Pathfinder";
                } else {
                    return "Cannot connect to Pathfinder";
                }
            }
        }

        public event EventHandler HintChanged;
    }
}
