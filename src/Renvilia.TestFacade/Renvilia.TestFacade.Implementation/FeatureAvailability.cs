/*
 * Reports which protection components are deployed and which are switched off. The constructor
 * loads four configuration subsets, and every property reads from those objects. Installation
 * checks look for a component id in the deployment information. DisabledComponents combines those
 * checks with the protection flags and with the two anti-phishing checker switches.
 */
namespace Renvilia.TestFacade {
    using System.Collections.Generic;
    using System.Linq;
    using Configuration.SecurityForExchange;
    using Configuration.SecurityForExchange.Antispam.BusinessRules;
    using Configuration.SecurityForExchange.Antivirus;
    using Enterprise.Configuration;

    internal sealed class FeatureAvailability : IFeatureAvailability {
        private readonly IRenviliaDeploymentInformation _deploymentInformation;
        private readonly ITransportAntivirusGeneralSettings _transportAntivirusSettings;
        private readonly IAntispamGeneralSettings _antispamSettings;
        private readonly IAntiphishingSettings2 _antiphishingSettings;

        internal FeatureAvailability(IConfigurationManager configurationManager) {
            _deploymentInformation = configurationManager.Load<IRenviliaDeploymentInformation>();
            _transportAntivirusSettings = configurationManager.Load<ITransportAntivirusGeneralSettings>();
            _antispamSettings = configurationManager.Load<IAntispamGeneralSettings>();
            _antiphishingSettings = configurationManager.Load<IAntiphishingSettings2>();
        }

        public bool AntispamInstalled {
            get { return IsFeatureInstalled("Antispam"); }
        }

        public bool AntivirusInstalled {
            // Antivirus counts as installed if either the EWS component or the transport component
            // is present.
            get { return IsFeatureInstalled("AntivirusEws") || IsFeatureInstalled("AntivirusTransport"); }
        }

        public string[] DisabledComponents {
            get {
                List<string> result = new List<string>(0);
                // An installed component whose protection is off is listed, and an absent one is
                // not. The anti-phishing entries below are added whatever is installed.
                if (AntispamInstalled && !AntispamEnabled) {
                    result.Add("Antispam");
                }
                // Example: with only the EWS antivirus component deployed, AntivirusEnabled is
                // false, so "Antivirus" is listed whatever the transport protection flag says.
                if (AntivirusInstalled && !AntivirusEnabled) {
                    result.Add("Antivirus");
                } 
                if (!_antiphishingSettings.UseStandardChecker) {
                    result.Add("AntiphishingStandardChecker");
                }
                if (!_antiphishingSettings.UseWmufChecker) {
                    result.Add("AntiphishingWmufChecker");
                }

                return result.ToArray();
            }
        }

        private bool AntispamEnabled {
            get { return _antispamSettings.ProtectionEnabled; }
        }

        private bool AntivirusEnabled {
            get {
                // Antivirus is enabled only if the transport component exists and its protection
                // flag is on. The EWS component alone never makes it enabled.
                return IsFeatureInstalled("AntivirusTransport")
                    && _transportAntivirusSettings.ProtectionEnabled;
            }
        }

        private bool IsFeatureInstalled(string featureName) {
            // The match uses exact, case-sensitive string equality on the component id.
            return _deploymentInformation.Components.Any(component => component.ComponentId == featureName);
        }
    }
}
