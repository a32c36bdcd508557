/*
 * Checks the server API's database update against the stub update tasks, which succeed only when
 * their source folder exists and holds at least one file. Each test reads the overall
 * UpdateOperationResult and, through the two completion events, the result code each task stored.
 * The cases are a given folder, a missing one, an empty source, the source configured through the
 * RENVILIA_UPDATE_SOURCE environment variable, and a deployment with only Antispam.
 */
namespace Renvilia.TestFacade.Tests {
    using System;
    using System.IO;
    using Enterprise.Configuration.Subsets.Updates;
    using Enterprise.Kashell.Interface;
    using Xunit;

    public sealed class DatabasesTests : ServerApiTest {
        [Fact]
        public void UpdateFromAFolderWithBasesSucceedsAndReportsBothStatuses() {
            // Any file makes the folder count as an available source; neither its name nor its
            // content is read.
            WriteFile("bases.dat", "bases");
            DatabasesApi databases = Api.Databases;
            // Nullable so that an event that never fires leaves null and fails the assertions
            // below.
            UpdateResultCode? antivirus = null, antispam = null;
            databases.AntivirusBasesUpdateCompleted += status => antivirus = status.ResultCode;
            databases.AntispamBasesUpdateCompleted += status => antispam = status.ResultCode;

            Assert.Equal(UpdateOperationResult.Success, databases.Update(Folder));
            Assert.Equal(UpdateResultCode.Successfully, antivirus);
            Assert.Equal(UpdateResultCode.Successfully, antispam);
        }

        [Fact]
        public void UpdateFromAMissingFolderFailsAndAnEmptySourceIsRefused() {
            Assert.Equal(UpdateOperationResult.Fail, Api.Databases.Update(Path.Combine(Folder, "missing")));
            // An empty source is refused with an exception instead of being reported as Fail.
            Assert.Throws<ArgumentException>(() => Api.Databases.Update(string.Empty));
        }

        [Fact]
        public void UpdateWithoutSourceUsesTheServersConfiguredSource() {
            // With no argument the tasks fall back to the server's configured source, which the
            // stub update manager reads from this variable.
            Environment.SetEnvironmentVariable("RENVILIA_UPDATE_SOURCE", Folder);
            try {
                // Folder holds no file yet, so the configured source counts as unavailable.
                Assert.Equal(UpdateOperationResult.Fail, Api.Databases.Update());
                WriteFile("bases.dat", "bases");
                Assert.Equal(UpdateOperationResult.Success, Api.Databases.Update());
            } finally {
                // Environment variables are process-wide, so clearing the variable here keeps
                // later tests from picking up this folder.
                Environment.SetEnvironmentVariable("RENVILIA_UPDATE_SOURCE", null);
            }
        }

        [Fact]
        public void WithOnlyAntispamInstalledOnlyItsTaskRunsAndTheResultFollowsIt() {
            SetDeployment("Antispam");
            DatabasesApi databases = Api.Databases;
            bool antivirusUpdated = false;
            UpdateResultCode? antispam = null;
            databases.AntivirusBasesUpdateCompleted += _ => antivirusUpdated = true;
            databases.AntispamBasesUpdateCompleted += status => antispam = status.ResultCode;

            // Only the antispam task runs, so the overall Fail follows its SourceUnavailable
            // result and the antivirus event never fires.
            Assert.Equal(UpdateOperationResult.Fail, databases.Update(Path.Combine(Folder, "missing")));
            Assert.False(antivirusUpdated);
            Assert.Equal(UpdateResultCode.SourceUnavailable, antispam);
        }
    }
}
