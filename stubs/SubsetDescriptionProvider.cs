// Stand-in for the maker's list of known subsets: every subset that the test facade loads or saves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Configuration.SecurityForExchange;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Configuration.SecurityForExchange.Diagnostics;
using Configuration.SecurityForExchange.Updates;
using Enterprise.Configuration.Subsets.Miscellaneous;

namespace Common.Configuration.SubsetsInformation {
    public sealed class SubsetDescription {
        public SubsetDescription(Type type) {
            Type = type;
        }

        public Type Type { get; }
    }

    /// <summary>
    /// Lists the server's known subsets.
    /// </summary>
    public sealed class SubsetDescriptionProvider : IEnumerable<SubsetDescription> {
        private static readonly Type[] Subsets = {
            typeof(IRenviliaDeploymentInformation),
            typeof(IAntispamGeneralSettings),
            typeof(IAntiphishingSettings2),
            typeof(ITransportAntivirusGeneralSettings),
            typeof(IAttachmentFilteringSettings4),
            typeof(IRenviliaDiagnosticsSubset),
            typeof(IDebuggingSettings),
            typeof(IAntivirusUpdaterTaskSubset2),
            typeof(IAntivirusUpdateStatusSubset),
            typeof(IAntispamUpdaterTaskSubset),
            typeof(IAntispamUpdateStatusSubset)
        };

        public IEnumerator<SubsetDescription> GetEnumerator() {
            return Subsets.Select(type => new SubsetDescription(type)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
