/*
 * Shared scanning loop for the Kashell scanners. ScanItems goes over the item list in shuffled
 * order and stops with Aborted once a break is requested. It times each callback, remaps silent
 * detects, writes one report item per scanned item and finally compares the collected results with
 * the expected detects. ScanFiles wraps that loop so each item is first stored as a file in the
 * object store, and ScanInMultipleThreads runs a whole scan on one or more threads. The scanners
 * supply only the per-item callback.
 */
using Enterprise.Common;
using Enterprise.Common.Kashell;
using Enterprise.Common.Mailing;
using Enterprise.Kashell;
using Enterprise.Kashell.Implementation;
using Enterprise.Kashell.Interface;
using Enterprise.Kashell.Report;
using Enterprise.ObjectStore;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Renvilia.TestFacade.KashellScanners
{
    internal static class KashellScannerHelper
    {
        public static ScanOperationResult ScanFiles( ScanOperationParameters parameters,
                                                     Func<Guid, long, String, ProcessResult> getScanResult,
                                                     int threadsCount,
                                                     IObjectStore objectStore,
                                                     KashellResult[] expectedDetects)
        {
            return ScanInMultipleThreads( () => ScanFiles( getScanResult, parameters, objectStore, expectedDetects ), threadsCount );
        }

        public static ScanOperationResult ScanItems( Func<String, ProcessResult> getScanResult,
                                                     ScanOperationParameters parameters,
                                                     int threadsCount,
                                                     KashellResult[] expectedDetects,
                                                     Boolean isSilentDetectEnabled = false )
        {
            return ScanInMultipleThreads( () => ScanItems( getScanResult, parameters, expectedDetects, isSilentDetectEnabled ), threadsCount );
        }

        public static ScanOperationResult ScanItems( Func<String, ProcessResult> getScanResult,
                                                     ScanOperationParameters parameters,
                                                     KashellResult[] expectedDetects,
                                                     Boolean isSilentDetectEnabled = false )
        {
            // The list is local to each call, so under ScanInMultipleThreads each thread builds
            // and totals its own results.
            List<KashellResult> scanResults = new List<KashellResult>();
            foreach ( String item in parameters.ItemsToScan.Shuffle() )
            {
                // Checked before each item, so a break stops the loop between items. Report lines
                // already written stay, but no total is computed.
                if ( parameters.AbortionRequestIndicator.IsBreakRequested )
                {
                    return ScanOperationResult.Aborted;
                }

                ExecutionTimer scanTimer = new ExecutionTimer();
                ProcessResult scanResult = scanTimer.MeasuredExecute( () => getScanResult( item ) );

                // Taken from the raw result before mapping, so the report keeps this value even
                // when the result itself is changed to Error.
                String silentDetectType = scanResult.KashellResult.GetSilentDetectType( isSilentDetectEnabled );
                KashellResult mappedResult = MapSilentDetectResult( scanResult.KashellResult, isSilentDetectEnabled );

                parameters.ReportBuilder.WriteReportItemInformation( new ReportItem( DateTime.Now,
                                                                                     scanTimer.ElapsedTime,
                                                                                     mappedResult,
                                                                                     scanResult.VerdictName,
                                                                                     silentDetectType,
                                                                                     item ) );
                scanResults.Add( mappedResult );
            }
            // The mapped results are what gets compared with expectedDetects, so with silent
            // detect enabled the comparison sees Error where the engine returned Detect.
            return scanResults.GetScanOperationResult( expectedDetects );
        }

        public static ScanOperationResult ScanInMultipleThreads( Func<ScanOperationResult> performScanning, int threadsCount )
        {
            // A threadsCount of one runs the scan on the calling thread. Zero or less fails this
            // guard.
            Guard.CheckInvariant( threadsCount >= 1, "threadsCount must be >= 1" );
            if ( threadsCount == 1 )
            {
                return performScanning();
            }

            ScanOperationResult scanResult = ScanOperationResult.Success;

            // Each thread runs the full performScanning callback, so 3 threads over 10 items make
            // 30 scans. The value returned is whatever the thread that assigned last wrote into
            // scanResult.
            Thread[] threads = Enumerable.Range( 1, threadsCount ).Select( _ => new Thread( () => { scanResult = performScanning(); } ) ).ToArray();
            foreach ( Thread thread in threads )
            {
                thread.Start();
            }
            foreach ( Thread thread in threads )
            {
                // Joining every thread makes the call block until all scans have finished.
                thread.Join();
            }

            return scanResult;
        }

        private static ScanOperationResult ScanFiles( Func<Guid, long, String, ProcessResult> getScanResult,
                                                      ScanOperationParameters parameters,
                                                      IObjectStore objectStore,
                                                      KashellResult[] expectedDetects )
        {
            // No isSilentDetectEnabled is passed, so file scans use the default false and their
            // results are never remapped.
            return ScanItems( ( scanItem ) =>
            {
                using ( IStoreObject bodyObject = objectStore.StoreFile( scanItem ) )
                {
                    // The size is read from the file on disk. The file path itself is passed as
                    // the third argument, which the scanners use as the default subject.
                    long contentSize = new System.IO.FileInfo( scanItem ).Length;
                    return getScanResult( bodyObject.Id, contentSize, scanItem );
                }
            }, parameters, expectedDetects  );
        }

        /// <summary>
        /// Only Detect with silent detect enabled changes, and it becomes Error. Example: Detect
        /// with the flag off stays Detect, and any other result passes through unchanged either
        /// way.
        /// </summary>
        private static KashellResult MapSilentDetectResult( KashellResult kashellResult, Boolean isSilentDetectEnabled )
        {
            if ( kashellResult == KashellResult.Detect )
            {
                if ( !isSilentDetectEnabled )
                {
                    return kashellResult;
                }
                return KashellResult.Error;
            }
            return kashellResult;
        }
    }
}
