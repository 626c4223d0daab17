/*
 * A service container. Factories are registered per type, initialized together, and callers can
 * wait for or be notified of initialization before resolving services.
 */
using System;

namespace Fenvaza.Pathfinder.Services.ServiceContainer
{
    public interface IServiceLocator : IDisposable
    {
        void RegisterService<T>(Func<object> serviceCreator);

        bool IsServiceRegistered<T>();
        T GetService<T>();

        void InitializeServices();
        event EventHandler ServicesIntitialized;
        bool IsServicesInitialized { get; }
        void WaitForServiceInitialized();

    }
}
