/*
* This class was auto-generated and then modified to add properties
*
*/

using System;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Entity class 'IssueVoteEN' to hold a single row of information from the Database table Issue_Vote.
	/// </summary>

  [Serializable]
  [System.Xml.Serialization.XmlInclude(typeof(IssueVoteEN))]
	public class IssueVoteEN : BaseEN
	{
		private int m_iVoteID;
		private int m_iIssueID;
		private int m_iUserID;

    /// <summary>
    /// default constructor to create a new instance of IssueVoteEN
    /// </summary>
    public IssueVoteEN()
    {
      // VoteID, IssueID and UserID start at 0 until they are assigned.
      m_iVoteID = 0;
      m_iUserID = 0;
      m_iIssueID = 0;
    }

    /// <summary>
    /// Gets VoteID.
    /// </summary>
    public int VoteID
    {
      get
      {
        return this.m_iVoteID;
      }
      set
      {
        this.m_iVoteID = value;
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

	}
}
