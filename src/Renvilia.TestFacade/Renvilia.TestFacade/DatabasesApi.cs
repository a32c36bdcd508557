/*
 * Runs antivirus and antispam database updates against the server and blocks the caller until they
 * finish. The chosen update source is first written into both updater task subsets. Then each
 * installed feature's scheduled task is started and polled until it stops. Afterwards the
 * feature's status subset is loaded and passed to its completion event, and the two result codes
 * are combined.
 */
namespace Renvilia.TestFacade {
    using System;
    using System.Threading;
    using Enterprise.Configuration;
    using Enterprise.Configuration.Subsets.Updates;
    using Enterprise.Kashell.Interface;
    using Enterprise.Scheduling;
    using Enterprise.Scheduling.Remote;
    using Configuration.SecurityForExchange.Antivirus;
    using Configuration.SecurityForExchange.Updates;
    using Enterprise.Common;

    public sealed class DatabasesApi {

        [NotNull]
        private readonly IConfigurationManager _configurationManager;

        [NotNull]
        private readonly IRemoteTaskManager _taskManager;

        [NotNull]
        private readonly IFeatureAvailability _featureAvailability;

        /// <summary>
        /// Both events start with a do-nothing handler, so Invoke is called without a null check.
        /// </summary>
        public event Action<IAntivirusUpdateStatusSubset> AntivirusBasesUpdateCompleted = Actions.DoNothing;

        public event Action<IAntispamUpdateStatusSubset> AntispamBasesUpdateCompleted = Actions.DoNothing;

        internal DatabasesApi(
                IConfigurationManager configurationManager,
                IRemoteTaskManager taskManager,
                IFeatureAvailability featureAvailability) {

            _configurationManager = configurationManager;
            _taskManager = taskManager;
            _featureAvailability = featureAvailability;
        }

        public UpdateOperationResult Update(string updateSourceUri) {
            // The source must be a non-empty string before any settings are changed.
            Guard.CheckNotEmpty(updateSourceUri, "updateSourceUri");

            SetupUpdateParameters(updaterTaskSubset => {
                                                        updaterTaskSubset.UpdateSource =
                                                                UpdateSourceUsagePolicy.SpecifiedUpdateSource;
                                                        updaterTaskSubset.UserSpecifiedSource = updateSourceUri;
                                                     });

            return RunUpdateTasks();
        }

        public UpdateOperationResult Update() {

            // Uses the update sources already stored in the configuration instead of one given
            // here.
            SetupUpdateParameters(
                    updaterTaskSubset => updaterTaskSubset.UpdateSource = UpdateSourceUsagePolicy.ConfigUpdateSources);

            return RunUpdateTasks();
        }

        private UpdateOperationResult RunUpdateTasks() {
            // Both codes start as success, so with neither feature installed no task runs and two
            // successes are combined.
            UpdateResultCode antivirusResult = UpdateResultCode.Successfully;
            UpdateResultCode antispamResult = UpdateResultCode.Successfully;

            if (_featureAvailability.AntivirusInstalled) {
                antivirusResult = RunAndWaitUpdateTask<IAntivirusUpdateStatusSubset>(
                        "antivirusUpdating",
                        subset => AntivirusBasesUpdateCompleted.Invoke(subset))
                        ?? UpdateResultCode.NoAttemptToUpdate;

                // With only antivirus installed, its code is copied to the antispam side, so both
                // inputs to Combine carry the one real outcome. Example: an antivirus failure
                // yields a failure for both.
                if (!_featureAvailability.AntispamInstalled) {
                    antispamResult = antivirusResult;
                }
            }
            if (_featureAvailability.AntispamInstalled) {
                antispamResult = RunAndWaitUpdateTask<IAntispamUpdateStatusSubset>(
                        "antispamUpdating",
                        subset => AntispamBasesUpdateCompleted.Invoke(subset))
                        ?? UpdateResultCode.NoAttemptToUpdate;

                if (!_featureAvailability.AntivirusInstalled) {
                    antivirusResult = antispamResult;
                }
            }

            return antivirusResult.Combine(antispamResult);
        }

        private void SetupUpdateParameters(Action<IUpdateSourceSettings> setupUpdaterSettings) {
            // Both updater subsets are rewritten whether or not their feature is installed.
            SetupFeatureUpdateParameters<IAntivirusUpdaterTaskSubset2>(setupUpdaterSettings);
            SetupFeatureUpdateParameters<IAntispamUpdaterTaskSubset>(setupUpdaterSettings);
        }

        private void SetupFeatureUpdateParameters<T>(Action<IUpdateSourceSettings> setupUpdaterSettings)
                where T : IUpdateSourceSettings {

            // Load, modify, save: the save completes before RunUpdateTasks starts any task.
            T updaterSettings = _configurationManager.Load<T>();
            setupUpdaterSettings(updaterSettings);
            _configurationManager.Save(updaterSettings);
        }

        private UpdateResultCode? RunAndWaitUpdateTask<TUpdateStatusSubset>(
                string updateTaskId,
                Action<TUpdateStatusSubset> onUpdateCompleted) where TUpdateStatusSubset : IUpdateStatus {

            // The status subset is read only after the task has stopped. A null ResultCode becomes
            // NoAttemptToUpdate in RunUpdateTasks.
            InitiateUpdateTaskAndWaitForCompletion(updateTaskId);
            TUpdateStatusSubset updateStatus = _configurationManager.Load<TUpdateStatusSubset>();
            
            onUpdateCompleted(updateStatus);
            return updateStatus.ResultCode;
        }

        private void InitiateUpdateTaskAndWaitForCompletion(string updateTaskId) {
            _taskManager.RunTask(updateTaskId);
            // Polls the task state once a second and returns only when it reads NotRunning.
            while (_taskManager.GetTaskState(updateTaskId).ExecutionState != ExecutionState.NotRunning) {
                Thread.Sleep(1000);
            }
        }
    }
}
