// Stand-in for the maker's Kashell test-shell framework: command line, scan parameters, results and report.
namespace Enterprise.Kashell {
    public enum KashellResult {
        NoDetect,
        Detect,
        Error,
        Infected,
        Spam,
        Phishing
    }
}

namespace Enterprise.Common.Kashell {
    using Enterprise.Kashell;

    public static class KashellResultExtensions {
        public static string GetSilentDetectType(this KashellResult result, bool isSilentDetectEnabled) {
            return isSilentDetectEnabled && result == KashellResult.Detect ? "SilentDetect" : string.Empty;
        }
    }
}

namespace Enterprise.Kashell.Interface {
    using System.Collections.Generic;
    using System.IO;
    using Enterprise.Kashell.Implementation;
    using Enterprise.Kashell.Report;

    public enum ScanOperationResult {
        Success,
        Fail,
        Aborted,
        ModuleIsNotInstalled
    }

    public enum UpdateOperationResult {
        Success,
        Fail
    }

    public sealed class ProcessResult {
        public ProcessResult(KashellResult kashellResult, string action, string verdictName) {
            KashellResult = kashellResult;
            Action = action;
            VerdictName = verdictName;
        }

        public KashellResult KashellResult { get; }

        public string Action { get; }

        public string VerdictName { get; }
    }

    public sealed class AbortionRequestIndicator {
        public volatile bool IsBreakRequested;
    }

    public sealed class ScanOperationParameters {
        public ScanOperationParameters(IEnumerable<string> itemsToScan, CommandLineParameters commandLineParameters, TextWriter report) {
            ItemsToScan = itemsToScan;
            CommandLineParameters = commandLineParameters;
            ReportBuilder = new ReportBuilder(report);
        }

        public IEnumerable<string> ItemsToScan { get; }

        public CommandLineParameters CommandLineParameters { get; }

        public AbortionRequestIndicator AbortionRequestIndicator { get; } = new AbortionRequestIndicator();

        public ReportBuilder ReportBuilder { get; }
    }
}

namespace Enterprise.Kashell.Implementation {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A Kashell command line such as <c>/av /threads:2 /subject:"Hello there"</c>: a key a parameter, empty for a bare flag.
    /// </summary>
    public sealed class CommandLineParameters {
        private static readonly Regex Parameter = new Regex(@"(?<!\S)/(\w+)(?::(""[^""]*""|\S*))?");

        public CommandLineParameters(string commandLine) {
            Keys = Parameter.Matches(commandLine).ToDictionary(
                    match => match.Groups[1].Value,
                    match => match.Groups[2].Value.Trim('"'),
                    StringComparer.OrdinalIgnoreCase);
        }

        public IDictionary<string, string> Keys { get; }
    }
}

namespace Enterprise.Kashell.Implementation.Antiphishing {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Enterprise.Common.Mailing;
    using Enterprise.ObjectStore;

    /// <summary>
    /// An antiphishing item file: header lines (<c>Subject:</c>, <c>ClientAddress:</c>, <c>Attachment:</c> with a path
    /// next to the item), a blank line, then the body.
    /// </summary>
    public sealed class AntiphishingScanningItem {
        private readonly List<string> _attachments = new List<string>();

        public AntiphishingScanningItem(string itemPath) {
            string[] lines = File.ReadAllLines(itemPath);
            int headersEnd = Array.IndexOf(lines, string.Empty);
            headersEnd = headersEnd < 0 ? lines.Length : headersEnd;
            foreach (string[] header in lines.Take(headersEnd).Select(line => line.Split(':', 2))) {
                string value = header[1].Trim();
                switch (header[0]) {
                    case "Subject":
                        Subject = value;
                        break;
                    case "ClientAddress":
                        SessionClientAddress = value;
                        break;
                    case "Attachment":
                        _attachments.Add(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(itemPath)), value));
                        break;
                }
            }
            Body = string.Join(Environment.NewLine, lines.Skip(headersEnd + 1));
        }

        public string Subject { get; private set; }

        public string SessionClientAddress { get; private set; }

        public string Body { get; }

        public IEnumerable<AttachmentStream<IStoreObject>> GetAttachmentStreams(IObjectStore objectStore) {
            return _attachments.Select(path => new AttachmentStream<IStoreObject>(Path.GetFileName(path), "application/octet-stream", objectStore.StoreFile(path)));
        }
    }
}

namespace Enterprise.Kashell.Report {
    using System;
    using System.IO;

    public sealed class ReportItem {
        private readonly string _line;

        public ReportItem(DateTime time, TimeSpan elapsedTime, KashellResult result, string verdictName, string silentDetectType, string item) {
            _line = string.Join("\t", time.ToString("s"), (long)elapsedTime.TotalMilliseconds + "ms", result, verdictName, silentDetectType, item);
        }

        public override string ToString() {
            return _line;
        }
    }

    /// <summary>
    /// Writes each report item as one tab-separated line, safely from several threads.
    /// </summary>
    public sealed class ReportBuilder {
        private readonly TextWriter _writer;

        public ReportBuilder(TextWriter writer) {
            _writer = writer;
        }

        public void WriteReportItemInformation(ReportItem item) {
            lock (_writer) {
                _writer.WriteLine(item);
            }
        }
    }
}
