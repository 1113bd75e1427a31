/*
* This class was auto-generated and then modified to add properties
*
*/

using System;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Entity class 'ProjectStatsEN' to hold a single row of information from New Stats table.
	/// </summary>

  [Serializable]
  [System.Xml.Serialization.XmlInclude(typeof(ProjectStatsEN))]
	public class ProjectStatsEN
	{
    /// <summary>
    /// Each count is a plain int set by callers. The class computes nothing itself and applies no
    /// range checks, so negative values are stored as given.
    /// </summary>
    private int m_iProjectCount;
    private int m_iVersionCount;
    private int m_iComponentCount;
    private int m_iUserCount;
    private int m_iResourceCount;
    private int m_iIssueCount;


    /// <summary>
    /// This class has no BaseEN parent, so base() runs the object constructor. Zeroing the counts
    /// matches the int defaults.
    /// </summary>
    public ProjectStatsEN() : base()
    {
      m_iProjectCount = 0;
      m_iVersionCount = 0;
      m_iComponentCount = 0;
      m_iUserCount = 0;
      m_iResourceCount = 0;
      m_iIssueCount = 0;
    }

    public int ProjectCount
    {
      get
      {
        return this.m_iProjectCount;
      }
      set
      {
        this.m_iProjectCount = value;
      }
    }

    public int VersionCount
    {
      get
      {
        return this.m_iVersionCount;
      }
      set
      {
        this.m_iVersionCount = value;
      }
    }

    public int ComponentCount
    {
      get
      {
        return this.m_iComponentCount;
      }
      set
      {
        this.m_iComponentCount = value;
      }
    }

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
    /// ResourceCount is a separate field from UserCount, and neither value is derived from the
    /// other.
    /// </summary>
    public int ResourceCount
    {
      get
      {
        return this.m_iResourceCount;
      }
      set
      {
        this.m_iResourceCount = value;
      }
    }

    public int IssueCount
    {
      get
      {
        return this.m_iIssueCount;
      }
      set
      {
        this.m_iIssueCount = value;
      }
    } 
	}
}
