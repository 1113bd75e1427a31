/*
 * Comparison operators with explicit values; None is 0, the default of an unset field.
 */
namespace Solvalix.Gemini.Commons.Entity.SLA
{
    public enum OperatorType
    {
        None = 0,
        Equal = 1,
        LessThan = 2,
        LessThanOrEqual = 3,
        GreaterThan = 4,
        GreaterThanOrEqual = 5,
        Contains = 6,
        NotEqual = 7
    }
}
