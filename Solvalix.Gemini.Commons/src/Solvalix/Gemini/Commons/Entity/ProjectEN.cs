/*
* This class was auto-generated and then modified to add properties
*
*/

using System;
using System.Collections.Generic;
using System.Collections;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Entity class 'ProjectEN' to hold a single row of information from the Database table Project.
	/// </summary>

  [Serializable]
  [System.Xml.Serialization.XmlInclude(typeof(ProjectEN))]
	public class ProjectEN : BaseEN, IComparer<ProjectEN>
	{
    /// <summary>
    /// Declaration Section
    /// </summary>
    public enum IssueAssignmentMode
    {
      Single,
      Multiple      
    }

    private static readonly int m_siProjCodeLength = 10;
    private static readonly int m_siProjNameLength = 100;
    private static readonly int m_siProjDescLength = 255;
    private int m_iProjID;
    private String m_strProjCode;
    private String m_strProjName;
    private String m_strProjDesc;
    private bool m_bProjReadOnly;
    private bool m_bProjArchived;
    private int m_iCompCount;
    private int m_iVerCount;
    private int m_iUserCount;
    private int m_iSchemeID;
    private int m_GlobalSchemeID;
    private IssueAssignmentMode m_iamResourceAssignmentMode;
    private IssueAssignmentMode m_iamComponentAssignmentMode;
    private int m_IssueTypeSchemeID;
    private int m_IssuePrioritySchemeID;
    private int m_SeveritySchemeID;
    private int m_ProjectLeadID;
    private string m_ProjectLeadName;
    private int m_WorkFlowID;
    private int m_FieldVisibilitySchemeID;
    private int? m_ProjectLabelId;
    private string m_ProjectLabel;

    #region Constructors
    /// <summary>
    /// default constructor to create a new instance of ProjectEN
    /// </summary>
    public ProjectEN()
    {
      m_iCompCount = 0;
      m_iVerCount = 0;
      m_iUserCount = 0;
      m_iamResourceAssignmentMode = IssueAssignmentMode.Single;
      m_iamComponentAssignmentMode = IssueAssignmentMode.Single;
      m_GlobalSchemeID = 0;
      m_IssueTypeSchemeID = 0;
      m_IssuePrioritySchemeID = 0;
      m_SeveritySchemeID = 0;
      // -1 marks a project with no lead yet; UserID reads and writes this field.
      m_ProjectLeadID = -1;
      m_ProjectLeadName = "";
      m_ProjectLabelId = null;
      m_strProjCode = "";
      m_strProjDesc = "";
      m_strProjName = "";
      m_ProjectLabel = "";
      m_WorkFlowID = 0;
      m_FieldVisibilitySchemeID = 0;
    }
    #endregion

    #region FieldProperties
    /// <summary>
    /// Gets ProjectID.
    /// </summary>
    public int ProjectID
    {
      get
      {
        return this.m_iProjID;
      }
      set
      {
        this.m_iProjID = value;
      }
    }

    /// <summary>
    /// Gets ProjectCode.
    /// </summary>
    public String ProjectCode
    {
      get
      {
        return this.m_strProjCode;
      }
      set
      {
        // Codes are trimmed, upper-cased and cut to 10 characters, so "  ab " is stored as "AB".
        // Null becomes "".
        this.m_strProjCode = value == null ? "" : GetStringWithMaxLength(value.Trim().ToUpper(), m_siProjCodeLength);
      }
    }

    /// <summary>
    /// Gets ProjectName.
    /// </summary>
    public String ProjectName
    {
      get
      {
        return this.m_strProjName;
      }
      set
      {
        this.m_strProjName = value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siProjNameLength);
      }
    }

    /// <summary>
    /// Gets ProjectDesc.
    /// </summary>
    public String ProjectDesc
    {
      get
      {
        return this.m_strProjDesc;
      }
      set
      {
        this.m_strProjDesc = value == null ? "" : GetStringWithMaxLength(value.Trim(), m_siProjDescLength);
      }
    }

    public string ProjectLeader
    {
      get
      {
        // for LIVE Edition a guest project will have a blank field
        if (UserID != GeminiConstant.ANONYMOUS_USERID) {
          return ProjectLeadName;
        }
        return "";
      }
    }

    public string ProjectLeadName
    {
      get
      {
        return m_ProjectLeadName;
      }
      set
      {
        m_ProjectLeadName = value;
      }
    }

    /// <summary>
    /// Gets ProjectReadOnly.
    /// </summary>
    public bool ProjectReadOnly
    {
      get
      {
        return this.m_bProjReadOnly;
      }
      set
      {
        this.m_bProjReadOnly = value;
      }
    }

    public String ProjectReadOnlyS
    {
      get
      {
        if (m_bProjReadOnly == false) {
          return "N";
        }
       
        return "Y";
      }
      set  {
        // Only the exact string "Y" sets the flag; "y", "yes" or null all clear it.
        m_bProjReadOnly = (value == "Y");
      }
    }

    /// <summary>
    /// Gets ProjectArchived.
    /// </summary>
    public bool ProjectArchived
    {
      get
      {
        return this.m_bProjArchived;
      }
      set
      {
        this.m_bProjArchived = value;
      }
    }


    public String ProjectArchivedS
    {
      get
      {
        if (m_bProjArchived == false)
        {
          return "N";
        }

        return "Y";
      }
      set
      {
        // Only the exact string "Y" sets the flag; any other value clears it.
        m_bProjArchived = (value == "Y");
      }
    }

    public string ProjectLabel
    {
      get
      {
        return m_ProjectLabel;
      }
      set
      {
        // The label is trimmed and cut to 100 characters; null becomes "".
        m_ProjectLabel = value == null ? "" : GetStringWithMaxLength(value.Trim(), 100); ;
      }
    }

    public int? ProjectLabelId
    {
      get
      {
        return m_ProjectLabelId;
      }
      set
      {
        // 0 is stored as null, so an id of 0 never reads back as 0.
        m_ProjectLabelId = (value == 0 ? null : value);
      }
    }

    /// <summary>
    /// Gets ComponentCount.
    /// </summary>
    public int ComponentCount
    {
      get
      {
        return this.m_iCompCount;
      }
      set
      {
        this.m_iCompCount = value;
      }
    }


    /// <summary>
    /// Gets VersionCount.
    /// </summary>
    public int VersionCount
    {
      get
      {
        return this.m_iVerCount;
      }
      set
      {
        this.m_iVerCount = value;
      }
    }


    /// <summary>
    /// Gets UserCount.
    /// </summary>
    public int UserCount
    {
      get
      {
        return this.m_iUserCount;
      }
      set
      {
        this.m_iUserCount = value;
      }
    }

    /// <summary>
    /// Gets SchemeID.
    /// </summary>
    public int SchemeID
    {
      get
      {
        return this.m_iSchemeID;
      }
      set
      {
        this.m_iSchemeID = value;
      }
    }

    public int GlobalSchemeID
    {
      get
      {
        return m_GlobalSchemeID;
      }
      set
      {
        m_GlobalSchemeID = value;
      }
    }


    /// <summary>
    /// Gets ResourceAssignmentMode.
    /// </summary>
    public IssueAssignmentMode ResourceAssignmentMode
    {
      get
      {
        return m_iamResourceAssignmentMode;
      }
      set
      {
        m_iamResourceAssignmentMode = value;
      }
    }

    /// <summary>
    /// Gets ComponentAssignmentMode.
    /// </summary>
    public IssueAssignmentMode ComponentAssignmentMode
    {
      get
      {
        return m_iamComponentAssignmentMode;
      }
      set
      {
        m_iamComponentAssignmentMode = value;
      }
    }
    /// <summary>
    /// Gets IssueTypeSchemeID.
    /// </summary>
    public int IssueTypeSchemeID
    {
      get
      {
        return this.m_IssueTypeSchemeID;
      }
      set
      {
        this.m_IssueTypeSchemeID = value;
      }
    }

    /// <summary>
    /// Gets IssuePrioritySchemeID.
    /// </summary>
    public int IssuePrioritySchemeID
    {
      get
      {
        return this.m_IssuePrioritySchemeID;
      }
      set
      {
        this.m_IssuePrioritySchemeID = value;
      }
    }

    /// <summary>
    /// UserID is the project lead's id, and -1 means no lead.
    /// </summary>
    public int UserID
    {
      get
      {
        return this.m_ProjectLeadID;
      }
      set
      {
        this.m_ProjectLeadID = value;
      }
    }

    public int IssueWorkflowID
    {
      get
      {
        return this.m_WorkFlowID;
      }
      set
      {
        this.m_WorkFlowID = value;
      }
    }

    public int IssueSeveritySchemeID
    {
      get
      {
        return m_SeveritySchemeID;
      }
      set
      {
        m_SeveritySchemeID = value;
      }
    }

    public int FieldVisibilitySchemeID
    {
      get
      {
        return this.m_FieldVisibilitySchemeID;
      }
      set
      {
        this.m_FieldVisibilitySchemeID = value;
      }
    }

    #endregion

    #region ConvertMethods
		/// <summary>
		/// Convert ProjectEN[] to a list of ProjectEN
    /// This is used to work around a known problem with Web Services only returning
    /// an array
		/// </summary>
    /// <param name="input">Project Array</param>
    /// <returns>List of Projects</returns>
    public static List<ProjectEN> ToList(ProjectEN[] input)
    {
      List<ProjectEN> list = new List<ProjectEN>(input.Length);
      foreach (ProjectEN item in input) {
        list.Add(item);
      }

      return list;
    }

    /// <summary>
    /// Convert to common array type
    /// </summary>
    /// <param name="list">List of ProjectEN</param>
    /// <returns>ProjectEN[]</returns>
    public static ProjectEN[] ToArray(List<ProjectEN> list)
    {
      ArrayList goodList = new ArrayList(list);
      return (ProjectEN[])goodList.ToArray(typeof(ProjectEN));
    }
    #endregion

    #region HelperMethods

    /// <summary>
    /// Convert from a list to ArrayList
    /// </summary>
    /// <param name="list">List of ProjectEN</param>
    /// <returns>Arraylist</returns>
    public static ArrayList ToArrayList(List<ProjectEN> list)
    {
      ArrayList goodList = new ArrayList(list);
      return goodList;
    }

    /// <summary>
    /// Convert from ProjectEN[] to ArrayList
    /// </summary>
    /// <param name="arr">ProjectEN[]</param>
    /// <returns>ArrayList</returns>
    public static ArrayList ToArrayList(ProjectEN[] arr)
    {
      ArrayList goodList = new ArrayList(arr);
      return goodList;
    }

    /// <summary>
    ///  sortByName
    /// </summary>
    /// <param name="projects">List to sort</param>
    public static List<ProjectEN> SortByName(List<ProjectEN> projects)
    {
      // A throwaway instance is used only as the comparer. The list is sorted in place and the
      // same list is returned.
      ProjectEN proj = new ProjectEN();
      projects.Sort(proj);

      return projects;
    }

    /// <summary>
    /// Compares two ProjectEN objects
    /// </summary>
    /// <param name="x">Project to compare to (first)</param>
    /// <param name="y">Project to compare with (second)</param>
    /// <returns>integer comparison</returns>
    public int Compare(ProjectEN x, ProjectEN y)
    {
      // The order follows the current thread culture, so it can differ between users; a null x or
      // y throws.
      IComparer<String> ie = StringComparer.CurrentCulture;
      return ie.Compare(x.ProjectName, y.ProjectName);
    }
    #endregion
  }
}
