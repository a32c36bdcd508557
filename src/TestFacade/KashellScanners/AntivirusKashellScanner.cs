/*
 * Antivirus scan selected by an "av" command-line key. Handle snapshots the attachment-filtering
 * settings and replaces the filtering rules with a single password-protected-attachment rule. It
 * then runs the file scan through the antivirus transport processor and, in a finally block, saves
 * the snapshot back so the rule change does not outlive the scan. Each file is stored, described
 * by a transport property set and processed. The processor's ProcessResult is reported as is and
 * compared with the antivirus expected detects.
 */
using System;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Services;
using Enterprise.Configuration;
using Enterprise.Kashell.Implementation;
using Enterprise.Kashell.Interface;
using InterceptorContext;
using InterceptorContext.MessageProperties;

namespace Renvilia.TestFacade.KashellScanners
{
    internal sealed class AntivirusKashellScanner : KashellScannerBase<AntivirusTransportMessageProperties>
    {
        /// <summary>
        /// Snapshot taken by BackupAttachmentFilteringSettings and written back by
        /// RestoreAttachmentFilteringSettings.
        /// </summary>
        private IAttachmentFilteringSettings4 _attachmentFilteringSettings;

        public AntivirusKashellScanner( ScannerApiArguments arguments )
            : base( arguments )
        {
        }

        public override Boolean CanHandle( KashellScannerParameters item )
        {
            return item.KashellParameters.Keys.ContainsKey( "av" );
        }

        public override ScanOperationResult Handle( KashellScannerParameters item )
        {
            try
            {
                BackupAttachmentFilteringSettings();
                ConfigurePasswordProtectedDetection();
                // The module check happens inside this call, after the rule has been installed.
                // The finally block still restores the settings when the call returns
                // ModuleIsNotInstalled.
                return RunAntivirusScanning( item.ScanOperationParameters, item.ThreadsCount );
            }
            finally
            {
                RestoreAttachmentFilteringSettings();
            }
        }

        protected override InterceptorType InterceptorType => InterceptorType.Transport;

        /// <summary>
        /// Builds an enabled rule with action Clean that detects password-protected attachments and
        /// leaves macro detection off. Every mask and format list gets a newly created object
        /// rather than null.
        /// </summary>
        private IAttachmentFilteringRule2 CreateKashellPasswordProtectedFilteringRule()
        {
            IAttachmentFilteringRule2 result = Arguments.ObjectCreator.CreateObject<IAttachmentFilteringRule2>();

            result.IsRuleEnabled = true;
            result.RuleName = "Kashell password protected detection rule";
            // A fixed GUID, so the rule has the same id on every run.
            result.RuleId = new Guid( "D060E619-0655-4D47-9C4B-BB913A10B10B" );
            result.FilteringAction = AttachmentFilteringAction.Clean;
            result.DetectPasswordProtected = true;
            result.DetectDocumentsWithMacros = false;
            result.FileMasks = Arguments.ObjectCreator.CreateObject<IAttachmentFilteringFileMasks>();
            result.ExcludedFileMasks = Arguments.ObjectCreator.CreateObject<IAttachmentFilteringFileMasks>();
            result.FormatIds = Arguments.ObjectCreator.CreateObject<IAttachmentFilteringFormats>();
            result.ExcludedFormatIds = Arguments.ObjectCreator.CreateObject<IAttachmentFilteringFormats>();

            return result;
        }

        private void ConfigurePasswordProtectedDetection()
        {
            Arguments.ConfigurationManager.Modify<IAttachmentFilteringSettings4>(
                settings =>
                {
                    settings.IsAttachmentFilteringEnabled = true;
                    // The rules are replaced through ReplaceContentWithRange with the single
                    // Kashell rule; the earlier list comes back only through
                    // RestoreAttachmentFilteringSettings.
                    settings.Rules.ReplaceContentWithRange( new[] { CreateKashellPasswordProtectedFilteringRule() } );
                } );
        }

        private void BackupAttachmentFilteringSettings()
        {
            _attachmentFilteringSettings = Arguments.ConfigurationManager.Load<IAttachmentFilteringSettings4>();
        }

        private void RestoreAttachmentFilteringSettings()
        {
            // Fails when BackupAttachmentFilteringSettings has not stored a snapshot.
            Guard.CheckNotNull( _attachmentFilteringSettings, $"{nameof( _attachmentFilteringSettings )} != null" );
            Arguments.ConfigurationManager.Save( _attachmentFilteringSettings );
        }

        private ScanOperationResult RunAntivirusScanning( ScanOperationParameters parameters, Int32 threadsCount )
        {
            if ( !Arguments.FeatureAvailability.AntivirusInstalled )
            {
                return ScanOperationResult.ModuleIsNotInstalled;
            }

            ScanOperationResult result = KashellScannerHelper.ScanFiles( parameters,
                                                                       ( contentId, size, subject ) =>
                                                                       {
                                                                           // Reads from, to and subject from
                                                                           // parameters.CommandLineParameters. Here subject is
                                                                           // the file path, which is used unless a subject key
                                                                           // is given.
                                                                           var antivirusMessagePropertySet = CreateMessagePropertySet( parameters.CommandLineParameters, subject, size );
                                                                           // The processor is resolved anew for each file, on
                                                                           // whichever thread scans it.
                                                                           var antivirusMessageProcessor = Arguments.ServiceProvider.GetService<IAntivirusTransportProcessor>();
                                                                           return GetAntivirusScanResult( contentId, antivirusMessagePropertySet, antivirusMessageProcessor );
                                                                       },
                                                                       threadsCount,
                                                                       Arguments.ObjectStore,
                                                                       KashellResultsCollectionExtensions.AntivirusExpectedDetects);
            return result;
        }
        private static ProcessResult GetAntivirusScanResult( Guid contentId, AntivirusTransportMessageProperties antivirusMessagePropertySet, IAntivirusTransportProcessor antivirusMessageProcessor )
        {
            AntivirusTransportProcessorResult antivirusTransportProcessorResult = antivirusMessageProcessor.Process( new AntivirusTransportProcessorRequest( contentId, antivirusMessagePropertySet ) );
            // Only the ProcessResult is kept; the rest of the processor result is dropped.
            return antivirusTransportProcessorResult.ProcessResult;
        }
    }
}
