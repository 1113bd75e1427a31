using System;
using System.Linq.Expressions;

namespace Solvalix.Gemini.Extensions
{
    /// <summary>
    /// Member names read from lambdas, for select lists and property names that must follow a rename.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// The name of the member the lambda reads, e.g. "Id" for m => m.Id; a value-typed member
        /// comes boxed, so the conversion around it is looked through.
        /// </summary>
        public static string GetMemberName<T>(Expression<Func<T, object>> expression)
        {
            var body = expression.Body;

            var unary = body as UnaryExpression;

            if (unary != null && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }

            var member = body as MemberExpression;

            if (member == null)
            {
                throw new ArgumentException("The expression does not read a member.", "expression");
            }

            return member.Member.Name;
        }
    }
}
