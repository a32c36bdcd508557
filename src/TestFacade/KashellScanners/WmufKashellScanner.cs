/*
 * Scanner chosen by a "wmuf" command-line key. It passes each item string as a URL to the
 * antiphishing scanner's WMUF-only check and compares the results with the WMUF expected detects.
 */
using Common.Emailing;
using Enterprise.Common.Services;
using Enterprise.Kashell;
using Enterprise.Kashell.Interface;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using System;

namespace Renvilia.TestFacade.KashellScanners
{
    internal sealed class WmufKashellScanner : AntispamOrAntiphishingKashellScannerBase
    {
        public WmufKashellScanner( ScannerApiArguments arguments )
            : base( arguments)
        {
        }

        public override Boolean CanHandle( KashellScannerParameters item )
        {
            return item.KashellParameters.Keys.ContainsKey( "wmuf" );
        }

        /// <summary>
        /// Unlike its siblings it does not call ConfigureAntispamEngine, so the stored settings are
        /// used as they are, though the base still saves and restores them.
        /// </summary>
        protected override ScanOperationResult RunScanningCore( KashellScannerParameters parameters )
        {
            var antiphishingScanner = Arguments.ServiceProvider.GetService<BusinessRules.Antispam.Antiphishing.IKashellAntiphishingScanner>();

            return KashellScannerHelper.ScanItems( ( url ) => antiphishingScanner.ScanUrlWithWmufCheckerOnly( url ), parameters.ScanOperationParameters, parameters.ThreadsCount, KashellResultsCollectionExtensions.WmufExpectedDetects);
        }
    }
}
