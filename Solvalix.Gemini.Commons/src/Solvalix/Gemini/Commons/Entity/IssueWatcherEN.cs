using System;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Entity class 'IssueWatcherEN' to hold a single row of information from the Database table Issue_Watcher.
	/// </summary>

  [Serializable]
  [System.Xml.Serialization.XmlInclude(typeof(IssueWatcherEN))]
	public class IssueWatcherEN : BaseEN
	{
		private int m_iUserID;
		private int m_iWatchCode;
		private String m_strEmailAddress;
		private bool m_bHtmlFormat;
		private bool m_bEmailMeMyChanges;
		private int m_iWatchID;
		private int m_iProjID;
		private int m_iIssueID;

    /// <summary>
    /// default constructor to create a new instance of IssueWatcherEN
    /// </summary>
    public IssueWatcherEN()
    {
      m_iUserID = 0;
      m_iWatchCode = 0;
      // EmailAddress starts empty, and its setter stores values unchecked, including null.
      m_strEmailAddress = "";
      m_bHtmlFormat = true;
      m_bEmailMeMyChanges = true;
    }

    /// <summary>
    /// Gets UserID.
    /// </summary>
    public int UserID
    {
      get
      {
        return this.m_iUserID;
      }
      set
      {
        this.m_iUserID = value;
      }
    }

    /// <summary>
    /// Gets WatchCode.
    /// </summary>
    public int WatchCode
    {
      get
      {
        return this.m_iWatchCode;
      }
      set
      {
        this.m_iWatchCode = value;
      }
    }

    /// <summary>
    /// Gets EmailAddress.
    /// </summary>
    public String EmailAddress
    {
      get
      {
        return this.m_strEmailAddress;
      }
      set
      {
        this.m_strEmailAddress = value;
      }
    }

    /// <summary>
    /// Gets HTMLFormat.
    /// </summary>
    public bool HTMLFormat
    {
      get
      {
        return this.m_bHtmlFormat;
      }
      set
      {
        this.m_bHtmlFormat = value;
      }
    }

    /// <summary>
    /// Gets EmailMeMyChanges.
    /// </summary>
    public bool EmailMeMyChanges
    {
      get
      {
        return this.m_bEmailMeMyChanges;
      }
      set
      {
        this.m_bEmailMeMyChanges = value;
      }
    }


    /// <summary>
    /// Gets WatchID.
    /// </summary>
    public int WatchID
    {
      get
      {
        return this.m_iWatchID;
      }
      set
      {
        this.m_iWatchID = value;
      }
    }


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
    /// Gets IssueID.
    /// </summary>
    public int IssueID
    {
      get
      {
        return this.m_iIssueID;
      }
      set
      {
        this.m_iIssueID = value;
      }
    }

	}
}
