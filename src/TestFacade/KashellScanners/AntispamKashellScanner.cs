/*
 * Antispam scan selected by an "as" command-line key. Each file is stored, described by a dummy
 * transport property set with no attachments and sent to the antispam transport processor with the
 * KAS engine on. The outcomes are compared with the antispam expected detects.
 */
using Common.Emailing;
using Enterprise.Common.Collections;
using Enterprise.Common.Mailing;
using Enterprise.Configuration;
using Enterprise.Kashell;
using Enterprise.Kashell.Implementation;
using Enterprise.Kashell.Interface;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using System;

namespace Renvilia.TestFacade.KashellScanners
{
    internal sealed class AntispamKashellScanner : AntispamOrAntiphishingKashellScannerBase
    {
        public AntispamKashellScanner( ScannerApiArguments arguments )
            : base( arguments )
        {
        }

        public override Boolean CanHandle( KashellScannerParameters item )
        {
            return item.KashellParameters.Keys.ContainsKey( "as" );
        }

        protected override ScanOperationResult RunScanningCore( KashellScannerParameters parameters )
        {
            // Enables the KAS engine and switches off both the standard antiphishing checker and
            // the WMUF checker.
            ConfigureAntispamEngine( useAntispamChecker: true );
            return KashellScannerHelper.ScanFiles( parameters.ScanOperationParameters, ( contentId, size, subject ) => GetProcessResult( parameters, contentId, size, subject ), parameters.ThreadsCount, Arguments.ObjectStore, KashellResultsCollectionExtensions.AntispamExpectedDetects );
        }

        private ProcessResult GetProcessResult( KashellScannerParameters parameters, Guid contentId, long size, string subject )
        {
            AntispamTransportProcessorResult antispamTransportProcessorResult = GetAntispamTransportProcessorResult( parameters, contentId, size, new AntispamMessageAttachment[ 0 ], subject );
            // The processor's KashellResult and Action are kept. The headers it added, joined with
            // commas, go in as the third ProcessResult argument.
            return new ProcessResult( antispamTransportProcessorResult.ProcessResult.KashellResult, antispamTransportProcessorResult.ProcessResult.Action, antispamTransportProcessorResult.ModifiedProperties.NewHeaders.JoinToString( "," ) );
        }
    }
}
