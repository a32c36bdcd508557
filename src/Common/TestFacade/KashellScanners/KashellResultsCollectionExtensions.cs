/*
 * Holds the result sets each scanner kind must report for a detect, and reduces a sequence of
 * per-item Kashell results to Success or Fail against one of them.
 */
using Enterprise.Kashell;
using Enterprise.Kashell.Interface;
using System.Collections.Generic;
using System.Linq;

namespace Renvilia.TestFacade.KashellScanners
{
    internal static class KashellResultsCollectionExtensions
    {
        public static readonly KashellResult[] AntivirusExpectedDetects = { KashellResult.Infected };

        public static readonly KashellResult[] AntispamExpectedDetects = { KashellResult.Spam };

        public static readonly KashellResult[] AntiphishingExpectedDetects = { KashellResult.Phishing };

        public static readonly KashellResult[] WmufExpectedDetects = { KashellResult.Phishing };

        /// <summary>
        /// The scan succeeds when every item's result is one of the expected detects.
        /// </summary>
        public static ScanOperationResult GetScanOperationResult( this IEnumerable<KashellResult> results, KashellResult[] expectedDetects )
        {
            // All is true for an empty sequence, so no results give Success; results {Infected,
            // Clean} against AntivirusExpectedDetects give Fail because Clean is not listed.
            return results.All( expectedDetects.Contains ) ? ScanOperationResult.Success : ScanOperationResult.Fail;
        }
    }
}
