/*
 * Calendar appointment entity tied to a project and an issue. Each instance gets a fresh GUID
 * string as its ID at construction. The full constructor takes the recurrence rule and the parent
 * link and derives the recurrence state from them.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
	[XmlInclude(typeof(AppointmentEN))]
	public class AppointmentEN : BaseEN
	{
		#region Variables
		int _appointmentId;
		int _projectId;
		/// <summary>
		/// String identifier, set only by the parameterless constructor and exposed read-only
		/// through ID.
		/// </summary>
		string _id;
		string _subject;
		DateTime _start, _end;
		string _recurrenceRule;
		string _recurrenceParentId;
		RecurrenceStates _recurrenceState;
		int? _userID;
		#endregion

		#region Enums
		public enum RecurrenceStates
		{
			NotRecurring,
			Master,
			Occurence,
			Exception
		}
		#endregion

		public int IssueID { get; set; }

		#region Properties
		public int ProjectID {
			get { return _projectId; }
			set { _projectId = value; }
		}

		public int AppointmentId
		{ 
			get { return this._appointmentId;  }
			set { _appointmentId = value; }
		}

		public string ID
		{
			get { return this._id; }
		}

		public string Subject
		{
			get { return this._subject; }
			// Subject passed to this setter is run through GeminiHelper.ReplaceSpurious. The full
			// constructor assigns _subject directly, so its subject does not go through that call.
			set { this._subject = GeminiHelper.ReplaceSpurious(value); }
		}

		public DateTime Start
		{
			get { return this._start; }
			set { this._start = value; }
		}

		public DateTime End
		{
			get { return this._end; }
			set { this._end = value; }
		}

		public string RecurrenceRule
		{
			get { return this._recurrenceRule; }
			set { this._recurrenceRule = value; }
		}

		public string RecurrenceParentID
		{
			get { return this._recurrenceParentId; }
			set { this._recurrenceParentId = value; }
		}

		public RecurrenceStates RecurrenceState
		{
			get { return this._recurrenceState; }
			set { this._recurrenceState = value; }			
		}

		public int? UserID {
			get { return _userID; }
			set { _userID = value; }
		}
		#endregion

		#region Methods
		public AppointmentEN()
		{
            this._id = Guid.NewGuid().ToString();
		}

		public AppointmentEN(string subject, 
			DateTime start, DateTime end,
			string recurrenceRule, string recurrenceParentID, int? userID)
			: this()
		{
			this._subject = subject;
			this._start = start;
			this._end  = end;
			this._recurrenceRule = recurrenceRule;
			this._recurrenceParentId = recurrenceParentID;
			_userID = userID;

			// The parent link takes precedence over the rule. A non-null parent ID, even "", gives
			// Exception even when a rule is present. Otherwise a non-empty rule gives Master. With
			// neither, the state stays at the enum default, NotRecurring.
			if(this.RecurrenceParentID != null)
			{
				this.RecurrenceState = AppointmentEN.RecurrenceStates.Exception;
			}
			else if(!String.IsNullOrEmpty(this.RecurrenceRule))
			{
				this.RecurrenceState = AppointmentEN.RecurrenceStates.Master;
			}
		}
		#endregion
	}
}
