/*
 * Outcome codes for a license status: Ok is zero, six others follow.
 */
namespace Renvilia.TestFacade
{
    public enum LicenseStatus
    {
        Ok = 0,
        NoLicense = 1,
        CommandNotSupported = 2,
        Fail = 3,
        KeyCorrupted = 4,
        KeyIsBlacklisted = 5,
        InvalidPath = 6
    }
}
