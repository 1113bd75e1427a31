/*
* This class was auto-generated and then modified to add properties
*
*/

using System;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Entity class 'IssueTypeEN' to hold a single row of information from the Database table Issue_Type.
	/// </summary>

  [Serializable]
  [System.Xml.Serialization.XmlInclude(typeof(IssueTypeEN))]
	public class IssueTypeEN : BaseEN
	{
		/// <summary>
		/// Backs both TypeID and the read-only ID property.
		/// </summary>
		private int m_iTypeID;
		private int m_iOrder;
		private String m_strDescription = "";
		private String m_strImagePath = "";
    /// <summary>
    /// Length limits for Description and ImagePath, applied in their setters through
    /// GetStringWithMaxLength.
    /// </summary>
    private static readonly int m_siDescriptionLength = 100;
    private static readonly int m_siImagePathLength = 100;
    private int m_CreateStageFieldVisibilitySchemeID;
    private int m_EditStageFieldVisibilitySchemeID;
    private int m_ViewStageFieldVisibilitySchemeID;
    
    private int m_IssueCount;

    /// <summary>
    /// default constructor to create a new instance of IssueTypeEN
    /// </summary>
    public IssueTypeEN()
    {
      // Sets the string fields to "" again, on top of their initializers, and zeroes the two
      // auto-properties. The scheme ID fields keep the int default of 0.
      m_strDescription = "";
      m_strImagePath = "";
      m_IssueCount = 0;
      IssueWorkflowId = 0;
      CommentStageFieldVisibilitySchemeID = 0;
    }

    /// <summary>
    /// Gets TypeID.
    /// </summary>
    public int TypeID
    {
      get
      {
        return this.m_iTypeID;
      }
      set
      {
        this.m_iTypeID = value;
      }
    }

    public int Order
    {
      get
      {
        return this.m_iOrder;
      }
      set
      {
        this.m_iOrder = value;
      }
    }

		/// <summary>
		/// Gets Description.
		/// </summary>
		public String Description
		{
			get
			{
				return this.m_strDescription;
			}
			set
			{
        // Description is cut to 100 characters first and then passed through ReplaceSpurious.
        // ImagePath below gets only the length limit.
        this.m_strDescription = GeminiHelper.ReplaceSpurious(GetStringWithMaxLength(value, m_siDescriptionLength));
			}
		}


		/// <summary>
		/// Gets ImagePath.
		/// </summary>
		public String ImagePath
		{
			get
			{
				return this.m_strImagePath;
			}
			set
			{
				this.m_strImagePath = GetStringWithMaxLength(value, m_siImagePathLength);
			}
		}

    /// <summary>
    /// Read-only alias of TypeID with no setter; assign the value through TypeID.
    /// </summary>
    public int ID
    {
      get
      {
        return this.m_iTypeID;
      }
    }

    public int IssueCount
    {
      get
      {
        return m_IssueCount;
      }
      set
      {
        m_IssueCount = value;
      }
    }

    /// <summary>
    /// The comment-stage scheme is an auto-property, while the create, edit and view stages use
    /// explicit backing fields. All four are plain ints with no checks.
    /// </summary>
    public int CommentStageFieldVisibilitySchemeID
    {
      get;
      set;
    }

    public int CreateStageFieldVisibilitySchemeID
    {
      get
      {
        return m_CreateStageFieldVisibilitySchemeID;
      }
      set
      {
        m_CreateStageFieldVisibilitySchemeID = value;
      }
    }

    public int EditStageFieldVisibilitySchemeID
    {
      get
      {
        return m_EditStageFieldVisibilitySchemeID;
      }
      set
      {
        m_EditStageFieldVisibilitySchemeID = value;
      }
    }

    public int ViewStageFieldVisibilitySchemeID
    {
      get
      {
        return m_ViewStageFieldVisibilitySchemeID;
      }
      set
      {
        m_ViewStageFieldVisibilitySchemeID = value;
      }
    }

    public int IssueWorkflowId
    {
      get;
      set;
    }
	}
}
