/*
 * Extension methods that fill message property objects with default values so they can be
 * processed as test messages. Only From, To, Subject and the three session fields in the second
 * method keep a non-blank value. Every other field is overwritten each time.
 */
namespace Renvilia.TestFacade {
    using System;
    using Enterprise.Common;
    using InterceptorContext.MessageProperties;

    public static class TestMessageHelper {
        public static void InitializeUninitializedProperties(this MessagePropertiesBase message) {
            // A single timestamp is taken so DeliveryTime and SubmitTime are identical.
            DateTime now = DateTime.UtcNow;

            // Null, empty and whitespace-only values are all replaced by the default.
            Func<string, string, string> getDefaultIfNullOrWhitespace = (value, @default) => value.IsNullOrWhiteSpace() ? @default : value;

            message.From = getDefaultIfNullOrWhitespace(message.From, "John.Doe.Sender@accepteddomain.kom");
            message.To = getDefaultIfNullOrWhitespace(message.To, "John.Doe.Recipient@domain.kom");
            message.Subject = getDefaultIfNullOrWhitespace(message.Subject, "Subject");
            message.ServerName = "MyServer";
            message.DeliveryTime = now;
            message.MessageId = Guid.NewGuid().ToString();
            message.OriginalHeaders = new Common.Emailing.MessageHeader[0];
            message.NewHeaders = new Common.Emailing.MessageHeader[0];
            message.SubmitTime = now;
            message.Path = String.Empty;
            // These are assigned after To and From are defaulted, so they always hold the final
            // single sender and recipient.
            message.AllRecipientEmailAddresses = message.To;
            message.SentRepresentingEmailAddress = message.From;
        }

        public static void Initialize(this AntispamTransportMessageProperties message) {
            message.SessionHelloDomain = message.SessionHelloDomain.GetDefaultIfNullOrWhiteSpace("helo.example");
            message.SessionClientAddress = message.SessionClientAddress.GetDefaultIfNullOrWhiteSpace("127.0.0.1");
            message.MimeHeaderFrom = message.MimeHeaderFrom.GetDefaultIfNullOrWhiteSpace("John.Doe-FromMime@domain.kom");
            // Only null is replaced here; an existing empty string is kept. Path is reset every
            // time.
            message.AcceptedDomains = message.AcceptedDomains ?? String.Empty;
            message.Path = String.Empty;
        }
    }
}
