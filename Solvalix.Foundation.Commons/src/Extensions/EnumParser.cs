namespace Solvalix.Foundation.Commons.Extensions
{
    /// <summary>
    /// Typed parsing of enum member names.
    /// </summary>
    public static class Enum<T> where T : struct
    {
        /// <summary>
        /// True when the text names a member of T (any casing); a number or an unknown name gives
        /// false and default(T).
        /// </summary>
        public static bool TryParse(string value, out T result)
        {
            result = default(T);

            if (string.IsNullOrEmpty(value) || char.IsDigit(value[0]) || value[0] == '-' || value[0] == '+')
            {
                return false;
            }

            T parsed;

            if (System.Enum.TryParse(value.Trim(), true, out parsed) && System.Enum.IsDefined(typeof(T), parsed))
            {
                result = parsed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The member of T that the text names or numbers (any casing); other text throws
        /// ArgumentException.
        /// </summary>
        public static T Parse(string value)
        {
            return (T)System.Enum.Parse(typeof(T), value, true);
        }
    }
}
