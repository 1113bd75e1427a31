/*
 * Sort order for FindWhere; Ascending is the zero default.
 */
namespace Solvalix.Foundation.Commons.Enums
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
