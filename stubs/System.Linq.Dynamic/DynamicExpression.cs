// Stand-in for the old Dynamic LINQ sample library (System.Linq.Dynamic, not served by any package
// registry), written for this code base: the one entry point the callers use, handed on to its
// maintained successor System.Linq.Dynamic.Core, whose expression language is the same.

namespace System.Linq.Dynamic
{
    using System.Linq.Dynamic.Core;
    using System.Linq.Expressions;

    public static class DynamicExpression
    {
        /// <summary>
        /// Parses an expression over an implicit parameter of type itType, e.g. "Project.Name",
        /// into a lambda returning resultType.
        /// </summary>
        public static LambdaExpression ParseLambda(Type itType, Type resultType, string expression, params object[] values)
        {
            return DynamicExpressionParser.ParseLambda(itType, resultType, expression, values);
        }
    }
}
