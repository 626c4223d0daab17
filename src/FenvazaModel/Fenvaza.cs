using Fenvaza.Interface.v1;
using Fenvaza.Interface.v1.About;
using Fenvaza.Interface.v1.ApplicationLogger;
using Fenvaza.Interface.v1.Dataset;
using Fenvaza.Interface.v1.HealthCheck;
using Fenvaza.Pathfinder.FenvazaModel.AboutModel;
using Fenvaza.Pathfinder.FenvazaModel.HealthCheckModel;
using Fenvaza.Pathfinder.Services;
using Fenvaza.Pathfinder.Services.AcquisitionService;
using Fenvaza.Pathfinder.Services.ConnectionService;
using Fenvaza.Pathfinder.Services.DatasetService;
using Fenvaza.Pathfinder.Services.LicenseService;
using Fenvaza.Pathfinder.Services.LoggingService;
using Fenvaza.Pathfinder.Services.LoggingService.PortalLogger;
using Fenvaza.Pathfinder.Services.PortalSelectionService;
using Fenvaza.Pathfinder.Services.ProjectService;
using Fenvaza.Pathfinder.Services.SettingsService;
using Fenvaza.Pathfinder.Services.TokenAuthorizationService;
using System;
using System.IO;
using System.Reflection;

namespace Fenvaza.Pathfinder.FenvazaModel
{
    /// <summary>
    /// Entry point the host creates; every call is forwarded to services held in the process-wide
    /// FenvazaServices registry, so two Fenvaza instances share the same services.
    /// </summary>
    public class Fenvaza : IFenvaza
    {
        /// <summary>
        /// Looked up on each access rather than cached, so a registry reset by FenvazaServices.Dispose
        /// is picked up on the next call.
        /// </summary>
        private IDatasetService DatasetService => FenvazaServices.GetService<IDatasetService>();
        private ITokenAuthorizationService TokenAuthorizationService => FenvazaServices.GetService<ITokenAuthorizationService>();

        public string IdentityToken => TokenAuthorizationService.IdentityToken;

        /// <summary>
        /// Tell the assembly loader to load dependent assemblies from the directory where this dll lives.
        /// </summary>
        static Fenvaza() {
            // The handler is added once per AppDomain by the static constructor; dependencies
            // beside this dll are found even when the host loads it from another folder.
            AppDomain.CurrentDomain.AssemblyResolve += LoadFromSameFolder;
        }

        static Assembly LoadFromSameFolder(object sender, ResolveEventArgs args) {
            // Uses this assembly's own location, not the host's base directory, since the host
            // process usually lives elsewhere.
            string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var assemblyName = new AssemblyName(args.Name);
            string assemblyPath = Path.Combine(folderPath, assemblyName.Name + ".dll");
            // Returning null lets other resolve handlers or the normal failure take over when no
            // matching dll sits next to this one.
            return File.Exists(assemblyPath) ? Assembly.LoadFrom(assemblyPath) : null;
        }

        /// <summary>Creates the first instance of this <see cref="Fenvaza" />.</summary>
        public Fenvaza() :
            this(null)
        { }

        /// <summary>Create the first instance of this <see cref="Fenvaza" />.</summary>
        /// <param name="applicationLogger">Logger used by the Implementation</param>
        public Fenvaza(IApplicationLogger applicationLogger) {
            // Registration must come before Initialize, because HealthCheck's constructor already
            // resolves the connection service.
            RegisterServices(applicationLogger);
            Initialize();

            // Runs last so every service is registered before any of them starts.
            FenvazaServices.Current.InitializeServices();
            // Only now: the portal logger needs PortalSelectionService, which logs while it is created.
            FenvazaServices.GetService<ILoggingService>().SetPortalLogger(new PortalLogger());
        }

        private void RegisterServices(IApplicationLogger applicationLogger) {
            // A null logger is passed on as is; SetApplicationLogger can supply one later.
            FenvazaServices.RegisterService<ILoggingService>(() => new LoggingService(applicationLogger));
            FenvazaServices.RegisterService<IPortalSelectionService>(() => new PortalSelectionService());
            FenvazaServices.RegisterService<ISettingsService>(() => new SettingsService());
            FenvazaServices.RegisterService<ITokenAuthorizationService>(() => new TokenAuthorizationService());
            FenvazaServices.RegisterService<ILicenseService>(() => new LicenseService());
            FenvazaServices.RegisterService<IConnectionService>(() => new ConnectionService());
            FenvazaServices.RegisterService<IProjectService>(() => new ProjectService());
            FenvazaServices.RegisterService<IAcquisitionService>(() => new AcquisitionService());
            FenvazaServices.RegisterService<IDatasetService>(() => new DatasetService());
        }

        private void Initialize() {
            HealthCheck = new HealthCheck();
            About = new About();
        }

        public void Dispose() {
            // Clears the shared registry, which ends the services for every Fenvaza instance in the
            // process, not just this one.
            FenvazaServices.Dispose();
        }

        /// <summary>Value indicating whether queuing is supported. If true, IDataset.SetupMethod can have value "Queued". Otherwise, it can only have value "Explicit Setup"</summary>
        public bool IsQueuingSupported => true;

        /// <summary>Value indicating whether the dataset imeplements a <see cref="IDatasetConfig"/></summary>
        public bool HasDatasetParameters => false;

        /// <summary>
        /// Verify the API key
        /// </summary>
        public bool VerifyAccessToken(string applicationAccessToken) {
            // Gate for the host; the identity token and dataset calls rely on this verification
            // having taken place.
            return TokenAuthorizationService.VerifyApplicationAccessToken(applicationAccessToken);
        }

        /// <inheritdoc/>
        public IDataset CreateDataset() {
            return DatasetService.CreateNewDataset();
        }

        /// <inheritdoc/>
        public IDataset CreateDataset(Guid templateDatasetId) {
            return DatasetService.CreateNewDatasetBasedOnPreviousDataset(templateDatasetId);
        }

        /// <inheritdoc/>
        public bool IsDatasetCloningSupported => true;

        /// <inheritdoc/>
        public IDataset GetDataset(Guid datasetId) {
            return DatasetService.GetExistingDataset(datasetId);
        }

        public void SetApplicationLogger(IApplicationLogger applicationLogger) {
            FenvazaServices.GetService<ILoggingService>().SetApplicationLogger(applicationLogger);
        }

        public IHealthCheck HealthCheck { get; private set; }
        public IAbout About { get; private set; }
    }
}
