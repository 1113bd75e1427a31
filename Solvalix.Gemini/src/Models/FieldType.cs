/*
 * Five field value kinds; String is 0 and is therefore the default value.
 */
namespace Solvalix.Gemini.Models
{
    public enum FieldType
    {
        String, Html, Number, Date, Bool
    }
}
