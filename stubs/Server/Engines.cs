// Stand-ins for the Renvilia server's scanning engines, reading content from the server's object store by id:
// EICAR and password-protected ZIP detection, GTUBE spam detection, and a phishing rule for links to bare IPv4 hosts.
namespace Renvilia.Server {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using BusinessRules.Antispam.Antiphishing;
    using Common.Emailing;
    using Configuration.SecurityForExchange.Antispam.BusinessRules;
    using Configuration.SecurityForExchange.AttachmentFiltering;
    using Enterprise.Configuration;
    using Enterprise.Kashell;
    using Enterprise.Kashell.Interface;
    using InterceptorContext;
    using InterceptorContext.MessageProperties;

    internal static class Verdicts {
        public static ProcessResult Of(KashellResult detection, string verdictName) {
            return verdictName == null
                    ? new ProcessResult(KashellResult.NoDetect, "Deliver", null)
                    : new ProcessResult(detection, "Reject", verdictName);
        }
    }

    internal sealed class AntivirusEngine : IAntivirusTransportProcessor {
        private const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

        private readonly IConfigurationManager _configuration;
        private readonly ObjectStore _objectStore;

        public AntivirusEngine(IConfigurationManager configuration, ObjectStore objectStore) {
            _configuration = configuration;
            _objectStore = objectStore;
        }

        public AntivirusTransportProcessorResult Process(AntivirusTransportProcessorRequest request) {
            byte[] content = _objectStore.GetContent(request.ContentId);
            string verdictName = Encoding.Latin1.GetString(content).Contains(Eicar) ? "EICAR-Test-File"
                    : HasEncryptedZipEntry(content) && DetectsPasswordProtected() ? "PasswordProtected"
                    : null;
            return new AntivirusTransportProcessorResult(Verdicts.Of(KashellResult.Infected, verdictName));
        }

        private static bool HasEncryptedZipEntry(byte[] content) {
            // A ZIP local file header ("PK\3\4") whose general purpose flags (at offset 6) have the encryption bit.
            for (int i = 0; i + 6 < content.Length; i++) {
                if (content[i] == 'P' && content[i + 1] == 'K' && content[i + 2] == 3 && content[i + 3] == 4 && (content[i + 6] & 1) != 0) {
                    return true;
                }
            }
            return false;
        }

        private bool DetectsPasswordProtected() {
            IAttachmentFilteringSettings4 settings = _configuration.Load<IAttachmentFilteringSettings4>();
            return settings.IsAttachmentFilteringEnabled && settings.Rules.Any(rule => rule.IsRuleEnabled && rule.DetectPasswordProtected);
        }
    }

    internal sealed class AntispamEngine : IAntispamTransportProcessor {
        private const string Gtube = "XJS*C4JDBQADN1.NSBN3*2IDNEN*GTUBE-STANDARD-ANTI-UBE-TEST-EMAIL*C.34X";

        private readonly IConfigurationManager _configuration;
        private readonly ObjectStore _objectStore;

        public AntispamEngine(IConfigurationManager configuration, ObjectStore objectStore) {
            _configuration = configuration;
            _objectStore = objectStore;
        }

        public AntispamTransportProcessorResult Process(AntispamTransportProcessorRequest request) {
            string body = _objectStore.GetText(request.ContentId);
            IAntispamGeneralSettings antispam = _configuration.Load<IAntispamGeneralSettings>();
            var verdicts = new List<(KashellResult Result, MessageHeader Header)>();
            if (antispam.ProtectionEnabled) {
                if (!antispam.KasEngineDisabled && body.Contains(Gtube)) {
                    verdicts.Add((KashellResult.Spam, new MessageHeader("X-Renvilia-Antispam", "GTUBE")));
                }
                if (_configuration.Load<IAntiphishingSettings2>().UseStandardChecker && AntiphishingEngine.HasIpHostLink(body)) {
                    verdicts.Add((KashellResult.Phishing, new MessageHeader("X-Renvilia-Antiphishing", AntiphishingEngine.VerdictName)));
                }
            }
            request.Properties.NewHeaders = request.Properties.NewHeaders.Concat(verdicts.Select(verdict => verdict.Header)).ToArray();
            ProcessResult result = verdicts.Count == 0
                    ? Verdicts.Of(KashellResult.NoDetect, null)
                    : Verdicts.Of(verdicts[0].Result, string.Join(",", verdicts.Select(verdict => verdict.Header.Value)));
            return new AntispamTransportProcessorResult(result, request.Properties);
        }
    }

    internal sealed class AntiphishingEngine : IKashellAntiphishingScanner {
        public const string VerdictName = "Link-To-IP-Host";

        private static readonly Regex Link = new Regex(@"\bhttps?://(\d{1,3}(?:\.\d{1,3}){3})(?![\w.-])", RegexOptions.IgnoreCase);

        private readonly ObjectStore _objectStore;

        public AntiphishingEngine(ObjectStore objectStore) {
            _objectStore = objectStore;
        }

        public static bool HasIpHostLink(string text) {
            return Link.Matches(text).Any(match => IPAddress.TryParse(match.Groups[1].Value, out _));
        }

        public ProcessResult ScanWithHeuristics(AntispamTransportMessageProperties message, Guid mailBodyId) {
            return Scan(_objectStore.GetText(mailBodyId));
        }

        public ProcessResult ScanUrlWithWmufCheckerOnly(string url) {
            return Scan(url);
        }

        private static ProcessResult Scan(string text) {
            return Verdicts.Of(KashellResult.Phishing, HasIpHostLink(text) ? VerdictName : null);
        }
    }
}
