/*
 * Runs the server API's scanner over files written to the test folder, or over a URL, and checks
 * the overall ScanOperationResult together with the tab-separated report lines. The Scan helpers
 * build the parameters from a command line such as /av, /as, /ap or /wmuf, capture the report in a
 * StringWriter and keep its lines in _report. ReportLine then picks out the line for one item. The
 * tests cover detection by each engine, modules that are not installed, settings restored after a
 * scan and a requested break.
 */
namespace Renvilia.TestFacade.Tests {
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using Configuration.SecurityForExchange.Antispam.BusinessRules;
    using Configuration.SecurityForExchange.AttachmentFiltering;
    using Enterprise.Kashell.Implementation;
    using Enterprise.Kashell.Interface;
    using Xunit;

    public sealed class ScannerTests : ServerApiTest {
        /// <summary>
        /// The standard EICAR antivirus test string, a harmless text that antivirus engines detect
        /// by convention.
        /// </summary>
        private const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
        /// <summary>
        /// The standard GTUBE test string for spam filters.
        /// </summary>
        private const string Gtube = "XJS*C4JDBQADN1.NSBN3*2IDNEN*GTUBE-STANDARD-ANTI-UBE-TEST-EMAIL*C.34X";
        /// <summary>
        /// A link whose host is a literal IP address, which the antiphishing checks report as
        /// Link-To-IP-Host.
        /// </summary>
        private const string PhishingLink = "http://192.0.2.1/login";

        /// <summary>
        /// Lines of the most recent Scan call's report; each test reads it only after a Scan.
        /// </summary>
        private string[] _report;

        [Fact]
        public void AntivirusScanDetectsEicarAndSucceedsOnlyWhenEveryItemIsDetected() {
            string eicar = WriteFile("eicar.com", Eicar);
            string clean = WriteFile("clean.txt", "clean");

            Assert.Equal(ScanOperationResult.Success, Scan("/av", eicar));
            Assert.Contains("\tInfected\tEICAR-Test-File\t", ReportLine(eicar));

            // Adding a clean file turns the whole scan into Fail even though EICAR is still
            // detected.
            Assert.Equal(ScanOperationResult.Fail, Scan("/av", eicar, clean));
            Assert.Contains("\tNoDetect\t", ReportLine(clean));
        }

        [Fact]
        public void AntispamScanDetectsGtubeSpamInEachThread() {
            string mail = WriteFile("spam.eml", "Subject: Offer\r\n\r\n" + Gtube + " " + PhishingLink);

            // With two threads the single mail is reported twice, once per thread, which gives two
            // lines.
            Assert.Equal(ScanOperationResult.Success, Scan("/as", 2, mail));
            Assert.Equal(2, _report.Length);
            Assert.All(_report, line => Assert.Contains("\tSpam\tX-Renvilia-Antispam: GTUBE\t", line));
        }

        [Fact]
        public void AntiphishingScanOfItemFilesDetectsLinksToIpHosts() {
            WriteFile("invoice.pdf", "attachment");
            // The headers name a client address and the attachment written just before; the body
            // after the blank line holds the link.
            string item = WriteFile("phishing.txt", "Subject: Your account\nClientAddress: 198.51.100.7\nAttachment: invoice.pdf\n\n" + PhishingLink);

            Assert.Equal(ScanOperationResult.Success, Scan("/ap", item));
            Assert.Contains("\tPhishing\tLink-To-IP-Host\t", ReportLine(item));
        }

        [Fact]
        public void AntiphishingScanOfEmlFilesDetectsLinksToIpHostsWithoutTheSpamEngine() {
            string mail = WriteFile("phishing.eml", "Subject: Your account\r\n\r\n" + Gtube + " " + PhishingLink);

            // /eml reads the item as a mail; GTUBE is present, yet the line carries the
            // antiphishing header and not a spam verdict.
            Assert.Equal(ScanOperationResult.Success, Scan("/ap /eml", mail));
            Assert.Contains("\tPhishing\tX-Renvilia-Antiphishing: Link-To-IP-Host\t", ReportLine(mail));
        }

        [Fact]
        public void WmufScanDetectsUrlsOfIpHosts() {
            // For /wmuf the item is the URL itself rather than a file path, and its report line
            // ends with that URL.
            Assert.Equal(ScanOperationResult.Success, Scan("/wmuf", PhishingLink));
            Assert.Contains("\tPhishing\tLink-To-IP-Host\t", ReportLine(PhishingLink));
        }

        [Fact]
        public void ScannersOfModulesThatAreNotInstalledRefuse() {
            // With no component deployed both engines refuse and no report line is written.
            SetDeployment();
            string mail = WriteFile("spam.eml", Gtube);

            Assert.Equal(ScanOperationResult.ModuleIsNotInstalled, Scan("/av", mail));
            Assert.Equal(ScanOperationResult.ModuleIsNotInstalled, Scan("/as", mail));
            Assert.Empty(_report);
        }

        [Fact]
        public void SettingsChangedForAScanAreRestoredAfterIt() {
            string zip = Path.Combine(Folder, "protected.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create)) {
                archive.CreateEntryFromFile(WriteFile("secret.txt", "secret"), "secret.txt");
            }
            // ZipFile writes the only entry's local header at offset 0, so offset 6 is the low
            // byte of its general purpose bit flag; the entry's data stays unencrypted while the
            // header claims encryption.
            byte[] content = File.ReadAllBytes(zip);
            content[6] |= 1; // the encryption flag of the entry's local header
            File.WriteAllBytes(zip, content);

            Assert.Equal(ScanOperationResult.Success, Scan("/av", zip));
            Assert.Contains("\tInfected\tPasswordProtected\t", ReportLine(zip));
            // After the scan the attachment filtering subset must again be disabled and without
            // rules, whatever the scan changed while it ran.
            IAttachmentFilteringSettings4 filtering = Api.ConfigurationManager.Load<IAttachmentFilteringSettings4>();
            Assert.False(filtering.IsAttachmentFilteringEnabled);
            Assert.Empty(filtering.Rules);

            // The result is not checked; the only requirement is that the antispam
            // ProtectionEnabled setting, false on a fresh server, is still false afterwards.
            Scan("/as", zip);
            Assert.False(Api.ConfigurationManager.Load<IAntispamGeneralSettings>().ProtectionEnabled);
        }

        [Fact]
        public void ScanStopsWhenABreakIsRequested() {
            var parameters = new ScanOperationParameters(new[] { WriteFile("eicar.com", Eicar) }, new CommandLineParameters("/av"), new StringWriter());
            // The break is requested before the scan starts, so ScanFiles must report Aborted.
            parameters.AbortionRequestIndicator.IsBreakRequested = true;

            Assert.Equal(ScanOperationResult.Aborted, Api.Scanner.ScanFiles(parameters));
        }

        private ScanOperationResult Scan(string commandLine, params string[] items) {
            return Scan(commandLine, 1, items);
        }

        /// <summary>
        /// Every call replaces _report, so ReportLine and the assertions always see the last scan
        /// only.
        /// </summary>
        private ScanOperationResult Scan(string commandLine, int threadsCount, params string[] items) {
            var report = new StringWriter();
            ScanOperationResult result = Api.Scanner.ScanFiles(
                new ScanOperationParameters(items, new CommandLineParameters(commandLine), report), threadsCount);
            // Splits on the platform newline and drops empty entries, so an empty report gives an
            // empty array.
            _report = report.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            return result;
        }

        private string ReportLine(string item) {
            // Each report line ends with a tab and the item; Single fails the test when no line
            // matches or when more than one does, as in a multi-threaded scan that reports the
            // same item twice.
            return _report.Single(line => line.EndsWith("\t" + item, StringComparison.Ordinal));
        }
    }
}
