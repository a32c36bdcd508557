using System;

namespace Renvilia.TestFacade
{
    /// <summary>
    /// Command-line keys read by the scanners. "as" is also matched as a literal in
    /// AntispamKashellScanner.CanHandle.
    /// </summary>
    public static class RenviliaCommandLineConstants
    {
        /// <summary>
        /// A flag that tells Renvilia.Console that a scanning is required
        /// </summary>
        public const String FlagScanAs = "as";

        /// <summary>
        /// If /threads parameter is not available it's value must be 1
        /// </summary>
        public const String KeyThreads = "threads";

        /// <summary>
        /// These three keys override message fields in KashellScannerBase.CreateMessagePropertySet.
        /// From and To get no fallback value.
        /// </summary>
        public const String KeyFrom = "from";

        public const String KeyTo = "to";

        public const String KeySubject = "subject";
    }
}
