// Stand-ins for the interfaces of the Renvilia server's services: licensing, scheduling, and the services that
// the test facade only hands on (no members, since none is called).
namespace Enterprise.Common.Licensing {
    using Enterprise.Eka.Interfaces.Licensing;

    public interface ILicensingProvider {
        LicenseOperationResult ChangeActiveKey(byte[] keyFileContent);

        LicensingStatusInfo2 GetLicensingStatusInfo();

        void RemoveActiveKey();

        void RemoveAdditionalKey();
    }
}

namespace Enterprise.Eka.Interfaces.Licensing {
    public enum LicenseOperationResult {
        KeyRefused
    }

    public enum InvalidityReason {
        None,
        NoKeys,
        KeyCorrupted,
        KeyIsBlacklisted,
        KeyIncompatible,
        KeyRequiresTrial
    }

    public sealed class LicensingStatusInfo2 {
        public LicensingStatusInfo2(InvalidityReason invalidityReason, int daysTillExpirationDate) {
            InvalidityReason = invalidityReason;
            DaysTillExpirationDate = daysTillExpirationDate;
        }

        public InvalidityReason InvalidityReason { get; }

        public int DaysTillExpirationDate { get; }
    }
}

namespace Enterprise.Scheduling {
    public enum ExecutionState {
        NotRunning,
        Running
    }

    public sealed class TaskState {
        public TaskState(ExecutionState executionState) {
            ExecutionState = executionState;
        }

        public ExecutionState ExecutionState { get; }
    }
}

namespace Enterprise.Scheduling.Remote {
    public interface IRemoteTaskManager {
        void RunTask(string taskId);

        TaskState GetTaskState(string taskId);
    }
}

namespace Common.Configuration.BigListStorage {
    public interface IClientSideBigListSubsetModifierFactory {
    }
}

namespace BackupServices.ClientFacade {
    public interface IBackupPresentation {
    }
}

namespace Common.Configuration.ArchiveDeparting.Transport {
    public interface IComplianceInformationProvider {
    }
}

namespace Enterprise.Common.Updater {
    public class BasesAgeStatusCalculator {
    }
}

namespace Statistics.Automation {
    public interface IServerReportStatisticsDataLoader {
    }
}

namespace Common.Dashboard {
    public interface IDashboardDataProvider {
    }
}
