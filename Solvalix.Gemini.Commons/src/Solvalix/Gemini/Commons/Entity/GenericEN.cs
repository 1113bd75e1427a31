/*
 * Pairs a string key with a string value, as used for lookup lists, and ToString returns the value
 * so the pair displays as that text.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Entity Layer
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(GenericEN))]
	public class GenericEN : BaseEN
	{
		#region Constructors

		public GenericEN()
		{
		}
		/// <summary>
		/// The constructors assign the value field directly, so unlike the GenericValue setter they
		/// skip ReplaceSpurious. The parameterless form leaves key and value null, and ToString
		/// then returns null.
		/// </summary>
		public GenericEN(string key, string val, byte[] timeStamp)
		{
			m_strKey = key;
			m_strValue = val;
			m_abTimeStamp = timeStamp;
		}
		public GenericEN(string key, string val)
		{
			m_strKey = key;
			m_strValue = val;
		}
		#endregion
	
		#region Public members

		public string GenericKey
		{
			get													{ return m_strKey; }
			set													{ m_strKey = value; }
		}
				
		public string GenericValue
		{
			get													{ return m_strValue; }
			set													{ m_strValue = GeminiHelper.ReplaceSpurious(value); }
		}
				
		public override string ToString()
		{
			return m_strValue;
		}
		#endregion

		#region Private members

		private string	m_strKey;
		private string	m_strValue;

		#endregion
	
	}
}
