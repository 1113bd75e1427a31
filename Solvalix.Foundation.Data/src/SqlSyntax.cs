using NHibernate.Dialect;
using NHibernate.SqlTypes;

namespace Solvalix.Foundation.Data
{
    /// <summary>
    /// The bits of SQL text that differ between the databases the code writes raw SQL for, taken from
    /// the configured dialect: SQL Server gives "+", "[", "]", "nvarchar"; PostgreSQL "||", "\"", "\"",
    /// "varchar".
    /// </summary>
    public class SqlSyntax
    {
        public SqlSyntax(Dialect dialect)
        {
            StringPlus = dialect is MsSql2000Dialect ? "+" : "||";
            ColumnEscpeStart = dialect.OpenQuote.ToString();
            ColumnEscpeEnd = dialect.CloseQuote.ToString();

            var stringType = dialect.GetTypeName(SqlTypeFactory.GetString(1));
            NVarcharType = stringType.Split('(')[0];
        }

        /// <summary>
        /// String concatenation operator
        /// </summary>
        public string StringPlus { get; private set; }

        /// <summary>
        /// Opening quote of an identifier
        /// </summary>
        public string ColumnEscpeStart { get; private set; }

        /// <summary>
        /// Closing quote of an identifier
        /// </summary>
        public string ColumnEscpeEnd { get; private set; }

        /// <summary>
        /// Type name of a variable-length unicode string, without its length
        /// </summary>
        public string NVarcharType { get; private set; }
    }
}
