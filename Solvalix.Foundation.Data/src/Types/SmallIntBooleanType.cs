using System;
using System.Data;
using System.Data.Common;
using NHibernate.Engine;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;

namespace Solvalix.Foundation.Data.Types
{
    /// <summary>
    /// Maps a bool property onto a smallint 0/1 column (the flag columns that SQL Server keeps as bit).
    /// NHibernate's own BooleanType sends a boolean parameter, which PostgreSQL refuses for a smallint
    /// column. It is an enhanced user type because HQL and LINQ render bool literals through it.
    /// In hbm.xml: type="Solvalix.Foundation.Data.Types.SmallIntBooleanType, Solvalix.Foundation.Data"
    /// </summary>
    [Serializable]
    public class SmallIntBooleanType : IEnhancedUserType
    {
        private static readonly SqlType[] Types = { SqlTypeFactory.Int16 };

        public SqlType[] SqlTypes
        {
            get { return Types; }
        }

        public Type ReturnedType
        {
            get { return typeof(bool); }
        }

        public bool IsMutable
        {
            get { return false; }
        }

        public new bool Equals(object x, object y)
        {
            return object.Equals(x, y);
        }

        public int GetHashCode(object x)
        {
            return x == null ? 0 : x.GetHashCode();
        }

        public object NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, object owner)
        {
            var value = rs[rs.GetOrdinal(names[0])];
            return value == DBNull.Value ? (object)null : Convert.ToInt32(value) != 0;
        }

        public void NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session)
        {
            var parameter = cmd.Parameters[index];
            parameter.DbType = DbType.Int16;
            parameter.Value = value == null ? (object)DBNull.Value : (short)((bool)value ? 1 : 0);
        }

        public string ObjectToSQLString(object value)
        {
            return (bool)value ? "1" : "0";
        }

        public object FromXMLString(string xml)
        {
            return xml == "1" || string.Equals(xml, "true", StringComparison.OrdinalIgnoreCase);
        }

        public string ToXMLString(object value)
        {
            return (bool)value ? "1" : "0";
        }

        public object DeepCopy(object value)
        {
            return value;
        }

        public object Replace(object original, object target, object owner)
        {
            return original;
        }

        public object Assemble(object cached, object owner)
        {
            return cached;
        }

        public object Disassemble(object value)
        {
            return value;
        }
    }
}
