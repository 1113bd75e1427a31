/*
 * Carries three strings named for a table, a key column and a description column. The constructor
 * sets each to an empty string, so none is null unless a setter is given null.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[XmlInclude(typeof(CustomFieldLookupEN))]
	[Serializable]
	public class CustomFieldLookupEN : BaseEN
	{
		private string tableName;
		private string keyColumn;
		private string descriptionColumn;

		public CustomFieldLookupEN()
		{
			this.tableName = "";
			this.keyColumn = "";
			this.descriptionColumn = "";
		}

		public string TableName
		{
			get{return this.tableName;}
			set{this.tableName = value;}
		}

		public string KeyColumnName
		{
			get{return this.keyColumn;}
			set{this.keyColumn = value;}
		}

		public string DescriptionColumnName
		{
			get{return this.descriptionColumn;}
			set{this.descriptionColumn = value;}
		}
	}
}
