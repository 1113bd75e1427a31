/*
 * Declares create, update and delete hooks for an enquiry SMTP server, each receiving
 * EnquirySmtpServerEventArgs and returning an EnquirySmtpServer instance.
 */
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeEnquirySmtpServerListener : IGeminiListener
    {
        EnquirySmtpServer BeforeEnquirySmtpServerCreated(EnquirySmtpServerEventArgs args);

        EnquirySmtpServer BeforeEnquirySmtpServerUpdated(EnquirySmtpServerEventArgs args);

        EnquirySmtpServer BeforeEnquirySmtpServerDeleted(EnquirySmtpServerEventArgs args);
    }
}
