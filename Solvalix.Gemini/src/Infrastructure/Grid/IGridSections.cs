/*
 * Exposes a grid's two row definitions: the data row and the header row.
 */
namespace Solvalix.Gemini.Infrastructure.Grid
{
    public interface IGridSections<T> where T : class
    {
        GridRow<T> Row { get; }

        GridRow<T> HeaderRow { get; }
    }
}
