/*
 * Stores one named setting value for a user. The user id and the setting name identify the
 * setting, and both Equals and GetHashCode are built on that pair.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity {
	[Serializable()]
	[XmlInclude(typeof(UserSettingsEN))]
	public class UserSettingsEN : BaseEN {
		private int m_iUserID;
		private string m_strSettingsName;
		private string m_strSettingsValue;
		private static readonly int m_siSettingsNameLength = 50;
		private static readonly int m_siSettingsValueLength = 50;

		public UserSettingsEN() {
			m_strSettingsName = "";
			m_strSettingsValue = "";
		}

		/// <summary>
		/// Assigns the fields directly, so the length limits and ReplaceSpurious applied by the
		/// property setters are not applied here.
		/// </summary>
		public UserSettingsEN(int userID, string settingName, string settingValue) {
			m_iUserID = userID;
			m_strSettingsName = settingName;
			m_strSettingsValue = settingValue;
		}

		/// <summary>
		/// Joins user id and name with no separator: user 12 with name "Theme" gives "12Theme".
		/// </summary>
		public string UserSettingsPK {
			get { return string.Format("{0}{1}", m_iUserID, m_strSettingsName); }
		}

		public int UserID {
			get { return m_iUserID; }
			set { m_iUserID = value; }
		}

		public string SettingsName {
			get { return m_strSettingsName; }
			set { m_strSettingsName = GetStringWithMaxLength(value, m_siSettingsNameLength); }
		}

		public string SettingsValue {
			get { return m_strSettingsValue; }
			set { m_strSettingsValue = GeminiHelper.ReplaceSpurious(GetStringWithMaxLength(value, m_siSettingsValueLength)); }
		}

		public override bool Equals(object obj) {
			UserSettingsEN userSettings;
			try {
				userSettings = obj as UserSettingsEN;
				if (userSettings == null) {
					return false;
				}

				return (userSettings.UserID == m_iUserID) && (userSettings.SettingsName == m_strSettingsName);
			} catch {
			}

			return false;
		}

		/// <summary>
		/// Built from the same two members that Equals compares, so objects equal by user and name
		/// also hash alike. Changing either member while the object is stored in a hash set leaves
		/// its entry under the old hash.
		/// </summary>
		public override int GetHashCode() {
			return m_iUserID.GetHashCode() ^ (m_strSettingsName == null ? 0 : m_strSettingsName.GetHashCode());
		}
	}
}
