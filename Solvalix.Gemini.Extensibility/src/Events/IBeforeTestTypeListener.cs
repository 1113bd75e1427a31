/*
 * Declares three test type hooks for creation, update and deletion; each takes TestTypeEventArgs
 * and returns a TestTypeOLD value.
 */
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeTestTypeListener : IGeminiListener
    {
        TestTypeOLD BeforeTestTypeCreated(TestTypeEventArgs args);

        TestTypeOLD BeforeTestTypeUpdated(TestTypeEventArgs args);

        TestTypeOLD BeforeTestTypeDeleted(TestTypeEventArgs args);
    }
}
