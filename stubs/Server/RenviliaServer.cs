// Stand-in for the Renvilia server, which is not to be had here: a plain in-process server holding a settings store,
// an object store, the scanning engines, a licence service that always refuses and a task manager for the update tasks.
namespace Renvilia.Server {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using BackupServices.ClientFacade;
    using Common.Configuration.ArchiveDeparting.Transport;
    using Common.Configuration.BigListStorage;
    using Common.Configuration.SubsetsInformation;
    using Common.Dashboard;
    using Configuration.SecurityForExchange;
    using Configuration.SecurityForExchange.Antivirus;
    using Configuration.SecurityForExchange.Updates;
    using Enterprise.Common.Collections;
    using Enterprise.Common.Licensing;
    using Enterprise.Common.Services;
    using Enterprise.Common.Updater;
    using Enterprise.Configuration;
    using Enterprise.Configuration.Subsets.Updates;
    using Enterprise.Configuration.Transport;
    using Enterprise.Eka.Interfaces.Licensing;
    using Enterprise.ObjectStore;
    using Enterprise.Scheduling;
    using Enterprise.Scheduling.Remote;
    using InterceptorContext;
    using BusinessRules.Antispam.Antiphishing;
    using Statistics.Automation;

    /// <summary>
    /// A server of its own for each connection, running in this process whatever the address and credential name;
    /// it starts as a freshly installed server with the Antispam and AntivirusTransport components.
    /// </summary>
    public sealed class RenviliaServer : IProvider, IDisposable {
        private readonly ObjectStore _objectStore = new ObjectStore();
        private readonly Dictionary<Type, object> _services;

        private RenviliaServer() {
            var configuration = new ConfigurationManager(Settings);
            _services = new Dictionary<Type, object> {
                [typeof(IAntivirusTransportProcessor)] = new AntivirusEngine(configuration, _objectStore),
                [typeof(IAntispamTransportProcessor)] = new AntispamEngine(configuration, _objectStore),
                [typeof(IKashellAntiphishingScanner)] = new AntiphishingEngine(_objectStore)
            };
            TaskManager = new UpdateTaskManager(configuration);
            configuration.Modify<IRenviliaDeploymentInformation>(deployment => deployment.Components.ReplaceContentWithRange(
                    new[] { "Antispam", "AntivirusTransport" }.Select(Component)));
        }

        public ISettingsService Settings { get; } = new SettingsStore();

        public IObjectStore ObjectStore {
            get { return _objectStore; }
        }

        public ILicensingProvider Licensing { get; } = new LicensingService();

        public IRemoteTaskManager TaskManager { get; }

        public IClientSideBigListSubsetModifierFactory BigListSubsetModifierFactory { get; } = new BigLists();

        public IBackupPresentation BackupPresentation { get; } = new Backup();

        public IComplianceInformationProvider ComplianceInformationProvider { get; } = new Compliance();

        public BasesAgeStatusCalculator AntivirusBasesStateCalculator { get; } = new BasesAgeStatusCalculator();

        public BasesAgeStatusCalculator AntispamBasesStateCalculator { get; } = new BasesAgeStatusCalculator();

        public IServerReportStatisticsDataLoader ServerReportStatisticsDataLoader { get; } = new Statistics();

        public IDashboardDataProvider DashboardDataProvider { get; } = new Dashboard();

        public static RenviliaServer Connect(string serverAddress, NetworkCredential credential) {
            return new RenviliaServer();
        }

        public T GetService<T>() {
            return (T)_services[typeof(T)];
        }

        public void Dispose() {
            _objectStore.Clear();
        }

        private static IRenviliaComponent Component(string componentId) {
            IRenviliaComponent component = new SubsetTypeManager().CreateObject<IRenviliaComponent>();
            component.ComponentId = componentId;
            return component;
        }

        private sealed class BigLists : IClientSideBigListSubsetModifierFactory {
        }

        private sealed class Backup : IBackupPresentation {
        }

        private sealed class Compliance : IComplianceInformationProvider {
        }

        private sealed class Statistics : IServerReportStatisticsDataLoader {
        }

        private sealed class Dashboard : IDashboardDataProvider {
        }
    }

    /// <summary>
    /// Keeps each subset as its XML text, found by its assembly-qualified name or its interface's own name.
    /// </summary>
    internal sealed class SettingsStore : ISettingsService {
        private readonly ConcurrentDictionary<Type, string> _subsets = new ConcurrentDictionary<Type, string>();

        public string GetSerializedSettings(string subsetName) {
            Type subsetType = SubsetType(subsetName);
            return _subsets.TryGetValue(subsetType, out string content)
                    ? content
                    : new XElement("configuration", new XElement(SubsetXml.ElementName(subsetType))).ToString();
        }

        public void SetSerializedSettings(string subsetName, string content) {
            _subsets[SubsetType(subsetName)] = content;
        }

        private static Type SubsetType(string subsetName) {
            return new SubsetDescriptionProvider().Select(description => description.Type).FirstOrDefault(
                           type => type.AssemblyQualifiedName == subsetName || type.Name == subsetName)
                   ?? throw new ArgumentException("Subset " + subsetName + " is unknown");
        }
    }

    internal sealed class ObjectStore : IObjectStore {
        private readonly ConcurrentDictionary<Guid, byte[]> _objects = new ConcurrentDictionary<Guid, byte[]>();

        public IStoreObject StoreString(string content) {
            return Store(Encoding.UTF8.GetBytes(content));
        }

        public IStoreObject StoreFile(string path) {
            return Store(File.ReadAllBytes(path));
        }

        public byte[] GetContent(Guid id) {
            return _objects[id];
        }

        public string GetText(Guid id) {
            return Encoding.UTF8.GetString(GetContent(id));
        }

        public void Clear() {
            _objects.Clear();
        }

        private IStoreObject Store(byte[] content) {
            var stored = new StoredObject(this, content.Length);
            _objects[stored.Id] = content;
            return stored;
        }

        private sealed class StoredObject : IStoreObject {
            private readonly ObjectStore _store;

            public StoredObject(ObjectStore store, long size) {
                _store = store;
                Size = size;
            }

            public Guid Id { get; } = Guid.NewGuid();

            public long Size { get; }

            public void Dispose() {
                _store._objects.TryRemove(Id, out _);
            }
        }
    }

    /// <summary>
    /// The licence service: no key, whatever its bytes, is ever installed.
    /// </summary>
    internal sealed class LicensingService : ILicensingProvider {
        public LicenseOperationResult ChangeActiveKey(byte[] keyFileContent) {
            return LicenseOperationResult.KeyRefused;
        }

        public LicensingStatusInfo2 GetLicensingStatusInfo() {
            return new LicensingStatusInfo2(InvalidityReason.NoKeys, 0);
        }

        public void RemoveActiveKey() {
        }

        public void RemoveAdditionalKey() {
        }
    }

    /// <summary>
    /// Runs the antivirus and antispam update tasks: each takes its source from its updater subset (the server's own
    /// configured source is the folder that the RENVILIA_UPDATE_SOURCE environment variable names) and stores
    /// its result in its status subset.
    /// </summary>
    internal sealed class UpdateTaskManager : IRemoteTaskManager {
        public const string ConfiguredSourceVariable = "RENVILIA_UPDATE_SOURCE";

        private readonly IConfigurationManager _configuration;
        private readonly Dictionary<string, Action> _tasks;
        private readonly ConcurrentDictionary<string, Task> _running = new ConcurrentDictionary<string, Task>();

        public UpdateTaskManager(IConfigurationManager configuration) {
            _configuration = configuration;
            _tasks = new Dictionary<string, Action> {
                ["antivirusUpdating"] = Update<IAntivirusUpdaterTaskSubset2, IAntivirusUpdateStatusSubset>,
                ["antispamUpdating"] = Update<IAntispamUpdaterTaskSubset, IAntispamUpdateStatusSubset>
            };
        }

        public void RunTask(string taskId) {
            _running[taskId] = Task.Run(Find(taskId));
        }

        public TaskState GetTaskState(string taskId) {
            Find(taskId);
            return new TaskState(_running.TryGetValue(taskId, out Task task) && !task.IsCompleted
                    ? ExecutionState.Running
                    : ExecutionState.NotRunning);
        }

        private Action Find(string taskId) {
            return _tasks.TryGetValue(taskId, out Action task) ? task : throw new ArgumentException("Task " + taskId + " is unknown");
        }

        private void Update<TUpdaterSubset, TStatusSubset>()
                where TUpdaterSubset : IUpdateSourceSettings
                where TStatusSubset : IUpdateStatus {
            TUpdaterSubset updater = _configuration.Load<TUpdaterSubset>();
            string source = updater.UpdateSource == UpdateSourceUsagePolicy.SpecifiedUpdateSource
                    ? updater.UserSpecifiedSource
                    : Environment.GetEnvironmentVariable(ConfiguredSourceVariable);
            bool updated = Directory.Exists(source) && Directory.EnumerateFiles(source).Any();
            _configuration.Modify<TStatusSubset>(
                    status => status.ResultCode = updated ? UpdateResultCode.Successfully : UpdateResultCode.SourceUnavailable);
        }
    }
}
