/*
 * Checks the configuration and licence parts of the server API against the stub server. It covers
 * subsets written as XML and read back under both names or through the configuration manager, and
 * deployment and settings showing in feature availability. It also covers scanner diagnostics, the
 * refusal of bad input, and a licence service that refuses every key. The tests use the Api,
 * Folder, WriteFile and SetDeployment members inherited from ServerApiTest and start from a fresh
 * server on which Antispam and AntivirusTransport are installed.
 */
namespace Renvilia.TestFacade.Tests {
    using System;
    using System.IO;
    using System.Xml;
    using Configuration.SecurityForExchange.Antispam.BusinessRules;
    using Configuration.SecurityForExchange.Diagnostics;
    using Enterprise.Common.Logging;
    using Enterprise.Eka.Interfaces.Licensing;
    using Xunit;

    public sealed class ConfigurationAndLicensingTests : ServerApiTest {
        [Fact]
        public void ServerApiStartsOnAFreshServerAndDisposes() {
            // Built directly instead of through the inherited Api, with null for the last two
            // arguments; the using block also makes the test fail if disposing throws.
            using (var api = new ServerApi(new ComponentLogger(), null, null)) {
                Assert.True(api.FeatureAvailability.AntivirusInstalled);
                Assert.True(api.FeatureAvailability.AntispamInstalled);
            }
        }

        [Fact]
        public void SubsetChangedFromFileIsReadUnderBothNamesAndByTheConfigurationManager() {
            // The root element is named without the interface's leading I, yet the subset is read
            // back as IAntispamGeneralSettings, so the facade maps the element name onto the
            // interface name; WriteFile returns the path it wrote.
            Api.Configuration.ChangeSubsetWithContentFromFile(WriteFile("antispam.xml",
                "<configuration><AntispamGeneralSettings><KasEngineDisabled>true</KasEngineDisabled></AntispamGeneralSettings></configuration>"));

            string subset = Api.Configuration.GetSubset("IAntispamGeneralSettings");
            Assert.Contains("<KasEngineDisabled>true</KasEngineDisabled>", subset);
            // The stub settings store matches a subset name against either the type's
            // AssemblyQualifiedName or its plain Name, so both lookups must give the same text.
            Assert.Equal(subset, Api.Configuration.GetSubset(typeof(IAntispamGeneralSettings).AssemblyQualifiedName));
            IAntispamGeneralSettings settings = Api.ConfigurationManager.Load<IAntispamGeneralSettings>();
            Assert.True(settings.KasEngineDisabled);
            // ProtectionEnabled is absent from the XML, so it loads as false.
            Assert.False(settings.ProtectionEnabled);

            // Modify must keep the properties it does not touch, so KasEngineDisabled stays true
            // after ProtectionEnabled is set.
            Api.ConfigurationManager.Modify<IAntispamGeneralSettings>(changed => changed.ProtectionEnabled = true);
            Assert.Contains("<ProtectionEnabled>true</ProtectionEnabled>", Api.Configuration.GetSubset("IAntispamGeneralSettings"));
            Assert.True(Api.ConfigurationManager.Load<IAntispamGeneralSettings>().KasEngineDisabled);
        }

        [Fact]
        public void DeploymentAndSettingsShowInFeatureAvailability() {
            // Leaves only AntivirusTransport deployed, so Antispam has to show as not installed.
            SetDeployment("AntivirusTransport");
            Api.Configuration.ChangeSubset(
                "<configuration><AntiphishingSettings2><UseWmufChecker>true</UseWmufChecker></AntiphishingSettings2></configuration>");

            Assert.False(Api.FeatureAvailability.AntispamInstalled);
            Assert.True(Api.FeatureAvailability.AntivirusInstalled);
            // Assert.Equal compares the two sequences item by item, so the order of
            // DisabledComponents matters as well as its members.
            Assert.Equal(new[] { "Antivirus", "AntiphishingStandardChecker" }, Api.FeatureAvailability.DisabledComponents);
        }

        [Fact]
        public void AreAllScannersWorkReadsTheDiagnosticsOfTheInstalledModules() {
            // The diagnostics subset starts with no module marked as working, so the check is
            // false.
            Assert.False(Api.Scanner.AreAllScannersWork());

            Api.Configuration.ChangeSubset("<configuration><RenviliaDiagnosticsSubset>"
                + "<AntispamScanner><IsModuleWorkingCorrectly>true</IsModuleWorkingCorrectly></AntispamScanner>"
                + "<AntivirusScanner><IsModuleWorkingCorrectly>true</IsModuleWorkingCorrectly></AntivirusScanner>"
                + "</RenviliaDiagnosticsSubset></configuration>");
            Assert.True(Api.Scanner.AreAllScannersWork());

            Api.ConfigurationManager.Modify<IRenviliaDiagnosticsSubset>(diagnostics => diagnostics.AntivirusScanner.IsModuleWorkingCorrectly = false);
            Assert.False(Api.Scanner.AreAllScannersWork());

            // With only Antispam deployed, the false AntivirusScanner flag no longer counts and
            // the check turns true again.
            SetDeployment("Antispam");
            Assert.True(Api.Scanner.AreAllScannersWork());
        }

        [Fact]
        public void UnknownSubsetsMissingFilesAndTextThatIsNotXmlAreRefused() {
            ArgumentException unknown = Assert.Throws<ArgumentException>(
                () => Api.Configuration.ChangeSubset("<configuration><NoSuchSettings /></configuration>"));
            // The element NoSuchSettings is reported as INoSuchSettings, the same I-prefixed name
            // that is used for lookup.
            Assert.Equal("Specified subset type name INoSuchSettings is unknown", unknown.Message);
            Assert.Throws<ArgumentException>(() => Api.Configuration.GetSubset("INoSuchSettings"));
            // A missing settings file gives ArgumentException here, unlike a missing key file,
            // which gives FileNotFoundException.
            Assert.Throws<ArgumentException>(() => Api.Configuration.ChangeSubsetWithContentFromFile(Path.Combine(Folder, "missing.xml")));
            // Text that does not parse as XML gives XmlException, not ArgumentException.
            Assert.Throws<XmlException>(() => Api.Configuration.ChangeSubset("not xml"));
        }

        [Fact]
        public void KeyIsRefusedAndTheServerStaysUnlicensed() {
            // The stub licence service refuses every key whatever its bytes and reports NoKeys
            // with zero days, which Check shows as NoLicense with 0.
            Assert.Equal(LicenseOperationResult.KeyRefused, Api.License.Add(WriteFile("renvilia.key", "key")));
            Assert.Equal(new LicenseState(LicenseStatus.NoLicense, 0), Api.License.Check());
            Assert.Equal(InvalidityReason.NoKeys, Api.License.GetLicenseStatus().InvalidityReason);

            // Deleting when no key is installed must leave the state as it was instead of failing.
            Api.License.Delete();
            Assert.Equal(new LicenseState(LicenseStatus.NoLicense, 0), Api.License.Check());
        }

        [Fact]
        public void MissingKeyFileAndEmptyPathFailAsDocumented() {
            // The two exception types are the ones File.ReadAllBytes throws for a missing file and
            // for an empty path.
            Assert.Throws<FileNotFoundException>(() => Api.License.Add(Path.Combine(Folder, "missing.key")));
            Assert.Throws<ArgumentException>(() => Api.License.Add(string.Empty));
        }
    }
}
