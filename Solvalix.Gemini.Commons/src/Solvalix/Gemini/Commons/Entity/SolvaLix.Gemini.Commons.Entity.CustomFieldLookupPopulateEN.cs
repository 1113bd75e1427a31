/*
 * Carries the same table and column names as CustomFieldLookupEN, plus one key value and one
 * description value, as plain properties over private fields. The constructor starts every string
 * as an empty string and the key at 0. The setters store whatever they are given, including null.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[XmlInclude(typeof(CustomFieldLookupPopulateEN))]
	[Serializable]
	public class CustomFieldLookupPopulateEN : BaseEN
	{
		private string tableName;
		private string keyColumn;
		private string descriptionColumn;
		private string descriptionValue;
		/// <summary>
		/// An integer, unlike the column names, so a key that is not a whole number cannot be
		/// carried here.
		/// </summary>
		private int keyValue;
        
		public CustomFieldLookupPopulateEN()
		{
			this.tableName = "";
			this.keyColumn = "";
			this.descriptionColumn = "";
			this.keyValue = 0;
			this.descriptionValue = "";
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

		public int KeyValue
		{
			get{return this.keyValue;}
			set{this.keyValue = value;}
		}

		public string DescriptionValue
		{
			get{return this.descriptionValue;}
			set{this.descriptionValue = value;}
		}
	}
}
