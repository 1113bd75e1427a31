/*
 * Two grid output formats: Html has value 0, which is the default, and Excel has value 1.
 */
namespace Solvalix.Gemini
{
    public enum GridFormatter
    {
        Html,
        Excel,
    }
}
