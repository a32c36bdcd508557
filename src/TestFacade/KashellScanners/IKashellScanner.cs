/*
 * Scanners tell whether they take given parameters and turn those into a ScanOperationResult.
 */
using Enterprise.Kashell.Interface;

namespace Renvilia.TestFacade.KashellScanners
{
    internal interface IKashellScanner
    {
        bool CanHandle( KashellScannerParameters item );

        ScanOperationResult Handle( KashellScannerParameters item );
    }
}
