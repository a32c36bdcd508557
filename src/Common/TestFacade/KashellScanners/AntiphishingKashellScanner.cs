/*
 * Runs an antiphishing scan over message items when the command line carries an "ap" key and no
 * "eml" key. Each item path becomes an AntiphishingScanningItem. Its body and attachments go into
 * the object store and are described by a dummy transport property set built by the shared base
 * class. That set is passed to the heuristic antiphishing scanner. KashellScannerHelper shuffles,
 * times and reports the results and compares them with the antiphishing expected detects. The base
 * class's Handle saves the antispam and antiphishing settings before this runs and restores them
 * afterwards.
 */
using Common.Emailing;
using Configuration.SecurityForExchange.Antispam.BusinessRules;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Mailing;
using Enterprise.Common.Services;
using Enterprise.Configuration;
using Enterprise.Configuration.Subsets.Miscellaneous;
using Enterprise.Kashell;
using Enterprise.Kashell.Implementation.Antiphishing;
using Enterprise.Kashell.Interface;
using Enterprise.ObjectStore;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using System;
using System.Linq;
using BusinessRules.Antispam.Antiphishing;

namespace Renvilia.TestFacade.KashellScanners
{
    internal sealed class AntiphishingKashellScanner : AntispamOrAntiphishingKashellScannerBase
    {
        public AntiphishingKashellScanner( ScannerApiArguments arguments )
            : base( arguments )
        {
        }

        public override Boolean CanHandle( KashellScannerParameters item )
        {
            return item.KashellParameters.Keys.ContainsKey( "ap" ) && !item.KashellParameters.Keys.ContainsKey( "eml" );
        }

        protected override ScanOperationResult RunScanningCore( KashellScannerParameters parameters )
        {
            // With arguments (false, true) the KAS engine is disabled, the standard antiphishing
            // checker is enabled and the WMUF checker is switched off.
            ConfigureAntispamEngine( false, true );

            // When this flag is set, the helper reports a Detect result as Error and also records
            // the item's silent-detect type.
            Boolean isSilentDetectEnabled = Arguments.ConfigurationManager.Load<IDebuggingSettings>().IsAntiPhishingSilentDetectEnabled;

            // Resolved once and shared by every scanning thread.
            IKashellAntiphishingScanner antiphishingScanner = Arguments.ServiceProvider.GetService<IKashellAntiphishingScanner>();
            return KashellScannerHelper.ScanInMultipleThreads(
                () => KashellScannerHelper.ScanItems( ( itemPath ) =>
                {
                    var scanningItem = new AntiphishingScanningItem( itemPath );

                    // ToArray creates the stored attachment streams once, before the scan, and the
                    // using block disposes the collection after the scan returns.
                    using ( var attachmentStreams = scanningItem.GetAttachmentStreams( Arguments.ObjectStore ).ToArray().ToDisposableCollection() )
                    {
                        // The body is wrapped by WrapUrlInMime and stored as a string. Its store
                        // id is used both inside the property set and as the body id for
                        // ScanWithHeuristics, and its Size becomes the message size.
                        using ( IStoreObject mailBody = Arguments.ObjectStore.StoreString( scanningItem.Body.WrapUrlInMime() ) )
                        {
                            return antiphishingScanner.ScanWithHeuristics(
                                    CreateDummyAntispamTransportMessagePropertySet( mailBody.Id,
                                                                                    attachmentStreams.Select( GetMessageAttachment ).ToArray(),
                                                                                    mailBody.Size,
                                                                                    scanningItem.Subject,
                                                                                    scanningItem.SessionClientAddress ?? DefaultClientAddress, parameters.KashellParameters ),
                                                                                    mailBody.Id );
                        }
                    }
                }, parameters.ScanOperationParameters, KashellResultsCollectionExtensions.AntiphishingExpectedDetects, isSilentDetectEnabled ), parameters.ThreadsCount );
        }

        /// <summary>
        /// Maps a stored attachment to the record the property set carries, referring to the
        /// content by its object-store id.
        /// </summary>
        private static AntispamMessageAttachment GetMessageAttachment( AttachmentStream<IStoreObject> attachmentStream )
        {
            return new AntispamMessageAttachment( attachmentStream.FileName,
                                                  attachmentStream.ContentType,
                                                  attachmentStream.Content.Id );
        }
    }
}
