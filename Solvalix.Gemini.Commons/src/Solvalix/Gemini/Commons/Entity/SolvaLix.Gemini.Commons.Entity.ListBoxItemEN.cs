/*
 * Carries one list item as an integer id, display text and two flags, all auto-properties with no
 * logic; the text starts as null.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[XmlInclude(typeof(ListBoxItemEN))]
	[Serializable]
	public class ListBoxItemEN
	{
		public ListBoxItemEN() {}
        public Int32 ItemId { get; set;}
        public String ItemText { get; set;}
        public Boolean IsSelected { get; set;}
        public Boolean IsOptionGroup { get; set;}
	}
}
