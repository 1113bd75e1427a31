/*
 * Declares Before listener contracts for five entity kinds. Each extends IGeminiListener and takes
 * the same args type as its After counterpart for the created, updated and deleted cases. Unlike
 * the void After callbacks, each of these returns an object; for four of the five contracts that
 * object is of the entity type itself.
 */
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeAlertTemplateListener : IGeminiListener
    {
        AlertTemplate BeforeAlertTemplateCreated(AlertTemplateEventArgs args);
        AlertTemplate BeforeAlertTemplateUpdated(AlertTemplateEventArgs args);
        AlertTemplate BeforeAlertTemplateDeleted(AlertTemplateEventArgs args);
    }

    public interface IBeforeBreezeReplyOptionsListener : IGeminiListener
    {
        /// <summary>
        /// Returns the nested BreezeReplyOptions.BreezeEmailProjects type, not a type named after
        /// the args.
        /// </summary>
        BreezeReplyOptions.BreezeEmailProjects BeforeBreezeReplyOptionsCreated(BreezeReplyOptionsEventArgs args);
        BreezeReplyOptions.BreezeEmailProjects BeforeBreezeReplyOptionsUpdated(BreezeReplyOptionsEventArgs args);
        BreezeReplyOptions.BreezeEmailProjects BeforeBreezeReplyOptionsDeleted(BreezeReplyOptionsEventArgs args);
    }

    public interface IBeforeComponentListener : IGeminiListener
    {
        Component BeforeComponentCreated(ComponentEventArgs args);
        Component BeforeComponentUpdated(ComponentEventArgs args);
        Component BeforeComponentDeleted(ComponentEventArgs args);
    }

    public interface IBeforeCustomFieldListener : IGeminiListener
    {
        /// <summary>
        /// CustomFieldEventArgs carries a CustomField, the same type these callbacks return.
        /// </summary>
        CustomField BeforeCustomFieldCreated(CustomFieldEventArgs args);
        CustomField BeforeCustomFieldUpdated(CustomFieldEventArgs args);
        CustomField BeforeCustomFieldDeleted(CustomFieldEventArgs args);
    }

    public interface IBeforeEnquiryMailboxListener : IGeminiListener
    {
        EnquiryMailbox BeforeEnquiryMailboxCreated(EnquiryMailboxEventArgs args);
        EnquiryMailbox BeforeEnquiryMailboxUpdated(EnquiryMailboxEventArgs args);
        EnquiryMailbox BeforeEnquiryMailboxDeleted(EnquiryMailboxEventArgs args);
    }
}
