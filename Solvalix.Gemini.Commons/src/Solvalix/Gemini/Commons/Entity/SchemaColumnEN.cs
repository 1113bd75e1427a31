using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Use to transfer schema column information between Gemini's front-end and back-end to create new columns, indexes or relationships in the Gemini database schema.
	/// </summary>
    [Serializable]
    [XmlInclude(typeof(SchemaColumnEN))]
    public class SchemaColumnEN : BaseEN
	{
        #region Enum
		/// <summary>
		/// The order of the members fixes their integer values, from Bit at 0 to DateTime at 4.
		/// Reordering them changes any stored or sent numbers.
		/// </summary>
		public enum TargetValueType
		{
			Bit,Int,String,Float,DateTime
		}
		#endregion Enum
		#region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaColumnEN"/> class.
        /// </summary>
        public SchemaColumnEN()
		{
		}

		#endregion Constructor

		#region Properties
		/// <summary>
		/// Gets or sets the name of the table.
		/// </summary>
		/// <value>The name of the table.</value>
		public string TableName
		{
			get; set;
		}
		/// <summary>
		/// Gets or sets the name of the target column.
		/// </summary>
		/// <value>The name of the target column.</value>
		public string TargetColumnName
		{
			get; set;
		}
        /// <summary>
        /// Gets or sets the target value.
        /// </summary>
        /// <value>The target value.</value>
		public string TargetValue
		{
			// Values and keys travel as strings whatever the column's type. Nothing here checks
			// that they parse or limits their length, and all properties stay null until set.
			get; set;
		}

		/// <summary>
		/// Gets or sets the name of the key column.
		/// </summary>
		/// <value>The name of the key column.</value>
		public string KeyColumnName
		{
			get; set;
		}
        /// <summary>
        /// Gets or sets the key value.
        /// </summary>
        /// <value>The key value.</value>
		public string KeyValue
		{
			get; set;
		}

		#endregion Properties
	}
}
