namespace Renvilia.TestFacade {
    using System;
    using System.Net;
    using Common.Configuration.BigListStorage;
    using Enterprise.Configuration;
    using Enterprise.Configuration.Transport;
    using Enterprise.Common;
    using Enterprise.Common.Licensing;
    using Enterprise.Common.LiteContainer;
    using Enterprise.Common.LiteContainer.EagerInitialization;
    using Enterprise.Common.Logging;
    using Enterprise.Common.Services;
    using Enterprise.Common.Updater;
    using Enterprise.ObjectStore;
    using Enterprise.Scheduling.Remote;
    using BackupServices.ClientFacade;
    using Common.Configuration.ArchiveDeparting.Transport;
    using Common.Dashboard;
    using Configuration.SecurityForExchange.Antispam.BusinessRules;
    using Renvilia.Containers.TestFacade;
    using Statistics.Automation;

    /// <summary>
    /// Provides access to unified execution of the product features.
    /// </summary>
    public sealed class ServerApi : IDisposable {
        /// <summary>
        /// Created and owned by this instance, and disposed in Dispose.
        /// </summary>
        [Enterprise.Common.NotNull] private readonly ILiteContainer _container;
        [Enterprise.Common.NotNull] private readonly ServerApiFeaturesContainer _serverApiFeaturesContainer;

        private IFeatureAvailability _featureAvailability;

        /// <summary>
        /// Creates the product API instance with the specified system-wide logging components.
        /// </summary>
        /// <param name="componentLogger">
        /// Client component logging component for all subsystems used by product.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="componentLogger"/> is null.
        /// </exception>
        public ServerApi(IComponentLogger componentLogger)
                : this(componentLogger, string.Empty, null) {
        }

        /// <summary>
        /// Creates the product API instance with the specified system-wide logging components and services provider.
        /// </summary>
        /// <param name="componentLogger">
        /// Client component logging component for all subsystems used by product.
        /// </param>
        /// <param name="serverAddress"> Server to run this API instance against.</param>
        /// <param name="credential"> Credentials to be used.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="componentLogger"/> is null.
        /// </exception>
        public ServerApi(
                IComponentLogger componentLogger,
                [Enterprise.Common.NullIsOk] string serverAddress,
                [Enterprise.Common.NullIsOk] NetworkCredential credential) {
            // The container must exist before the features container is built on it.
            // OnProvidersRegistrationIsComplete is called only after that construction.
            _container = new StrictXmlOverridableLiteContainerFactory(componentLogger).CreateContainer("ServerApiFeaturesContainer");
            IEagerObjectsInitializer eagerObjectsInitializer = new EagerObjectsInitializer(_container);
            // A null or empty address falls back to "localhost". A null credential falls back to
            // the default network credentials of the current process. The one-argument constructor
            // relies on both fallbacks.
            _serverApiFeaturesContainer =
                    new ServerApiFeaturesContainer(
                            _container,
                            eagerObjectsInitializer,
                            componentLogger,
                            string.IsNullOrEmpty(serverAddress) ? "localhost" : serverAddress,
                            credential ?? CredentialCache.DefaultNetworkCredentials);
            // Called last, once ServerApiFeaturesContainer has been constructed against the
            // container.
            _container.OnProvidersRegistrationIsComplete();
        }

        /// <summary>
        /// A set of license operations provided by
        /// this API.
        /// </summary>
        public LicensingApi License {
            // Each access builds a new wrapper. Nothing is cached in these API getters except
            // FeatureAvailability.
            get { return new LicensingApi(_serverApiFeaturesContainer.LicensingProvider()); }
        }

        /// <summary>
        /// A set of configuration operations provided by
        /// this API.
        /// </summary>
        public ConfigurationApi Configuration {
            get { return new ConfigurationApi(_serverApiFeaturesContainer.SettingsService()); }
        }
        /// <summary>
        /// A set of operations with databases provided by
        /// this API.
        /// </summary>
        public DatabasesApi Databases {
            // Uses the cached FeatureAvailability, so installed components are read from
            // configuration once per ServerApi instance.
            get { return new DatabasesApi(ConfigurationManager, RemoteTaskManager, FeatureAvailability); }
        }
        /// <summary>
        /// A set of scan operations provided by
        /// this API.
        /// </summary>
        public ScannerApi Scanner {
            get {
                // The subset type manager is what scanners receive as their IObjectCreator.
                return new ScannerApi(new ScannerApiArguments(
                        ConfigurationManager,
                        _serverApiFeaturesContainer.SubsetTypeManager(),
                        ServiceProvider,
                        ObjectStore,
                        FeatureAvailability));
            }
        }
        /// <summary>
        /// Gets a configuration manager.
        /// </summary>
        public IConfigurationManager ConfigurationManager {
            // Each access asks the features container again. Whether the same object comes back
            // depends on that container.
            get { return _serverApiFeaturesContainer.ConfigurationManager(); }
        }
        /// <summary>
        /// Gets a big list subset modifier factory.
        /// </summary>
        public IClientSideBigListSubsetModifierFactory BigListSubsetModifierFactory {
            get { return _serverApiFeaturesContainer.BigListSubsetModifierFactory(); }
        }

        /// <summary>
        /// Gets a backup presentation provider.
        /// </summary>
        public IBackupPresentation BackupPresentation {
            get { return _serverApiFeaturesContainer.BackupPresentation(); }
        }

        /// <summary>
        /// Gets a compliance information transporter to server-side service.
        /// </summary>
        public IComplianceInformationProvider ComplianceInformationProvider {
            get { return _serverApiFeaturesContainer.ComplianceInformationProvider(); }
        }

        /// <summary>
        /// Gets a remote task manager.
        /// </summary>
        public IRemoteTaskManager RemoteTaskManager {
            get { return _serverApiFeaturesContainer.RemoteTaskManager(); }
        }

        /// <summary>
        /// Gets an antivirus bases age information calculator.
        /// </summary>
        public BasesAgeStatusCalculator AntivirusBasesAgeStatusCalculator {
            get { return _serverApiFeaturesContainer.AntivirusBasesStateCalculator(); }
        }

        /// <summary>
        /// Gets an antispam bases age information calculator.
        /// </summary>
        public BasesAgeStatusCalculator AntispamBasesAgeStatusCalculator {
            get { return _serverApiFeaturesContainer.AntispamBasesStateCalculator(); }
        }

        /// <summary>
        /// Gets an object encapsulating some server-side statistics manipulations.
        /// </summary>
        public IServerReportStatisticsDataLoader ServerReportStatisticsDataLoader {
            get { return _serverApiFeaturesContainer.ServerReportStatisticsDataLoader(); }
        }

        /// <summary>
        /// Gets an object encapsulating Dashboard services.
        /// </summary>
        public IDashboardDataProvider DashboardDataProvider {
            get { return _serverApiFeaturesContainer.DashboardDataProvider(); }
        }

        /// <summary>
        /// A service provider (staff may be useful for diagnostic purposes).
        /// </summary>
        private IProvider ServiceProvider {
            get { return _serverApiFeaturesContainer.ServiceProvider(); }
        }

        /// <summary>
        /// An object store (staff may be useful for diagnostic purposes).
        /// </summary>
        private IObjectStore ObjectStore {
            get { return _serverApiFeaturesContainer.ObjectStore(); }
        }

        /// <summary>
        /// Gets an instance of <see cref="IFeatureAvailability"/> object with
        /// information about available product features.
        /// </summary>
        public IFeatureAvailability FeatureAvailability {
            // Created on first access and then kept for the lifetime of this instance, so later
            // configuration changes are not reflected.
            get { return _featureAvailability ?? (_featureAvailability = GetFeatureAvailability()); }
        }

        /// <summary>
        /// Disposes user API.
        /// </summary>
        public void Dispose() {
            _container.Dispose();
            _serverApiFeaturesContainer.Dispose();
        }

        private FeatureAvailability GetFeatureAvailability() {
            return new FeatureAvailability(ConfigurationManager);
        }
    }
}
