/*
 * Base for tests: each instance gets its own server API and temporary folder, both torn down in
 * Dispose, with helpers for files and the deployment configuration.
 */
namespace Renvilia.TestFacade.Tests {
    using System;
    using System.IO;
    using System.Linq;
    using Enterprise.Common.Logging;

    /// <summary>
    /// Each test connects a server API of its own and has a folder of its own for its files.
    /// </summary>
    public abstract class ServerApiTest : IDisposable {
        protected ServerApiTest() {
            // Folder is already set by its initializer when this runs, so the directory exists
            // before WriteFile is used.
            Directory.CreateDirectory(Folder);
        }

        protected ServerApi Api { get; } = new ServerApi(new ComponentLogger());

        protected string Folder { get; } = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose() {
            Api.Dispose();
            // The recursive delete removes every file the test wrote.
            Directory.Delete(Folder, true);
        }

        protected string WriteFile(string name, string content) {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        protected void SetDeployment(params string[] componentIds) {
            // Each id becomes one RenviliaComponent element, so SetDeployment("a", "b") yields two
            // and no ids yields an empty Components.
            Api.Configuration.ChangeSubset(
                "<configuration><RenviliaDeploymentInformation><Components>"
                + string.Concat(componentIds.Select(id => "<RenviliaComponent><ComponentId>" + id + "</ComponentId></RenviliaComponent>"))
                + "</Components></RenviliaDeploymentInformation></configuration>");
        }
    }
}
