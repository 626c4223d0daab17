/*
 * Keeps IsDetectorReady current by checking the portal when it is built and on a 30-second timer.
 * A check is skipped while an acquisition runs; otherwise it connects if not ready, disconnects on
 * failure, and then asks the hardware whether it is ready. IsDetectorReadyChanged fires only when
 * the value flips, on whichever thread ran the check.
 */
using System;
using System.Threading;
using Fenvaza.Pathfinder.Services.AcquisitionService;
using Fenvaza.Pathfinder.Services.LoggingService;
using Fenvaza.Pathfinder.Services.PortalSelectionService;

namespace Fenvaza.Pathfinder.Services.ConnectionService.Detector
{
    public class Detector : IDisposable
    {
        private IAcquisitionService acquisitionService => FenvazaServices.GetService<IAcquisitionService>();
        private IPortalSelectionService portalSelectionService => FenvazaServices.GetService<IPortalSelectionService>();

        private Timer timer;

        public Detector()
        {
            CheckConnection();

            // The zero due time makes the timer run a second check at once on a pool thread, right
            // after the one the constructor has just done.
            timer = new Timer((state) => TimerTick(), null, TimeSpan.Zero, TimeSpan.FromSeconds(30));
        }

        private bool isDisposed;

        /// <summary>
        /// Runs under the lock that Dispose takes, so Dispose waits for a running check and no
        /// check starts after it.
        /// </summary>
        private void TimerTick()
        {
            lock (this)
                if (!isDisposed)
                    CheckConnection();
        }

        /// <summary>
        /// Leaves IsDetectorReady unchanged while an acquisition runs. When not ready it first
        /// tries ConnectToPathfinder; a failed connect disconnects and marks it not ready without
        /// asking the hardware. Only a NoError answer from the hardware sets it ready.
        /// </summary>
        private void CheckConnection()
        {
            if (acquisitionService.IsAcquiring)
            {
                Log.Info("Acquisition is running. Skipping IsDetectorReady");
                return;
            }

            if (!IsDetectorReady)
            {
                Log.Info("Connecting to Pathfinder...");
                
                if(portalSelectionService.ConnectToPathfinder())
                {
                    Log.Info("Connected");
                }
                else
                {
                    Log.Info("Could not connect to Pathfinder");
                    portalSelectionService.DisconnectFromPathfinder();
                    IsDetectorReady = false;
                    return;                    
                }
            }

            Log.Info("IsDetectorReady....");
            if (portalSelectionService.IsDetectorReady() == portalSelectionService.NoError)
            {
                Log.Info("IsDetectorReady() Hardware OK");
                IsDetectorReady = true;
            }
            else
            {
                IsDetectorReady = false;
                Log.Info("IsDetectorReady()...Error - not ready");
            }
        }

        private bool isDetectorReady = false;
        public bool IsDetectorReady
        {
            get { return isDetectorReady; }
            private set
            {
                if (value == isDetectorReady) 
                    return;
                
                isDetectorReady = value;
                IsDetectorReadyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsDetectorReadyChanged;

        /// <summary>
        /// Disposing the timer stops further ticks; the portal connection is not closed here.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                isDisposed = true;
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
