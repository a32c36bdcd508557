/*
 * Carries the scan operation settings, the thread count and the command-line parameters whose keys
 * choose a scanner. The values are assigned only in the constructor.
 */
using Enterprise.Kashell.Implementation;
using Enterprise.Kashell.Interface;

namespace Renvilia.TestFacade.KashellScanners
{
    internal sealed class KashellScannerParameters
    {
        public KashellScannerParameters(ScanOperationParameters scanOperationParameters, int threadsCount, CommandLineParameters kashellParameters )
        {
            ScanOperationParameters = scanOperationParameters;
            ThreadsCount = threadsCount;
            KashellParameters = kashellParameters;
        }

        public ScanOperationParameters ScanOperationParameters { get; private set; }

        public int ThreadsCount { get; private set; }

        public CommandLineParameters KashellParameters { get; private set; }
    }
}
