namespace Renvilia.TestFacade {
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Configuration.SecurityForExchange.Diagnostics;
    using KashellScanners;
    using Enterprise.Configuration;
    using Enterprise.Common;
    using Enterprise.Common.Services;
    using Enterprise.Kashell.Interface;
    using Enterprise.ObjectStore;
    using NotNullAttribute = Enterprise.Common.NotNullAttribute;

    /// <summary>
    /// Entry point for Kashell scans. It chooses a scanner from the command-line parameters and
    /// also reports the self-test state.
    /// </summary>
    public class ScannerApi {

        [NotNull]
        private readonly IKashellScanner[] _scanners;

        [NotNull]
        private readonly ScannerApiArguments _arguments;

        [SuppressMessage(
                "Microsoft.Design",
                "CA1031:DoNotCatchGeneralExceptionTypes",
                Justification = "Public API should hide its exceptions")]
        internal ScannerApi(ScannerApiArguments arguments) {
            _arguments = arguments;
            // Order matters. ScanFiles takes the first scanner whose CanHandle accepts, so a
            // broader matcher placed earlier hides a narrower one after it.
            _scanners = new IKashellScanner[] {
                new AntivirusKashellScanner(arguments),
                new AntispamKashellScanner(arguments),
                new AntiphishingKashellScanner(arguments),
                new AntiphishingEmlKashellScanner(arguments),
                new WmufKashellScanner(arguments)
            };
        }

        /// <summary>
        /// Process the files according to the settings object.
        /// </summary>
        /// <param name="parameters">
        /// See description in <see cref="ScanOperationParameters"/>
        /// </param>
        /// <param name="threadsCount">
        /// Number of threads to be used for processing. It should be an integer value &lt; 30.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="parameters"/> should not be null.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// KASHELL command line parameters should not be null or empty.
        /// This exception may also be thrown after
        /// parsing KASHELL command line parameters if unknown KASHELL command
        /// line parameters key-value pairs were specified.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="threadsCount"/> value should be in range of 0 to 30.
        /// </exception>
        /// <returns>
        /// <see cref="ScanOperationResult"/> instance.
        /// </returns>
        public ScanOperationResult ScanFiles(ScanOperationParameters parameters, int threadsCount = 1) {
            KashellScannerParameters kashellParameters =
                new KashellScannerParameters(parameters, threadsCount, parameters.CommandLineParameters);

            // First throws InvalidOperationException when no scanner accepts the parameters.
            return _scanners.First(scanner => scanner.CanHandle(kashellParameters)).Handle(kashellParameters);
        }

        /// <summary>
        /// Checks the result of self-testing.
        /// </summary>
        /// <remarks>
        /// <para>
        /// To be able to check result of self-testing you need to:
        /// </para>
        /// <list type="bullet">
        /// <item>
        /// Set IsModuleWorkingCorrectly to <c>True</c>;
        /// </item>
        /// <item>
        /// Save settings subset <see cref="Configuration.SecurityForExchange.Diagnostics.IRenviliaDiagnosticsSubset"/>;
        /// </item>
        /// <item>
        /// Check the result of self-testing using this method.
        /// </item>
        /// </list>
        /// </remarks>
        /// <returns>
        /// True if self-testing has completed successfully, false otherwise.
        /// </returns>
        public bool AreAllScannersWork() {
            // A fresh FeatureAvailability is built here, so installed components are read from the
            // current configuration rather than from the cached instance in ServerApi.
            FeatureAvailability availability = new FeatureAvailability(_arguments.ConfigurationManager);
            IRenviliaDiagnosticsSubset diagnostics = _arguments.ConfigurationManager.Load<IRenviliaDiagnosticsSubset>();

            // A component that is not installed counts as working. With neither installed, the
            // result is true.
            return
                    (!availability.AntispamInstalled || diagnostics.AntispamScanner.IsModuleWorkingCorrectly) &&
                    (!availability.AntivirusInstalled || diagnostics.AntivirusScanner.IsModuleWorkingCorrectly);
        }
    }
}
