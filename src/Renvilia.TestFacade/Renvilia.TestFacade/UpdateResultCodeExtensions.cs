namespace Renvilia.TestFacade {
    using Enterprise.Configuration.Subsets.Updates;
    using Enterprise.Kashell.Interface;

    internal static class UpdateResultCodeExtensions {
        /// <summary>
        /// The update succeeds when both the antivirus and the antispam bases were updated successfully.
        /// </summary>
        public static UpdateOperationResult Combine(this UpdateResultCode antivirusResult, UpdateResultCode antispamResult) {
            return antivirusResult == UpdateResultCode.Successfully && antispamResult == UpdateResultCode.Successfully
                ? UpdateOperationResult.Success
                : UpdateOperationResult.Fail;
        }
    }
}
