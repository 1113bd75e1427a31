/*
 * Describes one item of a user's issue view: its user, project and view type, the issue attribute
 * or custom field it shows, and its display order. Two nullable companions expose ProjectID and
 * CustomFieldID, each using a sentinel int for no value. Only the plain ints are serialized.
 */
using System;
using System.Xml.Serialization;
using SolvaLix.Gemini.Commons.Entity;
using Newtonsoft.Json;

namespace SolvaLix.Gemini.Commons.Entity {
	[Serializable()]
	[XmlInclude(typeof(UserIssueViewItemEN))]
	public class UserIssueViewItemEN: BaseEN {
		private int m_iItemID;
		private int m_iUserID;
		private int m_iProjectID;
		private GeminiConstant.IssueAttribute m_eiaIssueAttribute;
		private int m_iCustomFieldID;
		private int m_iDisplayOrder;
		private UserViewTypes m_viewType;

		/// <summary>
		/// The explicit values fix the integer each view type converts to.
		/// </summary>
		public enum UserViewTypes
		{
			ProjectIssues = 0,
			MyWorkIssues = 1,
			MyWatchedIssues = 2,
			ChangeLog = 3,
			Roadmap =4
		}

		public UserIssueViewItemEN() {
			m_iUserID = 0;
			m_iItemID = 0;
			m_iProjectID = 0;
			m_eiaIssueAttribute = GeminiConstant.IssueAttribute.Unknown;
			m_iCustomFieldID = 0;
			m_iDisplayOrder = 0;
			m_viewType = UserViewTypes.ProjectIssues;
		}

		public int UserID {
			get { return m_iUserID; }
			set { m_iUserID = value; }
		}

		public int ItemID {
			get { return m_iItemID; }
			set { m_iItemID = value; }
		}

		/// <summary>
		/// Maps a stored project id of -2 to null and back; any other int, including 0, comes
		/// through as a value. For example, setting null stores -2, and ProjectID then reads -2.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		public int? ProjectIDNH 
		{
			get { if (m_iProjectID == -2) {return null;} ; return m_iProjectID; }
			set { if (value.HasValue)
					m_iProjectID = value.Value;
				  else
					  m_iProjectID = -2;
			}
		}

		public int ProjectID 
		{
			get { return m_iProjectID; }
			set { m_iProjectID = value; }
		}

		/// <summary>
		/// Here 0 is the no-value marker, so a stored custom field id of 0 reads as null, and
		/// setting null stores 0.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		public int? CustomFieldIDNH 
		{
			get {if (m_iCustomFieldID == 0) {return null;}; return m_iCustomFieldID; }
			set {if (value.HasValue)
					 m_iCustomFieldID = value.Value;
				 else
					 m_iCustomFieldID = 0;
			}
		}

		public int CustomFieldID 
		{
			get { return m_iCustomFieldID; }
			set { m_iCustomFieldID = value; }
		}

		public int DisplayOrder {
			get { return m_iDisplayOrder; }
			set { m_iDisplayOrder = value; }
		}

		public GeminiConstant.IssueAttribute IssueAttribute {
			get { return m_eiaIssueAttribute; }
			set { m_eiaIssueAttribute = value; }
		}

		/// <summary>
		/// Depends only on IssueAttribute, so CustomFieldID can be nonzero while this is false.
		/// </summary>
		public bool IsCustomField {
			get {
				return (m_eiaIssueAttribute == GeminiConstant.IssueAttribute.CustomField);
			}
		}

		public UserViewTypes ViewType {
			get { return m_viewType; }
			set { m_viewType = value; }
		}
	}
}
