/*
 * Entity for one named application setting, with a category, a value and a description. Each
 * string setter turns null into "", trims the text and then cuts it to a fixed maximum length. The
 * typed accessors read and write the same value string, so a setting can be stored as text and
 * read back as an int, long or bool.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
	[XmlInclude(typeof(ApplicationSettingEN))]
	public class ApplicationSettingEN : BaseEN
	{
		#region Data Members

		/// <summary>
		/// Maximum character counts that the setters apply after trimming. For example, a
		/// 250-character name is stored as its first 200 characters.
		/// </summary>
		private static readonly int m_siSettingNameLength = 200;

		private static readonly int m_siSettingCategoryLength = 200;

		private static readonly int m_siSettingValueLength = 3000;

		private static readonly int m_siSettingDescLength = 600;

		private int m_iSettingID;
		private string m_strSettingName;
		private string m_strSettingCategory;
		private string m_strSettingValue;
		private string m_strSettingDesc;

		#endregion

		#region Constructors

		public ApplicationSettingEN()
		{
			m_strSettingName = "";
			m_strSettingCategory = "";
			m_strSettingValue = "";
			m_strSettingDesc = "";
		}

		#endregion

		#region Properties

		public int SettingID
		{
			get { return m_iSettingID; }
			set { m_iSettingID = value; }
		}

		public string SettingName
		{
			get { return m_strSettingName; }
			set { m_strSettingName = (value == null)? "" : GetStringWithMaxLength(value.Trim(), m_siSettingNameLength); }
		}

		public string SettingCategory
		{
			get { return m_strSettingCategory; }
			set { m_strSettingCategory = (value == null) ? "" : GetStringWithMaxLength(value.Trim(), m_siSettingCategoryLength); }
		}

		public string SettingValue
		{
			get { return m_strSettingValue; }
			set { m_strSettingValue = (value == null) ? "" : GetStringWithMaxLength(value.Trim(), m_siSettingValueLength); }
		}

		/// <summary>
		/// Parses the stored string through GeminiHelper. The setter writes value.ToString()
		/// directly, so it skips the trim and length cut of SettingValue.
		/// </summary>
		public int SettingValueAsInt
		{
			get { return GeminiHelper.GetStringASInt(m_strSettingValue); }
			set { m_strSettingValue = value.ToString(); }
		}

		public long SettingValueAsLong
		{
			get { return GeminiHelper.GetStringAsLong(m_strSettingValue); }
			set { m_strSettingValue = value.ToString(); }
		}

		public bool SettingValueAsBool
		{
			// Any exception from the bool conversion is swallowed and read as false, so an
			// unparsable value acts as a disabled flag.
			get {
                try
                {
                    return GeminiHelper.GetStringASBool(m_strSettingValue);
                }
                catch
                {
                    return false;
                }
            }
			// Writes lowercase "true" or "false", which is the form the getter then parses.
			set { m_strSettingValue = value ? "true" : "false"; }
		}

		public string SettingDesc
		{
			get { return m_strSettingDesc; }
			set { m_strSettingDesc = (value == null) ? "" : GetStringWithMaxLength(value.Trim(), m_siSettingDescLength); }
		}

		#endregion
	}
}
