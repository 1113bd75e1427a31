/*
 * Per-row rendering hooks for the grid and the data passed to them. GridRow holds replaceable
 * delegates for row attributes and section start/end rendering, and each delegate receives a
 * GridRowViewData with the row item and its alternate flag.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Solvalix.Gemini.Infrastructure.Grid
{
    public class GridRow<T>
    {
        public Func<GridRowViewData<T>, IDictionary<string, object>> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public Func<GridRowViewData<T>, RenderingContext, bool> StartSectionRenderer
        {
            get { return _startSectionRenderer; }
            set { _startSectionRenderer = value; }
        }

        public Func<GridRowViewData<T>, RenderingContext, bool> EndSectionRenderer
        {
            get { return _endSectionRenderer; }
            set { _endSectionRenderer = value; }
        }

        /// <summary>
        /// The default produces a new empty dictionary on each call, so callers may add to the
        /// result without affecting other rows.
        /// </summary>
        private Func<GridRowViewData<T>, IDictionary<String, object>> _attributes = item => new Dictionary<string, object>();
        /// <summary>
        /// Both section renderers default to writing nothing and returning false.
        /// </summary>
        private Func<GridRowViewData<T>, RenderingContext, bool> _startSectionRenderer = (item, output) => false;
        private Func<GridRowViewData<T>, RenderingContext, bool> _endSectionRenderer = (item, output) => false;
    }

    /// <summary>
    /// Item and IsAlternate are set once in the constructor and are read-only afterwards.
    /// </summary>
    public class GridRowViewData<T>
    {
        public T Item { get; private set; }
        public bool IsAlternate { get; private set; }

        public GridRowViewData(T item, bool isAlternate)
        {
            Item = item;
            IsAlternate = isAlternate;
        }
    }
}
