using System;
using Fenvaza.Pathfinder.Services.ServiceContainer;

namespace Fenvaza.Pathfinder.Services
{
    /// <summary>
    /// Base class for FENVAZA services. In inherting FDIs <see cref="IAcquisitionMethod"/> from <see cref="IAcquisitionMethodService"/> FDIs can 
    /// access FENVAZA services. As well as FDIs the PathfidnerWorkFlow and any any code accessed from the same thread.
    /// </summary>
    /// <remarks>
    /// Services can be accessed either as properties within descendant of 
    /// <see cref="IAcquisitionMethodService" />, or via the Current property... this can be injected using
    /// <see cref="SetLocationProvider" /> or simply using the default built in <see cref="ServiceLocator" />
    /// 
    /// <para>A service is registered in the service container using a service creator delegate.  The service
    /// is not created until the service is first requested.  At that stage, it calls the service creator
    /// and stores the result internally.  Subsequent requests for the same service return the same object.</para>
    /// </remarks>
    public static class FenvazaServices
    {
        /// <summary>
        /// The default locator; Dispose replaces it, but a provider set with SetLocationProvider
        /// keeps returning whatever it was given.
        /// </summary>
        private static IServiceLocator serviceContainer = new ServiceLocator();
        /// <summary>
        /// The lambda reads the field on each call, so after Dispose swaps serviceContainer the
        /// default provider returns the new locator.
        /// </summary>
        private static Func<IServiceLocator> locationProvider = () => serviceContainer;

        /// <summary>
        /// Returns the current service locator.
        /// </summary>
        public static IServiceLocator Current { get { return locationProvider(); } }
        /// <summary>
        /// Return an instance of the specified service.
        /// </summary>
        public static T GetService<T>() where T : class
        {
            // Every call goes through the provider, so swapping the provider redirects later
            // lookups but not instances already handed out.
            return Current.GetService<T>();
        }
        /// <summary>
        /// Register an instance of a service to be returned for the type T.
        /// This is mainly here to allow testing of services to be dependency injected with 
        /// alternate instances of services.
        /// </summary>
        /// <param name="serviceCreator">Optional method to create an instance of the service.  This can be null
        /// meaning the service to be retrieved later will be null.</param>
        public static void RegisterService<T>(Func<object> serviceCreator)
        {
            // Registration goes to whichever locator the provider returns now; with a custom
            // provider, the default container never sees it.
            Current.RegisterService<T>(serviceCreator);
        }

        /// <summary>
        /// Register a delegate that allows an alternate Service Locator to be used.  The new service locator is returned by the passed
        /// Func and should not ever be NULL.
        /// </summary>
        public static void SetLocationProvider(Func<IServiceLocator> locationProvider)
        {
            // A null provider makes every later Current, GetService and RegisterService throw
            // NullReferenceException.
            FenvazaServices.locationProvider = locationProvider;
        }

        /// <summary>
        /// Reinitialize the default service locator
        /// </summary>
        public static void Dispose()
        {
            // Only the default container is disposed and rebuilt; a locator supplied through
            // SetLocationProvider is left untouched.
            serviceContainer.Dispose();
            serviceContainer = new ServiceLocator();
        }
    }
}
