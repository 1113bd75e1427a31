/*
 * Holds one GridRow for body rows and one for the header row, created with the instance and
 * exposed only through IGridSections<T>.
 */
namespace Solvalix.Gemini.Infrastructure.Grid
{
    public class GridSections<T> : IGridSections<T> where T : class
    {
        private GridRow<T> _row = new GridRow<T>();
        /// <summary>
        /// This is an explicit interface implementation, so Row is reachable only through an
        /// IGridSections&lt;T&gt; reference.
        /// </summary>
        GridRow<T> IGridSections<T>.Row
        {
            get { return _row; }
        }

        private GridRow<T> _headerRow = new GridRow<T>();
        GridRow<T> IGridSections<T>.HeaderRow
        {
            get { return _headerRow; }
        }
    }
}
