/*
 * Holds one field change as a field name plus its old and new text values, all defaulting to empty
 * strings.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity {
	[Serializable()]
	[XmlInclude(typeof(ChangeLogEN))]
	public class ChangeLogEN {
		private string m_strField;
		private string m_strOld;
		private string m_strNew;

		public ChangeLogEN() {
			m_strField = "";
			m_strOld = "";
			m_strNew = "";
		}

		/// <summary>
		/// The new value comes before the old one in the argument list, which is the reverse of the
		/// property order.
		/// </summary>
		public ChangeLogEN(string strField, string strNewValue, string strOldValue) {
			m_strField = strField;
			m_strOld = strOldValue;
			m_strNew = strNewValue;
		}

		public string Field {
			get { return m_strField; }
			set { m_strField = value; }
		}

		public string OldValue {
			get { return m_strOld; }
			set { m_strOld = value; }
		}

		public string NewValue {
			get { return m_strNew; }
			set { m_strNew = value; }
		}
	}
}
