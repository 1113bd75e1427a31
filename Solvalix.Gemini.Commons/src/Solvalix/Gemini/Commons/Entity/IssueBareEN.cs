/*
 * Presents an issue through a wrapped IssueEN: every property reads and writes the matching member
 * of that one object, and the class holds no other state. A few properties change the value on the
 * way: FixedInVersion and ParentIssueID turn 0 into null, and the NH date properties turn the
 * default DateTime into null and back. The summary, long description and three user-data setters
 * pass text through GeminiHelper.ReplaceSpurious. Each date has a plain and a nullable form over
 * the same stored value. Comments, custom field data, time entries and source-control files each
 * have a list form and an array form, forwarded to the wrapped issue's members of the same names.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Entity Layer
	/// </summary>
	public class IssueBareEN : BaseEN
	{
		#region Constructors

		/// <summary>
		/// The parameterless form builds its own IssueEN, so the wrapped issue is only missing if
		/// the other constructor is given null.
		/// </summary>
		public IssueBareEN()
		{
			this.m_ieIssue = new IssueEN();
		}
	
		/// <summary>
		/// The given issue is kept by reference, not copied. Writes through this object change
		/// ieData, and changes made to ieData show up here. Passing null makes every later property
		/// access throw NullReferenceException.
		/// </summary>
		public IssueBareEN(IssueEN ieData)
		{
			this.m_ieIssue = ieData;
		}
	
		#endregion
	
		#region Public members

		public int IssueID
		{
			get													{ return m_ieIssue.IssueID; }
			set													{ m_ieIssue.IssueID =  value; }
		}
				
		public int ProjectID
		{
			get													{ return m_ieIssue.ProjectID; }
			set													{ m_ieIssue.ProjectID =  value; }
		}
				
		/// <summary>
		/// Reading 0 from the wrapped issue gives null, and writing null stores 0, so writing 0
		/// also reads back as null.
		/// </summary>
		public int? FixedInVersion
		{
			get
			{
				if (m_ieIssue.FixedInVersion == 0)
					return null;
				else
					return m_ieIssue.FixedInVersion;
			}
			set
			{
				if (value != null)
				{
					m_ieIssue.FixedInVersion = (int)value;
				}
				else
				{
					m_ieIssue.FixedInVersion = 0;
				}
			}
		}
		
		public int ReportedBy
		{
			get													{ return m_ieIssue.ReportedBy; }
			set													{ m_ieIssue.ReportedBy =  value; }
		}
				
		public string IssueSummary
		{
			get													{ return m_ieIssue.IssueSummary; }
			// Only this setter, IssueLongDesc and the three UserData setters filter text through
			// ReplaceSpurious. ProjectName, the Desc strings and the other text properties store
			// their value unchanged.
			set													{ m_ieIssue.IssueSummary = GeminiHelper.ReplaceSpurious(value); }
		}
				
		public string IssueLongDesc
		{
			get													{ return m_ieIssue.IssueLongDesc; }
			set													{ m_ieIssue.IssueLongDesc = GeminiHelper.ReplaceSpurious(value); }
		}
				
		public int IssueType
		{
			get													{ return m_ieIssue.IssueType; }
			set													{ m_ieIssue.IssueType =  value; }
		}
				
		public int IssuePriority
		{
			get													{ return m_ieIssue.IssuePriority; }
			set													{ m_ieIssue.IssuePriority =  value; }
		}
				
		public int IssueSeverity
		{
			get													{ return m_ieIssue.IssueSeverity; }
			set													{ m_ieIssue.IssueSeverity =  value; }
		}
				
		public int IssueStatus
		{
			get													{ return m_ieIssue.IssueStatus; }
			set													{ m_ieIssue.IssueStatus =  value; }
		}
				
		public int IssueResolution
		{
			get													{ return m_ieIssue.IssueResolution; }
			set													{ m_ieIssue.IssueResolution =  value; }
		}
				
		/// <summary>
		/// DateRevised has no nullable form, so an unset value is returned as the default DateTime.
		/// </summary>
		public System.DateTime DateRevised
		{
			get													{ return m_ieIssue.DateRevised; }
			set													{ m_ieIssue.DateRevised =  value; }
		}
				
		/// <summary>
		/// Treats any date in year 1 as unset. DateTime's default is 1 January of year 1, so an
		/// issue with no start date reads as null here. Writing null stores new DateTime(), which
		/// also reads back as null. StartDate below exposes the same stored value without this
		/// mapping.
		/// </summary>
		public DateTime? StartDateNH
		{
			get												{ return m_ieIssue.StartDate.Year == 1 ? (DateTime?)null : m_ieIssue.StartDate; }
			set										
				{ 
				if (value != null) 
					{ 
					m_ieIssue.StartDate = (DateTime)value;
					} 
				else 
					{ 
					m_ieIssue.StartDate = new DateTime();
				} 
			}
		}
		
		public System.DateTime StartDate
		{
			get													{ return m_ieIssue.StartDate; }
			set													{ m_ieIssue.StartDate =  value; }
		}
				
		/// <summary>
		/// Same year-1 mapping as StartDateNH, applied to DueDate.
		/// </summary>
		public DateTime? DueDateNH
		{
			get												{ return m_ieIssue.DueDate.Year == 1 ? (DateTime?)null : m_ieIssue.DueDate; }
			set										
				{ 
				if (value != null) 
					{ 
					m_ieIssue.DueDate = (DateTime)value;
					} 
				else 
					{ 
					m_ieIssue.DueDate = new DateTime();
				} 
			}
		}
		
		public System.DateTime DueDate
		{
			get													{ return m_ieIssue.DueDate; }
			set													{ m_ieIssue.DueDate =  value; }
		}
				
		/// <summary>
		/// Same year-1 mapping, applied to ResolvedDate.
		/// </summary>
		public DateTime? ResolvedDateNH
		{
			get												{ return m_ieIssue.ResolvedDate.Year == 1 ? (DateTime?)null : m_ieIssue.ResolvedDate; }
			set										
				{ 
				if (value != null) 
					{ 
					m_ieIssue.ResolvedDate = (DateTime)value;
					} 
				else 
					{ 
					m_ieIssue.ResolvedDate = new DateTime();
				} 
			}
		}
		
		public System.DateTime ResolvedDate
		{
			get													{ return m_ieIssue.ResolvedDate; }
			set													{ m_ieIssue.ResolvedDate =  value; }
		}
				
		/// <summary>
		/// Same year-1 mapping, applied to ClosedDate.
		/// </summary>
		public DateTime? ClosedDateNH
		{
			get												{ return m_ieIssue.ClosedDate.Year == 1 ? (DateTime?)null : m_ieIssue.ClosedDate; }
			set										
				{ 
				if (value != null) 
					{ 
					m_ieIssue.ClosedDate = (DateTime)value;
					} 
				else 
					{ 
					m_ieIssue.ClosedDate = new DateTime();
				} 
			}
		}
		
		public System.DateTime ClosedDate
		{
			get													{ return m_ieIssue.ClosedDate; }
			set													{ m_ieIssue.ClosedDate =  value; }
		}
				
		public int RiskLevel
		{
			get													{ return m_ieIssue.RiskLevel; }
			set													{ m_ieIssue.RiskLevel =  value; }
		}
				
		public string UserData1
		{
			get													{ return m_ieIssue.UserData1; }
			set													{ m_ieIssue.UserData1 = GeminiHelper.ReplaceSpurious(value); }
		}
				
		public string UserData2
		{
			get													{ return m_ieIssue.UserData2; }
			set													{ m_ieIssue.UserData2 = GeminiHelper.ReplaceSpurious(value); }
		}
				
		public string UserData3
		{
			get													{ return m_ieIssue.UserData3; }
			set													{ m_ieIssue.UserData3 = GeminiHelper.ReplaceSpurious(value); }
		}
				
		public int PercentageComplete
		{
			get													{ return m_ieIssue.PercentageComplete; }
			set													{ m_ieIssue.PercentageComplete =  value; }
		}
				
		public int EstimateDays
		{
			get													{ return m_ieIssue.EstimateDays; }
			set													{ m_ieIssue.EstimateDays =  value; }
		}
				
		public int EstimateHours
		{
			get													{ return m_ieIssue.EstimateHours; }
			set													{ m_ieIssue.EstimateHours =  value; }
		}
				
		public int EstimateMinutes
		{
			get													{ return m_ieIssue.EstimateMinutes; }
			set													{ m_ieIssue.EstimateMinutes =  value; }
		}
				
		public int LoggedHours
		{
			get													{ return m_ieIssue.LoggedHours; }
			set													{ m_ieIssue.LoggedHours =  value; }
		}
				
		public string ProjectName
		{
			get													{ return m_ieIssue.ProjectName; }
			set													{ m_ieIssue.ProjectName = value; }
		}
				
		public string ProjectCode
		{
			get													{ return m_ieIssue.ProjectCode; }
			set													{ m_ieIssue.ProjectCode = value; }
		}
				
		public string ReportedByUsername
		{
			get													{ return m_ieIssue.ReportedByUsername; }
			set													{ m_ieIssue.ReportedByUsername = value; }
		}
				
		public string IssueTypeDesc
		{
			get													{ return m_ieIssue.IssueTypeDesc; }
			set													{ m_ieIssue.IssueTypeDesc = value; }
		}
				
		public string IssuePriorityDesc
		{
			get													{ return m_ieIssue.IssuePriorityDesc; }
			set													{ m_ieIssue.IssuePriorityDesc = value; }
		}
				
		public string IssueStatusDesc
		{
			get													{ return m_ieIssue.IssueStatusDesc; }
			set													{ m_ieIssue.IssueStatusDesc = value; }
		}
				
		public string IssueResolutionDesc
		{
			get													{ return m_ieIssue.IssueResolutionDesc; }
			set													{ m_ieIssue.IssueResolutionDesc = value; }
		}
				
		public string FixedInVersionNumber
		{
			get													{ return m_ieIssue.FixedInVersionNumber; }
			set													{ m_ieIssue.FixedInVersionNumber = value; }
		}
				
		public string FixedInVersionName
		{
			get													{ return m_ieIssue.FixedInVersionName; }
			set													{ m_ieIssue.FixedInVersionName = value; }
		}
				
		public string FixedInVersionDesc
		{
			get													{ return m_ieIssue.FixedInVersionDesc; }
			set													{ m_ieIssue.FixedInVersionDesc = value; }
		}
				
		public string DateCreatedString
		{
			get													{ return m_ieIssue.DateCreatedString; }
			set													{ m_ieIssue.DateCreatedString = value; }
		}
				
		public string DateRevisedString
		{
			get													{ return m_ieIssue.DateRevisedString; }
			set													{ m_ieIssue.DateRevisedString = value; }
		}
				
		public string IssueKey
		{
			get													{ return m_ieIssue.IssueKey; }
			set													{ m_ieIssue.IssueKey = value; }
		}
				
		public string StartDateString
		{
			get													{ return m_ieIssue.StartDateString; }
			set													{ m_ieIssue.StartDateString = value; }
		}
				
		public string DueDateString
		{
			get													{ return m_ieIssue.DueDateString; }
			set													{ m_ieIssue.DueDateString = value; }
		}
				
		public string RiskLevelDesc
		{
			get													{ return m_ieIssue.RiskLevelDesc; }
			set													{ m_ieIssue.RiskLevelDesc = value; }
		}
				
		/// <summary>
		/// Visibility, VisibilityMemberType, ParentIssueID and the originator members are virtual,
		/// so a subclass can override them; the other properties cannot be overridden.
		/// </summary>
		public virtual int Visibility
		{
			get												{ return m_ieIssue.Visibility; }
			set												{ m_ieIssue.Visibility = value; }
		}
		
		public virtual GeminiConstant.SecurityMemberType VisibilityMemberType
		{
			get												{ return m_ieIssue.VisibilityMemberType; }
			set												{ m_ieIssue.VisibilityMemberType = value; }
		}
		
#region Collection - IssueComments
		/// <summary>
		/// This list form and the IssueComments array below both forward to the wrapped issue's
		/// members of the same names. The other list and array pairs below follow the same pattern.
		/// </summary>
		public IList<IssueCommentEN> IssueCommentsNH
		{
			get												{ return m_ieIssue.IssueCommentsNH; }
			set												{ m_ieIssue.IssueCommentsNH = value; }
		}
		
		public IssueCommentEN[] IssueComments
		{
			get												{ return m_ieIssue.IssueComments; }
			set												{ m_ieIssue.IssueComments = value; }
		}
#endregion
		
#region Collection - IssueExtra
		public IssueExtraEN[] IssueHistory
		{
			get												{ return m_ieIssue.IssueHistory; }
			set												{ m_ieIssue.IssueHistory = value; }
		}
#endregion
		
#region Collection - IssueCustomFieldData
		public IList<CustomFieldDataEN> IssueCustomFieldDataNH
		{
			get												{ return m_ieIssue.IssueCustomFieldDataNH; }
			set												{ m_ieIssue.IssueCustomFieldDataNH = value; }
		}
		
		public CustomFieldDataEN[] IssueCustomFieldData
		{
			get												{ return m_ieIssue.IssueCustomFieldData; }
			set												{ m_ieIssue.IssueCustomFieldData = value; }
		}
#endregion
		
#region Collection - IssueTimeEntry
		public IList<IssueTimeEntryEN> IssueTimeEntriesNH
		{
			get												{ return m_ieIssue.IssueTimeEntriesNH; }
			set												{ m_ieIssue.IssueTimeEntriesNH = value; }
		}
		
		public IssueTimeEntryEN[] IssueTimeEntries
		{
			get												{ return m_ieIssue.IssueTimeEntries; }
			set												{ m_ieIssue.IssueTimeEntries = value; }
		}
#endregion
		
		/// <summary>
		/// Unlike the other list forms, this one is a non-generic IList, so its items are untyped.
		/// </summary>
		public IList IssueSourceControlFilesNH
		{
			get												{ return m_ieIssue.IssueSourceControlFilesNH; }
			set												{ m_ieIssue.IssueSourceControlFilesNH = value; }
		}
		
		public SourceControlEN[] IssueSourceControlFiles
		{
			get												{ return m_ieIssue.IssueSourceControlFiles; }
			set												{ m_ieIssue.IssueSourceControlFiles = value; }
		}
		
#region Collection - IssueLink
		public IssueLinkEN[] IssueLinks
		{
			get												{ return m_ieIssue.IssueLinks; }
			set												{ m_ieIssue.IssueLinks = value; }
		}
#endregion

		public FileEN[] Attachments
		{
			get												{ return m_ieIssue.Attachments; }
			set												{ m_ieIssue.Attachments = value; }
		}
		
		/// <summary>
		/// Reads both null and 0 as null, so callers see only a non-zero parent id. The setter
		/// passes its value through unchanged, so 0 can be stored and still reads as null.
		/// </summary>
		public virtual int? ParentIssueID
		{
			get												{ return (m_ieIssue.ParentIssueID != null && (int)m_ieIssue.ParentIssueID != 0) ? m_ieIssue.ParentIssueID : null; }
			set												{ m_ieIssue.ParentIssueID = value; }
		}
		
		public virtual IssueOriginatorType OriginatorType
		{
			get { return m_ieIssue.OriginatorType; }
			set { m_ieIssue.OriginatorType = value; }
		}
		
		public virtual IssueOriginatorReply OriginatorReply
		{
			get { return m_ieIssue.OriginatorReply; }
			set { m_ieIssue.OriginatorReply = value; }
		}
		
		public virtual string OriginatorData
		{
			get { return m_ieIssue.OriginatorData; }
			set { m_ieIssue.OriginatorData = value; }
		}
		
		/// <summary>
		/// Already nullable on the wrapped issue, so it is passed through without the year-1
		/// mapping used by the NH dates.
		/// </summary>
		public virtual DateTime? OriginatorProcessed
		{
			get { return m_ieIssue.OriginatorProcessed; }
			set { m_ieIssue.OriginatorProcessed = value; }
		}
		
		#endregion

		#region Private members

		/// <summary>
		/// The single backing object for every property, assigned only by the constructors.
		/// </summary>
		private IssueEN	m_ieIssue;

		#endregion
	}
}
