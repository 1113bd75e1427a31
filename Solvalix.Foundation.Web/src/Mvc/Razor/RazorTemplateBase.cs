using System;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.WebPages;

namespace Solvalix.Foundation.Web.Mvc.Razor
{
    /// <summary>
    /// Base of a template that RazorCacheManager compiles, for a template with "@model T".
    /// Values written with @ are HTML-encoded unless the template runs raw or the value is an
    /// IHtmlString (Html.Raw); the template's own markup is written as it stands.
    /// </summary>
    public abstract class RazorTemplateBase<TModel>
    {
        private StringBuilder _output;

        protected RazorTemplateBase()
        {
            Html = new TemplateHtmlHelper();
            ViewBag = new ExpandoObject();
        }

        public TModel Model { get; set; }

        /// <summary>
        /// The caller's context object (the user context), or null.
        /// </summary>
        public dynamic UserContext { get; set; }

        public dynamic ViewBag { get; private set; }

        public TemplateHtmlHelper Html { get; private set; }

        /// <summary>
        /// When true, values are written without HTML encoding (mail bodies and subjects).
        /// </summary>
        public bool Raw { get; set; }

        public abstract void Execute();

        /// <summary>
        /// Runs the template once and gives its text.
        /// </summary>
        public string Run()
        {
            _output = new StringBuilder();
            Execute();
            return _output.ToString();
        }

        public void Write(object value)
        {
            WriteTo(new StringWriter(_output, CultureInfo.InvariantCulture), value);
        }

        public void WriteLiteral(string literal)
        {
            _output.Append(literal);
        }

        public void WriteTo(TextWriter writer, object value)
        {
            if (value == null)
            {
                return;
            }

            var html = value as IHtmlString;

            if (html != null)
            {
                writer.Write(html.ToHtmlString());
                return;
            }

            var text = Convert.ToString(value, CultureInfo.CurrentCulture);
            writer.Write(Raw ? text : HttpUtility.HtmlEncode(text));
        }

        public void WriteLiteralTo(TextWriter writer, string literal)
        {
            writer.Write(literal);
        }

        /// <summary>
        /// An attribute with code in its value. A single null or false value drops the attribute,
        /// a single true value writes it with its own name as value.
        /// </summary>
        public void WriteAttribute(string name, Tuple<string, int> prefix, Tuple<string, int> suffix, params AttributeValue[] values)
        {
            if (values.Length == 1 && !values[0].Literal)
            {
                var single = values[0].Value.Value;

                if (single == null || (single is bool && !(bool)single))
                {
                    return;
                }

                if (single is bool)
                {
                    _output.Append(prefix.Item1).Append(name).Append(suffix.Item1);
                    return;
                }
            }

            _output.Append(prefix.Item1);

            foreach (var value in values)
            {
                if (value.Value.Value == null)
                {
                    continue;
                }

                _output.Append(value.Prefix.Value);

                if (value.Literal)
                {
                    _output.Append(Convert.ToString(value.Value.Value, CultureInfo.InvariantCulture));
                }
                else
                {
                    Write(value.Value.Value);
                }
            }

            _output.Append(suffix.Item1);
        }
    }

    /// <summary>
    /// Base of a template without "@model": the model is read late-bound.
    /// </summary>
    public abstract class RazorTemplateBase : RazorTemplateBase<dynamic>
    {
    }

    /// <summary>
    /// The part of an MVC HtmlHelper that templates use.
    /// </summary>
    public class TemplateHtmlHelper
    {
        public IHtmlString Raw(object value)
        {
            return new HtmlString(value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture));
        }

        public string Encode(object value)
        {
            return value == null ? string.Empty : HttpUtility.HtmlEncode(Convert.ToString(value, CultureInfo.CurrentCulture));
        }
    }
}
