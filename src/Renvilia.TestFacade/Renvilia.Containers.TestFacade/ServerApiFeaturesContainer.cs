/*
 * Wraps one container so that the server connection and the objects taken from it are built on
 * demand. The constructor registers a factory that connects with the given address and credential,
 * then factories that read a member of that server through Server(), plus a subset type manager
 * and a configuration manager built over the resolved settings service. Each public method
 * resolves one registered type from the same container, and Dispose ends that container's life.
 */
namespace Renvilia.Containers.TestFacade {
    using System;
    using System.Net;
    using BackupServices.ClientFacade;
    using Common.Configuration.ArchiveDeparting.Transport;
    using Common.Configuration.BigListStorage;
    using Common.Dashboard;
    using Enterprise.Common.Licensing;
    using Enterprise.Common.LiteContainer;
    using Enterprise.Common.LiteContainer.EagerInitialization;
    using Enterprise.Common.Logging;
    using Enterprise.Common.Services;
    using Enterprise.Common.Updater;
    using Enterprise.Configuration;
    using Enterprise.Configuration.Transport;
    using Enterprise.ObjectStore;
    using Enterprise.Scheduling.Remote;
    using Renvilia.Server;
    using Statistics.Automation;

    /// <summary>
    /// Connects to the server and provides the objects that the server API hands out.
    /// </summary>
    internal sealed class ServerApiFeaturesContainer : IDisposable {
        /// <summary>
        /// Registration names that tell the two BasesAgeStatusCalculator factories apart; Register
        /// and Resolve must be given the same constant.
        /// </summary>
        private const string Antivirus = "Antivirus";
        private const string Antispam = "Antispam";

        private readonly ILiteContainer _container;

        /// <summary>
        /// The Register calls only store lambdas, and each lambda goes back to the container when
        /// it is called, so nothing is resolved here except through the eager initializer at the
        /// end.
        /// </summary>
        public ServerApiFeaturesContainer(
                ILiteContainer container,
                IEagerObjectsInitializer eagerObjectsInitializer,
                IComponentLogger componentLogger,
                string serverAddress,
                NetworkCredential credential) {
            _container = container;
            container.Register(() => RenviliaServer.Connect(serverAddress, credential));
            container.Register(() => Server().Licensing);
            container.Register(() => Server().Settings);
            container.Register<IObjectCreator>(() => new SubsetTypeManager());
            // The settings service is resolved through SettingsService() only when the
            // configuration manager is created, using the Settings factory registered just above.
            container.Register<IConfigurationManager>(() => new Enterprise.Configuration.ConfigurationManager(SettingsService()));
            // The method group Server is the factory, so resolving IProvider yields the
            // RenviliaServer instance itself.
            container.Register<IProvider>(Server);
            container.Register(() => Server().ObjectStore);
            container.Register(() => Server().TaskManager);
            container.Register(() => Server().BigListSubsetModifierFactory);
            container.Register(() => Server().BackupPresentation);
            container.Register(() => Server().ComplianceInformationProvider);
            container.Register(() => Server().AntivirusBasesStateCalculator, Antivirus);
            container.Register(() => Server().AntispamBasesStateCalculator, Antispam);
            container.Register(() => Server().ServerReportStatisticsDataLoader);
            container.Register(() => Server().DashboardDataProvider);
            // Comes after the connect factory is registered, since the initializer is asked for
            // RenviliaServer, which only that factory supplies.
            eagerObjectsInitializer.InitializeEagerly<RenviliaServer>();
        }

        public ILicensingProvider LicensingProvider() {
            return _container.Resolve<ILicensingProvider>();
        }

        public ISettingsService SettingsService() {
            return _container.Resolve<ISettingsService>();
        }

        public IConfigurationManager ConfigurationManager() {
            return _container.Resolve<IConfigurationManager>();
        }

        public IObjectCreator SubsetTypeManager() {
            return _container.Resolve<IObjectCreator>();
        }

        public IProvider ServiceProvider() {
            return _container.Resolve<IProvider>();
        }

        public IObjectStore ObjectStore() {
            return _container.Resolve<IObjectStore>();
        }

        public IRemoteTaskManager RemoteTaskManager() {
            return _container.Resolve<IRemoteTaskManager>();
        }

        public IClientSideBigListSubsetModifierFactory BigListSubsetModifierFactory() {
            return _container.Resolve<IClientSideBigListSubsetModifierFactory>();
        }

        public IBackupPresentation BackupPresentation() {
            return _container.Resolve<IBackupPresentation>();
        }

        public IComplianceInformationProvider ComplianceInformationProvider() {
            return _container.Resolve<IComplianceInformationProvider>();
        }

        public BasesAgeStatusCalculator AntivirusBasesStateCalculator() {
            return _container.Resolve<BasesAgeStatusCalculator>(Antivirus);
        }

        public BasesAgeStatusCalculator AntispamBasesStateCalculator() {
            return _container.Resolve<BasesAgeStatusCalculator>(Antispam);
        }

        public IServerReportStatisticsDataLoader ServerReportStatisticsDataLoader() {
            return _container.Resolve<IServerReportStatisticsDataLoader>();
        }

        public IDashboardDataProvider DashboardDataProvider() {
            return _container.Resolve<IDashboardDataProvider>();
        }

        /// <summary>
        /// Disposes the container passed to the constructor, so this object ends that container's
        /// life.
        /// </summary>
        public void Dispose() {
            _container.Dispose();
        }

        /// <summary>
        /// Every server-backed factory above calls this, so each goes through the RenviliaServer
        /// registration, which connects with the constructor's address and credential.
        /// </summary>
        private RenviliaServer Server() {
            return _container.Resolve<RenviliaServer>();
        }
    }
}
