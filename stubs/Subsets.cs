// Stand-ins for the Renvilia server's settings subsets: the properties that the test facade and the server stand-in use.
namespace Configuration.SecurityForExchange {
    using System.Collections.Generic;

    public interface IRenviliaDeploymentInformation {
        IList<IRenviliaComponent> Components { get; set; }
    }

    public interface IRenviliaComponent {
        string ComponentId { get; set; }
    }
}

namespace Configuration.SecurityForExchange.Antispam.BusinessRules {
    public interface IAntispamGeneralSettings {
        bool ProtectionEnabled { get; set; }

        bool KasEngineDisabled { get; set; }
    }

    public interface IAntiphishingSettings2 {
        bool UseStandardChecker { get; set; }

        bool UseWmufChecker { get; set; }
    }
}

namespace Configuration.SecurityForExchange.Antivirus {
    using Enterprise.Configuration.Subsets.Updates;

    public interface ITransportAntivirusGeneralSettings {
        bool ProtectionEnabled { get; set; }
    }

    public interface IAntivirusUpdaterTaskSubset2 : IUpdateSourceSettings {
    }

    public interface IAntivirusUpdateStatusSubset : IUpdateStatus {
    }
}

namespace Configuration.SecurityForExchange.Updates {
    using Enterprise.Configuration.Subsets.Updates;

    public interface IAntispamUpdaterTaskSubset : IUpdateSourceSettings {
    }

    public interface IAntispamUpdateStatusSubset : IUpdateStatus {
    }
}

namespace Configuration.SecurityForExchange.AttachmentFiltering {
    using System;
    using System.Collections.Generic;

    public enum AttachmentFilteringAction {
        Clean
    }

    public interface IAttachmentFilteringSettings4 {
        bool IsAttachmentFilteringEnabled { get; set; }

        IList<IAttachmentFilteringRule2> Rules { get; set; }
    }

    public interface IAttachmentFilteringRule2 {
        bool IsRuleEnabled { get; set; }

        string RuleName { get; set; }

        Guid RuleId { get; set; }

        AttachmentFilteringAction FilteringAction { get; set; }

        bool DetectPasswordProtected { get; set; }

        bool DetectDocumentsWithMacros { get; set; }

        IAttachmentFilteringFileMasks FileMasks { get; set; }

        IAttachmentFilteringFileMasks ExcludedFileMasks { get; set; }

        IAttachmentFilteringFormats FormatIds { get; set; }

        IAttachmentFilteringFormats ExcludedFormatIds { get; set; }
    }

    public interface IAttachmentFilteringFileMasks {
    }

    public interface IAttachmentFilteringFormats {
    }
}

namespace Configuration.SecurityForExchange.Diagnostics {
    public interface IRenviliaDiagnosticsSubset {
        IScannerDiagnostics AntispamScanner { get; set; }

        IScannerDiagnostics AntivirusScanner { get; set; }
    }

    public interface IScannerDiagnostics {
        bool IsModuleWorkingCorrectly { get; set; }
    }
}
