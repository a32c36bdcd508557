/*
 * Handles scans whose command line has both the "ap" and "eml" keys. It switches the antispam
 * engine to the standard anti-phishing checker only, with the antispam checker off. It then passes
 * each file through the shared scanning helper and turns each file's transport processor outcome
 * into a ProcessResult.
 */
namespace Renvilia.TestFacade.KashellScanners {
    using Enterprise.Common;
    using Enterprise.Common.Collections;
    using Enterprise.Common.Mailing;
    using Enterprise.Kashell.Interface;
    using InterceptorContext;
    using Common.Emailing;

    internal class AntiphishingEmlKashellScanner : AntispamOrAntiphishingKashellScannerBase {
        public AntiphishingEmlKashellScanner(ScannerApiArguments arguments)
                : base(arguments) {
        }

        public override bool CanHandle(KashellScannerParameters item) {
            return item.KashellParameters.Keys.ContainsKey("ap") && item.KashellParameters.Keys.ContainsKey("eml");
        }

        protected override ScanOperationResult RunScanningCore(KashellScannerParameters parameters) {
            // The engine must be configured before ScanFiles starts, because every file's
            // processing goes through it.
            ConfigureAntispamEngine(useAntispamChecker: false, useStandardAntiphishingChecker: true);
            ScanOperationResult result = KashellScannerHelper
                .ScanFiles(parameters.ScanOperationParameters, (contentId, size, subject) => GetProcessResult(parameters, contentId, size, subject), parameters.ThreadsCount, Arguments.ObjectStore, KashellResultsCollectionExtensions.AntiphishingExpectedDetects);

            return result;
        }

        private ProcessResult GetProcessResult(KashellScannerParameters parameters, System.Guid contentId, long size, string subject) {
            // Each message is processed with an empty attachment array and a null final argument.
            // Only the content id, size and subject vary per file.
            AntispamTransportProcessorResult result = GetAntispamTransportProcessorResult(parameters, contentId, size, new AntispamMessageAttachment[0], subject, null);
            // The new headers the processor added are joined with commas into one string for the
            // result.
            return new ProcessResult(result.ProcessResult.KashellResult, result.ProcessResult.Action, result.ModifiedProperties.NewHeaders.JoinToString(","));
        }
    }
}
