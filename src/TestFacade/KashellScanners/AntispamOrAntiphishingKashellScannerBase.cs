/*
 * Common base for the antispam-family scanners. Handle refuses to run when the antispam module is
 * missing. Otherwise it snapshots the antispam general and antiphishing settings, runs the
 * subclass's RunScanningCore and saves the snapshot back in a finally block, so changes made by
 * ConfigureAntispamEngine last for one scan only. Subclasses pick checkers with
 * ConfigureAntispamEngine. They build a test message with
 * CreateDummyAntispamTransportMessagePropertySet or pass one through the transport processor with
 * GetAntispamTransportProcessorResult.
 */
using Common.Emailing;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Enterprise.Common;
using Enterprise.Common.Mailing;
using Enterprise.Common.Services;
using Enterprise.Configuration;
using Enterprise.Kashell.Implementation;
using Enterprise.Kashell.Interface;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using System;

namespace Renvilia.TestFacade.KashellScanners
{
    internal abstract class AntispamOrAntiphishingKashellScannerBase : KashellScannerBase<AntispamTransportMessageProperties>
    {
        /// <summary>
        /// Used as the session client address whenever a caller supplies none.
        /// </summary>
        protected const string DefaultClientAddress = "55.55.55.55";
        private IAntispamGeneralSettings _antispamGeneralSettings;
        private IAntiphishingSettings2 _antiphishingSettings;

        private readonly IAntispamTransportProcessor _antispamTransportProcessor;

        protected AntispamOrAntiphishingKashellScannerBase(ScannerApiArguments arguments)
            : base(arguments)
        {
            // Resolved once per scanner and reused for every item and thread.
            _antispamTransportProcessor = Arguments.ServiceProvider.GetService<IAntispamTransportProcessor>();
        }

        public override ScanOperationResult Handle(KashellScannerParameters item)
        {
            // Checked before the snapshot is taken, so a missing module leaves the settings
            // untouched.
            if (!Arguments.FeatureAvailability.AntispamInstalled)
            {
                return ScanOperationResult.ModuleIsNotInstalled;
            }

            // Runs before the try because RestoreAntispamSettings guards that both snapshots
            // exist.
            RememberAntispamSettings();
            try
            {
                return RunScanningCore(item);
            }
            finally
            {
                RestoreAntispamSettings();
            }
        }

        protected abstract ScanOperationResult RunScanningCore(KashellScannerParameters parameters);

        protected override InterceptorType InterceptorType => InterceptorType.Transport;

        protected void ConfigureAntispamEngine(Boolean useAntispamChecker = false,
                                               Boolean useStandardAntiphishingChecker = false)
        {
            // The WMUF checker is turned off on every call; only the standard checker follows the
            // argument.
            Arguments.ConfigurationManager.Modify<IAntiphishingSettings2>(settings => { settings.UseStandardChecker = useStandardAntiphishingChecker; settings.UseWmufChecker = false; });
            // Protection is always enabled, and the KAS engine is disabled unless
            // useAntispamChecker is true. With the defaults (false, false), both KAS and the
            // standard antiphishing checker end up off.
            Arguments.ConfigurationManager.Modify<IAntispamGeneralSettings>(settings => { settings.ProtectionEnabled = true; settings.KasEngineDisabled = !useAntispamChecker; });
        }

        protected AntispamTransportProcessorResult GetAntispamTransportProcessorResult( KashellScannerParameters parameters, Guid contentId, long size, AntispamMessageAttachment[] attachments, string subject, string sessionClientAddress = null )
        {
            // The same contentId names the request and the stored body inside the property set.
            return _antispamTransportProcessor.Process( new AntispamTransportProcessorRequest( contentId, CreateDummyAntispamTransportMessagePropertySet( contentId, attachments, size, subject, sessionClientAddress ?? DefaultClientAddress, parameters.KashellParameters ) ) );
        }

        protected AntispamTransportMessageProperties CreateDummyAntispamTransportMessagePropertySet( Guid contentId,
                                                                                                     AntispamMessageAttachment[] attachments,
                                                                                                     long size,
                                                                                                     String subject,
                                                                                                     String sessionClientAddress,
                                                                                                     CommandLineParameters commandLineParameters )
        {
            AntispamTransportMessageProperties messagePropertySet = CreateMessagePropertySet( commandLineParameters, subject, size );
            // Initialize runs before the assignments below, so the fields set after it keep the
            // values assigned here.
            TestMessageHelper.Initialize( messagePropertySet );

            // The MIME From header copies the envelope From, which came from the from key or from
            // initialization.
            messagePropertySet.MimeHeaderFrom = messagePropertySet.From;
            messagePropertySet.SessionClientAddress = sessionClientAddress;
            messagePropertySet.ObjectStoredMailBodyIds = new Guid[] { contentId };
            messagePropertySet.Attachments = attachments;
            messagePropertySet.AcceptedDomains = String.Empty;

            return messagePropertySet;
        }

        private void RememberAntispamSettings()
        {
            _antispamGeneralSettings = Arguments.ConfigurationManager.Load<IAntispamGeneralSettings>();
            _antiphishingSettings = Arguments.ConfigurationManager.Load<IAntiphishingSettings2>();
        }

        private void RestoreAntispamSettings()
        {
            // Fails if RememberAntispamSettings did not run first, since there would be no
            // snapshot to save back.
            Guard.CheckTrue( _antispamGeneralSettings != null && _antiphishingSettings != null, $"{nameof(RememberAntispamSettings)}() should be called before RestoreAntispamSettings()." );
            Arguments.ConfigurationManager.Save( _antispamGeneralSettings );
            Arguments.ConfigurationManager.Save( _antiphishingSettings );
        }
    }
}
