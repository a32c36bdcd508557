namespace Renvilia.Scan {
    using System;
    using System.Linq;
    using Enterprise.Common.Logging;
    using Enterprise.Kashell.Implementation;
    using Enterprise.Kashell.Interface;
    using Renvilia.TestFacade;

    /// <summary>
    /// Applies the .xml subset files it is given, scans the other items with the Kashell command line
    /// made of the arguments that start with '/', and prints the report lines and the result.
    /// </summary>
    internal static class Program {
        private static void Main(string[] args) {
            Func<string, bool> isSubsetFile = arg => arg.EndsWith(".xml", StringComparison.OrdinalIgnoreCase);
            Func<string, bool> isParameter = arg => arg.StartsWith("/", StringComparison.Ordinal);

            using (var api = new ServerApi(new ComponentLogger())) {
                foreach (string subsetFile in args.Where(isSubsetFile)) {
                    api.Configuration.ChangeSubsetWithContentFromFile(subsetFile);
                }

                var commandLine = new CommandLineParameters(string.Join(" ", args.Where(isParameter)));
                string[] items = args.Where(arg => !isParameter(arg) && !isSubsetFile(arg)).ToArray();
                int threadsCount = commandLine.Keys.TryGetValue(RenviliaCommandLineConstants.KeyThreads, out string threads)
                    ? int.Parse(threads)
                    : 1;

                ScanOperationResult result = api.Scanner.ScanFiles(new ScanOperationParameters(items, commandLine, Console.Out), threadsCount);
                Console.WriteLine(result);
            }
        }
    }
}
