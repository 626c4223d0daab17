using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Fenvaza.Pathfinder.Services.ServiceContainer
{
    /// <summary>
    /// The default service locator that is used by <see cref="FenvazaServices"/>
    /// </summary>
    /// <remarks>
    /// This will: 
    /// <list type="bullet">
    /// <item><description>intiailize services</description></item>
    /// <item><description>wait for services to be intitialized</description></item>
    /// <item><description>provide access to services by type.</description></item>
    /// </list>
    /// <para>Extensions generally will use FenvazaServices to gain access to the currently 
    /// registered service locator.</para>
    /// </remarks>
    public class ServiceLocator : IServiceLocator
    {
        /// <summary>
        /// Set once by InitializeServices and never cleared, so WaitForServiceInitialized returns
        /// at once after the first initialization.
        /// </summary>
        public bool IsServicesInitialized { get; private set; }
        private readonly Mutex serviceInitializationMutex = new Mutex();

        /// <summary>
        /// Creator delegates by service type; each delegate object also serves as the lock that
        /// stops two threads running the same creator together.
        /// </summary>
        private readonly Dictionary<Type, Func<object>> registeredServices = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object> ();

        /// <summary>
        /// Registers a function that can be used to create a service instance of the specified service type T.
        /// </summary>
        /// <remarks>
        /// Pass a lambda for example will register the ISettingsService service.
        /// <code>registrations.RegisterService&lt;ISettingsService&gt;(() => new SettingsService());</code>
        /// </remarks>
        public void RegisterService<T>(Func<object> serviceCreator)
        {
            // Dictionary.Add throws ArgumentException on a second registration of the same type,
            // so a service cannot be replaced by registering again.
            lock (registeredServices)
                registeredServices.Add(typeof(T), serviceCreator);
        }

        public bool IsServiceRegistered<T>()
        {
            var serviceType = typeof(T);
            lock (registeredServices)
                return registeredServices.ContainsKey(serviceType);
        }

        public T GetService<T> ()
        {
            var serviceType = typeof (T);

            bool isRegistered;
            lock (registeredServices)
                isRegistered = registeredServices.ContainsKey(serviceType);
            // An unregistered type throws instead of returning null; a registered creator that
            // returns null yields null (or throws on the cast for a value type T).
            if (!isRegistered)
                throw new KeyNotFoundException($"No service registered for type {serviceType}");

            bool isCreated;
            lock (services)
                isCreated = services.ContainsKey(serviceType);
            if (!isCreated)
            {
                // Locking on the delegate serializes calls to this creator without blocking
                // lookups of other types; a thread that waited there finds the service created
                // and does not run the creator again.
                lock (registeredServices [serviceType])
                {
                    lock (services)
                        isCreated = services.ContainsKey(serviceType);
                    if (!isCreated)
                    {
                        var serviceInstance = registeredServices [serviceType]();
                        lock (services)
                            services[serviceType] = serviceInstance;
                    }
                }
            }
            lock (services)
                return (T)services[serviceType];
        }

        public void InitializeServices ()
        {
            // Holding the mutex lets WaitForServiceInitialized block until this pass finishes; it
            // is released on every exit, so a throwing creator does not leave it held.
            serviceInitializationMutex.WaitOne();
            try
            {
                lock (registeredServices)
                {
                    foreach (KeyValuePair<Type, Func<object>> service in registeredServices)
                    {
                        // Services already created by GetService are kept, so initialization never
                        // replaces an instance a caller already holds. Checked under the creator's
                        // lock, as GetService does, so the two never both create it.
                        lock (service.Value)
                        {
                            bool isCreated;
                            lock (services)
                                isCreated = services.ContainsKey(service.Key);
                            if (!isCreated)
                            {
                                var serviceInstance = service.Value();
                                lock (services)
                                    services[service.Key] = serviceInstance;
                            }
                        }
                    }
                }
                OnServicesIntitialized();
            }
            finally
            {
                serviceInitializationMutex.ReleaseMutex();
            }
        }

        public event EventHandler ServicesIntitialized;
        private void OnServicesIntitialized ()
        {
            IsServicesInitialized = true;
            // Raised with a null sender, so handlers cannot use the sender to find the locator.
            ServicesIntitialized?.Invoke(null, EventArgs.Empty);
        }

        public void WaitForServiceInitialized()
        {
            // The WaitOne/ReleaseMutex pair blocks while InitializeServices holds the mutex; the
            // sleep keeps the loop from spinning if initialization has not started yet.
            while (!IsServicesInitialized)
            {
                serviceInitializationMutex.WaitOne();
                serviceInitializationMutex.ReleaseMutex();
                Thread.Sleep(1);
            }
        }

        public void Dispose()
        {
            serviceInitializationMutex?.Dispose();
            // Only created instances are disposed; registered but never requested services are not
            // created just to dispose them.
            foreach (var service in services.Values.OfType<IDisposable> ())
                service.Dispose();
        }
    }
}
