// Stand-ins for the maker's mail, interceptor and object store types that the Renvilia server's engines take.
namespace Common.Emailing {
    using System;

    public sealed class MessageHeader {
        public MessageHeader(string name, string value) {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public override string ToString() {
            return Name + ": " + Value;
        }
    }

    public sealed class AntispamMessageAttachment {
        public AntispamMessageAttachment(string fileName, string contentType, Guid contentId) {
            FileName = fileName;
            ContentType = contentType;
            ContentId = contentId;
        }

        public string FileName { get; }

        public string ContentType { get; }

        public Guid ContentId { get; }
    }
}

namespace Enterprise.Common.Mailing {
    using System;

    public sealed class AttachmentStream<T> : IDisposable where T : IDisposable {
        public AttachmentStream(string fileName, string contentType, T content) {
            FileName = fileName;
            ContentType = contentType;
            Content = content;
        }

        public string FileName { get; }

        public string ContentType { get; }

        public T Content { get; }

        public void Dispose() {
            Content.Dispose();
        }
    }

    public static class MimeExtensions {
        public static string WrapUrlInMime(this string url) {
            return "MIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + url;
        }
    }
}

namespace Enterprise.ObjectStore {
    using System;

    public interface IObjectStore {
        IStoreObject StoreString(string content);

        IStoreObject StoreFile(string path);
    }

    /// <summary>
    /// A stored object: it stays in the store until it is disposed.
    /// </summary>
    public interface IStoreObject : IDisposable {
        Guid Id { get; }

        long Size { get; }
    }
}

namespace InterceptorContext.MessageProperties {
    using System;
    using Common.Emailing;

    public abstract class MessagePropertiesBase {
        public InterceptorType InterceptorType { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string Subject { get; set; }

        public long Size { get; set; }

        public string ServerName { get; set; }

        public DateTime DeliveryTime { get; set; }

        public DateTime SubmitTime { get; set; }

        public string MessageId { get; set; }

        public MessageHeader[] OriginalHeaders { get; set; }

        public MessageHeader[] NewHeaders { get; set; }

        public string Path { get; set; }

        public string AllRecipientEmailAddresses { get; set; }

        public string SentRepresentingEmailAddress { get; set; }
    }

    public sealed class AntivirusTransportMessageProperties : MessagePropertiesBase {
    }

    public sealed class AntispamTransportMessageProperties : MessagePropertiesBase {
        public string MimeHeaderFrom { get; set; }

        public string SessionClientAddress { get; set; }

        public string SessionHelloDomain { get; set; }

        public Guid[] ObjectStoredMailBodyIds { get; set; }

        public AntispamMessageAttachment[] Attachments { get; set; }

        public string AcceptedDomains { get; set; }
    }
}

namespace InterceptorContext {
    using System;
    using Enterprise.Kashell.Interface;
    using InterceptorContext.MessageProperties;

    public enum InterceptorType {
        Transport
    }

    public interface IAntivirusTransportProcessor {
        AntivirusTransportProcessorResult Process(AntivirusTransportProcessorRequest request);
    }

    public sealed class AntivirusTransportProcessorRequest {
        public AntivirusTransportProcessorRequest(Guid contentId, AntivirusTransportMessageProperties properties) {
            ContentId = contentId;
            Properties = properties;
        }

        public Guid ContentId { get; }

        public AntivirusTransportMessageProperties Properties { get; }
    }

    public sealed class AntivirusTransportProcessorResult {
        public AntivirusTransportProcessorResult(ProcessResult processResult) {
            ProcessResult = processResult;
        }

        public ProcessResult ProcessResult { get; }
    }

    public interface IAntispamTransportProcessor {
        AntispamTransportProcessorResult Process(AntispamTransportProcessorRequest request);
    }

    public sealed class AntispamTransportProcessorRequest {
        public AntispamTransportProcessorRequest(Guid contentId, AntispamTransportMessageProperties properties) {
            ContentId = contentId;
            Properties = properties;
        }

        public Guid ContentId { get; }

        public AntispamTransportMessageProperties Properties { get; }
    }

    public sealed class AntispamTransportProcessorResult {
        public AntispamTransportProcessorResult(ProcessResult processResult, AntispamTransportMessageProperties modifiedProperties) {
            ProcessResult = processResult;
            ModifiedProperties = modifiedProperties;
        }

        public ProcessResult ProcessResult { get; }

        public AntispamTransportMessageProperties ModifiedProperties { get; }
    }
}

namespace BusinessRules.Antispam.Antiphishing {
    using System;
    using Enterprise.Kashell.Interface;
    using InterceptorContext.MessageProperties;

    public interface IKashellAntiphishingScanner {
        ProcessResult ScanWithHeuristics(AntispamTransportMessageProperties message, Guid mailBodyId);

        ProcessResult ScanUrlWithWmufCheckerOnly(string url);
    }
}
