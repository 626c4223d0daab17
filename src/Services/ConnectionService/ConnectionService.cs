/*
 * Tracks whether the portal link is usable by copying its Detector's readiness into IsConnected
 * and raising IsConnectedChanged on each change. Disposing stops the Detector and, if still
 * connected, reports the disconnect and closes the portal connection.
 */
using System;
using Fenvaza.Pathfinder.Services.LoggingService;
using Fenvaza.Pathfinder.Services.PortalSelectionService;

namespace Fenvaza.Pathfinder.Services.ConnectionService
{
    public class ConnectionService : IConnectionService, IDisposable
    {
        private IPortalSelectionService portalSelectionService => FenvazaServices.GetService<IPortalSelectionService>();

        /// <summary>
        /// Created before the constructor body runs, so its first connection check happens before
        /// the handler is attached; the constructor copies the state after subscribing to cover
        /// that.
        /// </summary>
        public Detector.Detector Detector { get; } = new Detector.Detector();

        private bool isConnected = false;

        public event EventHandler IsConnectedChanged;

        public ConnectionService()
        {
            Log.Info("Connecting to Portal server...");
            Detector.IsDetectorReadyChanged += Detector_IsDetectorReadyChanged;
            IsConnected = Detector.IsDetectorReady;
        }

        private void Detector_IsDetectorReadyChanged(object sender, EventArgs e)
        {
            Log.Info($"Connection Service: {(Detector.IsDetectorReady ? "Connected" : "Disconnected")} to PathFinder");
            IsConnected = Detector.IsDetectorReady;
        }

        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            private set
            {
                if (isConnected == value) 
                    return;
                
                isConnected = value;
                IsConnectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The Detector is disposed first so no timer check can change the state during the
        /// disconnect; IsConnectedChanged fires with false before DisconnectFromPathfinder is
        /// called.
        /// </summary>
        public void Dispose()
        {
            Detector?.Dispose();

            if (!isConnected)
                return;
            
            Log.Info("Disconnecting from PathFinder");
            IsConnected = false;
            portalSelectionService.DisconnectFromPathfinder();
        }
    }
}
