namespace Renvilia.TestFacade
{
    /// <summary>
    /// Both install flags are checked before scanning, and a missing module yields
    /// ModuleIsNotInstalled.
    /// </summary>
    public interface IFeatureAvailability
    {
        /// True if Antispam module is installed
        bool AntispamInstalled { get; }

        /// True if Antivirus module is installed
        bool AntivirusInstalled { get; }

        /// Array of disabled components names (component name supposed to be as they appear in HTML report for supportfiles)
        string[] DisabledComponents { get; }
    }
}
