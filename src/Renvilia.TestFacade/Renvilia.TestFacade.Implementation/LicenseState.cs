namespace Renvilia.TestFacade {
    /// <summary>
    /// Contains license state information.
    /// </summary>
    public struct LicenseState {
        /// <summary>
        /// Chains to this() so the auto-properties are assigned before their setters are called, as
        /// a struct constructor requires. Check passes 0 days for any invalid license.
        /// </summary>
        public LicenseState(LicenseStatus status, int daysTillExpiration)
            : this() {
            Status = status;
            DaysTillExpiration = daysTillExpiration;
        }

        /// <summary>
        /// License status.
        /// </summary>
        public LicenseStatus Status { get; private set; }

        /// <summary>
        /// Value indicating the number of days till license expiration.
        /// </summary>
        public int DaysTillExpiration { get; private set; }
    }
}
