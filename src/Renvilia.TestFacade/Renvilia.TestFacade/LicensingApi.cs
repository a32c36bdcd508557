namespace Renvilia.TestFacade {
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using Enterprise.Common.Licensing;
    using Enterprise.Eka.Interfaces.Licensing;
    using Enterprise.Common;

    /// <summary>
    /// Provides API for license operations.
    /// </summary>
    public sealed class LicensingApi {
        private readonly ILicensingProvider _licensingProvider;

        public LicensingApi(ILicensingProvider licensingProvider) {
            _licensingProvider = licensingProvider;
        }

        /// <summary>
        /// Adds license to the product.
        /// </summary>
        /// <param name="licenseFilePath">
        /// Path to license file.
        /// </param>
        /// <returns>
        /// True, when license was added successfully, otherwise false.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="licenseFilePath"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="licenseFilePath"/> is empty.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// file from file path <paramref name="licenseFilePath"/> not found.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="licenseFilePath"/> is empty.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// length of specified file is zero or file is empty.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// specified file is not valid key file.
        /// </exception>
        ///
        /// <exception cref="DirectoryNotFoundException">
        /// <paramref name="licenseFilePath"/> contains invalid directory path.
        /// </exception>
        /// <exception cref="IOException">
        /// An I/O error occurred while opening the file.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// specified file path has is readonly, or the caller does not have the required permission.
        /// </exception>
        ///
        /// <exception cref="PathTooLongException">
        /// <paramref name="licenseFilePath"/> is too long.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// <paramref name="licenseFilePath"/> is in incorrect format.
        /// </exception>
        /// <exception cref="SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        [SuppressMessage(
                "Microsoft.Design",
                "CA1031:DoNotCatchGeneralExceptionTypes",
                Justification = "Public API should hide its exceptions")]
        public LicenseOperationResult Add(string licenseFilePath) {
            // The path is validated before any file access.
            Guard.CheckNotEmpty(licenseFilePath, "licenseFilePath");

            // The sharing flags let other processes read, write or delete the file while it is
            // open here.
            using (FileStream stream = new FileStream(
                    licenseFilePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                // The buffer is sized to the file's full length, and that array is passed to the
                // provider as the new active key.
                byte[] licenseKeyBytes = new byte[stream.Length];
                stream.Read(licenseKeyBytes, 0, licenseKeyBytes.Length);

                return _licensingProvider.ChangeActiveKey(licenseKeyBytes);
            }
        }

        /// <summary>
        /// Gets license state.
        /// </summary>
        /// <returns>
        /// Instance of <see cref="LicenseState"/> struct.
        /// </returns>
        public LicenseState Check() {
            LicensingStatusInfo2 licensingStatusInfo = _licensingProvider.GetLicensingStatusInfo();

            // Days till expiration are reported only for a valid license. Any invalidity reason
            // gives 0.
            return licensingStatusInfo.InvalidityReason == InvalidityReason.None ? 
                new LicenseState(LicenseStatus.Ok, licensingStatusInfo.DaysTillExpirationDate) :
                new LicenseState(MapLicenseInvalidityReason(licensingStatusInfo.InvalidityReason), 0);
        }

        /// <summary>
        /// Retrieves license information.
        /// </summary>
        /// <returns>
        /// License status info.
        /// </returns>
        public LicensingStatusInfo2 GetLicenseStatus() {
            return _licensingProvider.GetLicensingStatusInfo();
        }

        /// <summary>
        /// Permanently delete license from product.
        /// </summary>
        public void Delete() {
            // Removes the active key first, then the additional key.
            _licensingProvider.RemoveActiveKey();
            _licensingProvider.RemoveAdditionalKey();
        }

        /// <summary>
        /// Missing, incompatible and trial-only keys all become NoLicense. Any reason not listed
        /// here maps to Fail through the default branch.
        /// </summary>
        private static LicenseStatus MapLicenseInvalidityReason(InvalidityReason invalidityReason) {
            switch (invalidityReason) {
                case InvalidityReason.KeyIsBlacklisted:
                    return LicenseStatus.KeyIsBlacklisted;
                case InvalidityReason.KeyCorrupted:
                    return LicenseStatus.KeyCorrupted;
                case InvalidityReason.NoKeys:
                case InvalidityReason.KeyIncompatible:
                case InvalidityReason.KeyRequiresTrial:
                    return LicenseStatus.NoLicense;
                default:
                    return LicenseStatus.Fail;
            }
        }
    }
}
