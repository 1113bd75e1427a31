namespace Solvalix.Foundation.Commons.Extensions
{
    /// <summary>
    /// Flags written for scripts in views.
    /// </summary>
    public static class BoolExtensions
    {
        /// <summary>
        /// The JavaScript literal of the flag, "true" or "false"; in single quotes when quoted is set.
        /// </summary>
        public static string ToJSBool(this bool value, bool quoted)
        {
            var text = value ? "true" : "false";

            return quoted ? "'" + text + "'" : text;
        }
    }
}
