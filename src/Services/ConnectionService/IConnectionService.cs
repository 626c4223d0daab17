/*
 * Reports whether the Pathfinder connection is up, exposes the detector, and raises an event
 * whenever the connection status changes.
 */
using System;

namespace Fenvaza.Pathfinder.Services.ConnectionService
{
    public interface IConnectionService : IDisposable
    {
        bool IsConnected { get; }

        Detector.Detector Detector { get; }

        event EventHandler IsConnectedChanged;
    }
}
