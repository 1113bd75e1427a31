/*
 * Plain data shapes for wallboard widgets: a funnel of labelled values, numbers paired with text,
 * typed text lines and a pie chart whose nested classes form a chart-options tree. None of them
 * hold logic; a caller fills them in and hands them on. Property names are lower-case as written,
 * so any serializer that uses member names emits exactly those keys.
 */
namespace Solvalix.Gemini.Infrastructure.Helpers
{
    using System.Collections.Generic;
    using System.Web;

    public class WallboardHelper
    {
        /// <summary>
        /// One overall percentage plus one ValueLabel per stage of the funnel.
        /// </summary>
        public class FunnelWidget
        {
            /// <summary>
            /// A string rather than a number, so the caller controls how the percentage is
            /// formatted.
            /// </summary>
            public string percentage { get; set; }
            public ValueLabel[] item { get; set; }
        }

        public class ValueLabel
        {
            public int value { get; set; }
            public string label { get; set; }
        }

        public class RAGNumberWidget
        {
            public TextValue[] item { get; set; }
        }

        public class TextValue
        {
            public int value { get; set; }
            public string text { get; set; }
        }

        public class TextWidget
        {
            public TextType[] item { get; set; }
        }

        public class TextType
        {
            public int type { get; set; }
            public string text { get; set; }
        }

        public class PieChartWidget
        {
            /// <summary>
            /// Each property below maps to one branch of the chart options; a property left null
            /// simply leaves that branch empty.
            /// </summary>
            public Chart chart { get; set; }
            public Series[] series { get; set; }
            public Title title { get; set; }
            public PlotOption plotOptions { get; set; }
            public ToolTip tooltip { get; set; }
            public string[] colors { get; set; }


            public class ToolTip
            {
                /// <summary>
                /// Holds text, not a delegate, so whatever consumes the widget has to interpret it.
                /// </summary>
                public string formatter { get; set; }
            }

            public class Title
            {
                /// <summary>
                /// Declared dynamic, so a plain string or a nested object can be assigned, and
                /// member access on it is resolved only at run time.
                /// </summary>
                public dynamic text { get; set; }
            }

            public class PlotOption
            {
                public Pie pie { get; set; }

                public class Pie
                {
                    public DataLabels dataLabels { get; set; }
                    public bool showInLegend { get; set; }

                    public class DataLabels
                    {
                        public bool enabled { get; set; }
                        public string formatter { get; set; }
                    }
                }
            }

            public class Chart
            { 
                public string renderTo { get; set; }
                public string plotBackgroundColor { get; set; }
                public string backgroundColor { get; set; }
                public string borderColor { get; set; }
                public string lineColor { get; set; }
                public string plotBorderColor { get; set; }
            }

            public class Series
            {
                public string type { get; set; }
                public string name { get; set; }
                /// <summary>
                /// Each inner list is one data point; dynamic elements let a point mix types, such
                /// as a label followed by a count, e.g. ["Open", 12].
                /// </summary>
                public List<List<dynamic>> data { get; set; }
            }
        }
    }
}
