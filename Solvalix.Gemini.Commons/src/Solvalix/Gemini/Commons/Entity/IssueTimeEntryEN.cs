/*
* This class was auto-generated and then modified to add properties
*
*/

using System;
using System.Collections.Generic;
using System.Web.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Entity class 'IssueTimeEntryEN' to hold a single row of information from the Database table Issue_Time_Entry.
	/// </summary>

  [Serializable]
  [System.Xml.Serialization.XmlInclude(typeof(IssueTimeEntryEN))]
  public class IssueTimeEntryEN : BaseEN, IComparable<IssueTimeEntryEN>
	{
    /// <summary>
    /// Maximum Comment length, passed to GetStringWithMaxLength by the Comment setter.
    /// </summary>
    private static readonly int m_siCommentLength = 2000;
		private int m_iEntryID;
		private int m_iProjID;
		private int m_iIssueID;
		private int m_iUserID;
    private UserEN m_uenUser;
		private int m_iHours;
		private int m_iMinutes;
		private String m_strComment;
		private DateTime m_dtTimeDate;
    private int? m_iTimeTypeid;

		/// <summary>
		/// Copy constructor for IssueTimeEntryEN
		/// </summary>
		/// <param name="source">existing instance of IssueTimeEntryEN</param>
		public IssueTimeEntryEN(IssueTimeEntryEN source)
		{
			this.m_iEntryID = source.m_iEntryID;
			this.m_iProjID = source.m_iProjID;
			this.m_iIssueID = source.m_iIssueID;
			this.m_iUserID = source.m_iUserID;
      // The UserEN reference is shared rather than cloned, so changing fields of User on the copy
      // also changes them on the source; the inherited creation date and state are copied too.
      this.m_uenUser = source.m_uenUser;
			this.m_iHours = source.m_iHours;
			this.m_iMinutes = source.m_iMinutes;
			this.m_strComment = source.m_strComment;
			this.m_dtTimeDate = source.m_dtTimeDate;
			this.m_iTimeTypeid = source.m_iTimeTypeid;
			this.m_dtDateCreated = source.m_dtDateCreated;
			this.m_esState = source.m_esState;
		}

		/// <summary>
		/// default constructor to create a new instance of IssueTimeEntryEN
		/// </summary>
		public IssueTimeEntryEN()
		{
			m_iProjID = 0;
			m_iIssueID = 0;
			m_iUserID = 0;
      // A fresh UserEN here means UserFullName only falls back to "* *" if User is later set to
      // null.
      m_uenUser = new UserEN();
			m_iHours = 0;
			m_iMinutes = 0;
			m_strComment = "";
		}

		/// <summary>
		/// overriding the abstract property UniqueID, returning EntryID
		/// </summary>
		public override int UniqueID
		{
			get
			{
				return this.EntryID;
			}
		}


		/// <summary>
		/// Gets EntryID.
		/// </summary>
		public int EntryID
		{
			get
			{
				return this.m_iEntryID;
			}
			set
			{
				this.m_iEntryID = value;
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
    /// Reads the full name from the attached UserEN and returns "* *" when User is null.
    /// </summary>
    public string UserFullName
    {
      get
      {
        if (this.m_uenUser != null)
        {
          return this.m_uenUser.Fullname;
        }

        return "* *";
      }      
    }


    public UserEN User
    {
      get
      {
        return this.m_uenUser;
      }
      set
      {
        this.m_uenUser = value;
      }
    }




		/// <summary>
		/// Gets Hours.
		/// </summary>
		public int Hours
		{
			get
			{
				return this.m_iHours;
			}
			set
			{
				this.m_iHours = value;
			}
		}


		/// <summary>
		/// Gets Minutes.
		/// </summary>
		public int Minutes
		{
			get
			{
				return this.m_iMinutes;
			}
			set
			{
				this.m_iMinutes = value;
			}
		}


		/// <summary>
		/// Gets Comment.
		/// </summary>
    /// <value>Text with Spurious characters removed</value>
		public String Comment
		{
			get
			{
				return this.m_strComment;
			}
			set
			{
        // The value is limited to 2000 characters first and only then passed through
        // ReplaceSpurious, so the stored text may differ from what was assigned.
        this.m_strComment = GeminiHelper.ReplaceSpurious(GetStringWithMaxLength(value, m_siCommentLength));
			}
		}

    /// <summary>
    /// Gets TimeEntryDate.
    /// </summary>
    public DateTime TimeEntryDate
    {
      get
      {
        return this.m_dtTimeDate;
      }
      set
      {
        this.m_dtTimeDate = value;
      }
    }


    /// <summary>
    /// Gets TimeTypeid.
    /// </summary>
    public int? TimeTypeID
    {
      get
      {
        if (m_iTimeTypeid == null)
        {
          return null;
        }
        
        return m_iTimeTypeid.Value;        
      }
      set
      {
        this.m_iTimeTypeid = value;
      }
    }

    /// <summary>
    /// Two entries are equal when project, issue, user, hours, minutes, comment, entry date and
    /// creation date all match. EntryID, User and TimeTypeID are not compared, so an unsaved entry
    /// can equal a saved one with the same content.
    /// </summary>
    public override bool Equals(object obj)
    {
      IssueTimeEntryEN other = obj as IssueTimeEntryEN;
      if (other == null)
      {
        return false;
      }

      return (m_iProjID == other.m_iProjID &&
          m_iIssueID == other.m_iIssueID &&
          m_iUserID == other.m_iUserID &&          
          m_iHours == other.m_iHours &&
          m_iMinutes == other.m_iMinutes &&
          m_strComment == other.m_strComment && 
          m_dtTimeDate == other.m_dtTimeDate &&
          m_dtDateCreated == other.m_dtDateCreated);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// Working day length in minutes; the default 7:30 gives 7 * 60 + 30 = 450.
    /// </summary>
    public static int GetMinutesInWorkingDay()
    {
      int[] ts = GetWorkingDayHoursMinutes();
      return ts[0] * 60 + ts[1];
    }

    ///<summary>
    /// Return the Hours and Minuets in a Working Day
    /// </summary>
    public static int[] GetWorkingDayHoursMinutes()
    {
      int[] tsWork = new int[2];
      string timeInDay = GeminiHelper.ApplicationSettings.TimeInWorkingDay;
      int hoursInDay = 7;
      int minsInDay = 30;

      string[] timeArray = timeInDay.Split(new char[] { ':' });

      // Keeps 7 hours 30 minutes when the setting does not split on ':' into exactly two parts. If
      // only the minutes part fails to parse, the parsed hours are kept together with the default
      // 30 minutes.
      if (timeArray != null && timeArray.Length == 2)
      {
        try
        {
          hoursInDay = Int32.Parse(timeArray[0]);
          minsInDay = Int32.Parse(timeArray[1]);
        }
        catch
        {
        }
      }

      tsWork[0] = hoursInDay;
      tsWork[1] = minsInDay;
      return tsWork;
    }

    /// <summary>
    /// Splits hours and minutes worked into working days, hours and minutes using the configured
    /// day length. With a 450-minute day, 8h 15m is 495 minutes. That is 1 day with 45 minutes left
    /// over, which is 0 hours and 45 minutes, so the result is [1, 0, 45].
    /// </summary>
    public static int[] GetWorkingDayTime(int iHoursWorked, int iMinutesWorked)
    {
      int[] tsWorked = new int[3];

      int iDaysWorked = 0;
      int iHours = 0;
      int iMins = 0;
      int iMinsInWorkingDay = GetMinutesInWorkingDay();
      int iMinsWorked = (iHoursWorked * 60) + iMinutesWorked;
      decimal dMinsInWorkingDay = iMinsInWorkingDay;
      decimal dMinutesWorked = iMinsWorked;
      decimal resDays = decimal.Divide(dMinutesWorked, dMinsInWorkingDay);
      iDaysWorked = (int)decimal.Truncate(resDays);
      decimal iHrsLeft = decimal.Remainder(dMinutesWorked, dMinsInWorkingDay);
      decimal resHrs = iHrsLeft / 60;
      iHours = (int)decimal.Truncate(resHrs);
      decimal minsDec = (resHrs - iHours) * 60;
      // The rounding to two places matters before the int cast. With 50 minutes left, 50 / 60 * 60
      // comes out as 49.999… in decimal; rounding gives 50, whereas a plain cast would truncate to
      // 49.
      iMins = (int)decimal.Round(minsDec, 2);

      tsWorked[0] = iDaysWorked;
      tsWorked[1] = iHours;
      tsWorked[2] = iMins;
      return tsWorked;
    }

    /// <summary>
    /// Normalises a total into hours and minutes under 60. For example, 2 hours and 135 minutes is
    /// 375 minutes and comes back as [6, 15]; a zero total returns [0, 0] straight away.
    /// </summary>
    public static int[] GetTotalWorkedTime(int totalHours, int totalMinutes)
    {
      int[] tsWorked = new int[2];
      int newTotalHours = 0;
      int newTotalMinutes = 0;

      tsWorked[0] = newTotalHours;
      tsWorked[1] = newTotalMinutes;

      decimal totalMinutesWorked = (decimal)(totalHours * 60) + (decimal)(totalMinutes);
      if (totalMinutesWorked == 0M)
      {
        return tsWorked;
      }

      decimal newTotalHoursDec = decimal.Divide(totalMinutesWorked, 60);      
      newTotalHours = (int)decimal.Truncate(newTotalHoursDec);
      decimal newTotalMinutesDec = decimal.Remainder(totalMinutesWorked, 60);
      newTotalMinutes = (int)decimal.Round(newTotalMinutesDec, 2);


      tsWorked[0] = newTotalHours;
      tsWorked[1] = newTotalMinutes;
      return tsWorked;
    }


    /// <summary>
    /// Absolute difference between two day/hour/minute amounts, where a day is the configured
    /// working day. With a 450-minute day, (1, 2, 0) and (0, 0, 30) are 570 and 30 minutes, and the
    /// difference of 540 gives [1, 1, 30].
    /// </summary>
    public static int[] zTimeDiff(int iD1, int iH1, int iM1, int iD2, int iH2, int iM2)
    {
      int[] tsDiff = new int[3];
      int iNumMinsInDay = GetMinutesInWorkingDay();
      int total1 = 0;
      int total2 = 0;
      int diff = 0;

      total1 = (iNumMinsInDay * iD1) + (iH1 * 60) + iM1;
      total2 = (iNumMinsInDay * iD2) + (iH2 * 60) + iM2;

      if (total1 >= total2)
      {
        diff = total1 - total2;
      }
      else
      {
        diff = total2 - total1;
      }

      // Both operands are ints, so this is integer division and already yields the whole number of
      // days before conversion to decimal.
      decimal diffDec = diff/iNumMinsInDay;
      int newD = (int)decimal.Truncate(diffDec);

      decimal hrsDec = decimal.Remainder(diff, iNumMinsInDay) / 60;
      int newH = (int)decimal.Truncate(hrsDec);

      decimal minDec = (hrsDec - newH) * 60;
      int newM = (int)decimal.Round(minDec, 2);

      tsDiff[0] = newD;
      tsDiff[1] = newH;
      tsDiff[2] = newM;
      return tsDiff;
    }


    /// <summary>
    /// Absolute difference of two hour/minute pairs, independent of the working day length. For
    /// example, 3:10 and 1:50 are 190 and 110 minutes, and the 80-minute difference is returned as
    /// [1, 20].
    /// </summary>
    public static int[] TimeDiff(int iH1, int iM1, int iH2, int iM2)
    {
      int[] tsDiff = new int[2];
      int total1 = 0;
      int total2 = 0;
      int diff = 0;

      total1 = (iH1 * 60) + iM1;
      total2 = (iH2 * 60) + iM2;

      if (total1 >= total2)
      {
        diff = total1 - total2;
      }
      else
      {
        diff = total2 - total1;
      }

      int newH = (int)decimal.Truncate(diff / 60);
      int newM = (int)decimal.Remainder(diff, 60);

      tsDiff[0] = newH;
      tsDiff[1] = newM;
      return tsDiff;
    }

    /// <summary>
    /// Copies the array into a new list of the same capacity, keeping the order.
    /// </summary>
    public static List<IssueTimeEntryEN> ToList(IssueTimeEntryEN[] input)
    {
      List<IssueTimeEntryEN> list = new List<IssueTimeEntryEN>(input.Length);
      foreach (IssueTimeEntryEN item in input) {
        list.Add(item);
      }

      return list;
    }

    public static List<IssueTimeEntryEN> ToList(System.Collections.ArrayList list)
    {
      List<IssueTimeEntryEN> tickets = new List<IssueTimeEntryEN>(list.Count);
      // Each ArrayList element is cast on enumeration, so any element that is not an
      // IssueTimeEntryEN throws InvalidCastException.
      foreach (IssueTimeEntryEN item in list)
      {
        tickets.Add(item);
      }

      return tickets;
    }

    /// <summary>
    /// Goes through an ArrayList to produce a typed IssueTimeEntryEN array in the same order as the
    /// list.
    /// </summary>
    public static IssueTimeEntryEN[] ToArray(List<IssueTimeEntryEN> list)
    {
      System.Collections.ArrayList goodList = new System.Collections.ArrayList(list);
      return (IssueTimeEntryEN[])goodList.ToArray(typeof(IssueTimeEntryEN));
    }

    #region IComparable<IssueTimeEntryEN> Members

    /// <summary>
    /// Orders by IssueID first and then by TimeEntryDate, so sorting groups each issue's entries in
    /// date order.
    /// </summary>
    public int CompareTo(IssueTimeEntryEN other)
    {
      if (this.IssueID != other.IssueID) {
        return this.IssueID.CompareTo(other.IssueID);
      }

      return this.TimeEntryDate.CompareTo(other.TimeEntryDate);
    }

    #endregion
  }
}
