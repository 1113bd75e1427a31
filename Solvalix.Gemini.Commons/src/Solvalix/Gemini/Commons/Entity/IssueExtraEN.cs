using System.Xml.Serialization;
using System;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// This class encapsulates a issue note.
	/// Notes in Gemini are comments about an issue.
	/// </summary>
	[XmlInclude(typeof(IssueExtraEN))]
	[Serializable]
	public class IssueExtraEN : BaseEN {
		private int m_iExtraID;
		private int m_iIssueID;
		private int m_iUserID;
		private int m_iProjectID;
		private string m_strIssueNote;
		private string m_strUserName;
		private bool m_bIsClosing;
		private int m_Visibility;
		private GeminiConstant.SecurityMemberType m_VisibilityMemberType;
		private static readonly int m_siIssueNoteLength = 255;
		private static readonly int m_siUserNameLength = 255;

		/// <summary>
		/// Default Construct used for serialization class
		/// </summary>
		public IssueExtraEN() {
			m_iUserID = 0;
			m_bIsClosing=false;		
			m_strIssueNote="";
			m_strUserName="";
			m_Visibility = 1;
			m_VisibilityMemberType = GeminiConstant.SecurityMemberType.User; 
		}

		/// <summary>
		/// Used to construct a note.
		/// </summary>
		/// <param name="iIssueID">The ID of the issue the note belongs to.</param>
		/// <param name="iUserID">The ID of the note author.</param>
		/// <param name="iProjectID">The ID of the project.</param>
		/// <param name="sreIssueNote">The text of the note.</param>
		/// <param name="strUserName">The name of the note author.</param>
		public IssueExtraEN(int iIssueID, int iUserID, int iProjectID, 
			string sreIssueNote, string strUserName) {
			m_iIssueID = iIssueID;
			m_iUserID = iUserID;
			m_iProjectID=iProjectID;
			// IssueNote and UserName are set through their properties so that null becomes "",
			// text is trimmed and the length limit applies. Assigning the fields directly would
			// skip all three.
			IssueNote=sreIssueNote;
			UserName=strUserName;
			// The creation time is local server time from DateTime.Now, and only this constructor
			// sets it. The default constructor used for serialization leaves it to be filled in.
			m_dtDateCreated=DateTime.Now;
			m_Visibility = 1; // is public
			// Notes made through this constructor start public, because a visibility of 1 makes
			// HasRestrictedVisibility false whatever the member type.
			m_VisibilityMemberType = GeminiConstant.SecurityMemberType.User;
		}

		#region Properties

		/// <summary>
		/// Gets/sets the note ID.
		/// </summary>
		public int NoteID {
			set {
				m_iExtraID=value;
			}
			get {
				return m_iExtraID;
			}
		}

		/// <summary>
		/// Gets/sets the userID.
		/// </summary>
		public int UserID {
			set {
				m_iUserID=value;
			}
			get {
				return m_iUserID;
			}
		}

		/// <summary>
		/// Gets/sets the assoicated issue ID.
		/// </summary>
		public int IssueID {
			set {
				m_iIssueID=value;
			}
			get {
				return m_iIssueID;
			}
		}

		/// <summary>
		/// Gets/sets the assoicated project ID.
		/// </summary>
		public int ProjectID {
			set {
				m_iProjectID = value;
			}
			get {
				return m_iProjectID;
			}
		}

		/// <summary>
		/// The text field of the note.
		/// </summary>
		public string IssueNote {
			set {
                // Null becomes "". Otherwise the text is trimmed first and then capped at 255
                // characters, so leading spaces do not count toward the limit. ReplaceSpurious
                // runs on the capped text.
                m_strIssueNote = GeminiHelper.ReplaceSpurious(value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siIssueNoteLength));
			}
			get {
				return m_strIssueNote;
			}
		}

		/// <summary>
		/// The name of the note author. 
		/// </summary>
		public string UserName {
			set {
				// Null becomes "" and other text is trimmed, then capped at 255 characters.
				m_strUserName = value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siUserNameLength);
			}
			get {
				return m_strUserName;
			}
		}

		/// <summary>
		/// Gets/sets the closing flag of the note.
		/// </summary>
		public bool IsClosing {
			get {
				return m_bIsClosing;
			}
			set {
				m_bIsClosing = value;
			}
		}

		/// <summary>
		/// Visibility
		/// </summary>
		public virtual int Visibility {
			get {
				return m_Visibility;
			}
			set {
				m_Visibility = value;
			}
		}

		/// <summary>
		/// Group by visibility member type
		/// </summary>
		public virtual GeminiConstant.SecurityMemberType VisibilityMemberType {
			get {
				return m_VisibilityMemberType;
			}
			set {
				m_VisibilityMemberType = value;
			}
		}

		public virtual bool HasRestrictedVisibility
		{
			get
			{
				// A note is restricted only when its visibility is not 1 and it does not target a
				// GlobalGroup. For example, visibility 5 with type GlobalGroup still counts as
				// unrestricted.
				return m_Visibility != 1 && m_VisibilityMemberType != GeminiConstant.SecurityMemberType.GlobalGroup;
			}
		}

		#endregion
	} // end of class IssueExtraEN.
} // end of namespace SolvaLix.Gemini.Commons.Entity
