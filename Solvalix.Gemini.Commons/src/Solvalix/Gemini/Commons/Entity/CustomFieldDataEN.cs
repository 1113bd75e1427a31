/*
 * Holds one stored value of a custom field, linked by integer ids to the field definition, a user,
 * an issue and a project, in a raw and a formatted text form. Both text setters pass their input
 * through GeminiHelper.ReplaceSpurious before storing it, while the constructor fills the fields
 * directly. UniqueID reports CustomFieldDataID, so a record that has not been given an id reports
 * 0. Two static helpers convert between arrays and generic lists of these records.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Entity Layer
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(CustomFieldDataEN))]
	public class CustomFieldDataEN : BaseEN
	{
		#region Constructors

		/// <summary>
		/// Every id starts at 0 and both strings at "", so a fresh record never returns null. These
		/// assignments go straight to the fields and do not pass through the setters.
		/// </summary>
		public CustomFieldDataEN()
		{
			this.m_iCustomFieldDataID = 0;
			this.m_iCustomFieldID = 0;
			this.m_iUserID = 0;
			this.m_iIssueID = 0;
			this.m_iProjectID = 0;
			this.m_strCustomFieldData = "";
			this.m_strCustomFieldFormattedData = "";
		}
	
		#endregion
	
		#region Interface implementation
		/// <summary>
		/// The base key is CustomFieldDataID, not CustomFieldID, so two data records for the same
		/// field are told apart by their own ids.
		/// </summary>
		public override int UniqueID
		{
			get{	return CustomFieldDataID;	}
		}
		#endregion
	
		#region Public members

		public int CustomFieldID
		{
			get													{ return m_iCustomFieldID; }
			set													{ m_iCustomFieldID = value; }
		}
				
		public int CustomFieldDataID
		{
			get													{ return m_iCustomFieldDataID; }
			set													{ m_iCustomFieldDataID = value; }
		}
				
		public int UserID
		{
			get													{ return m_iUserID; }
			set													{ m_iUserID = value; }
		}
				
		public int IssueID
		{
			get													{ return m_iIssueID; }
			set													{ m_iIssueID = value; }
		}
				
		public int ProjectID
		{
			get													{ return m_iProjectID; }
			set													{ m_iProjectID = value; }
		}
				
		public string CustomFieldData
		{
			get													{ return m_strCustomFieldData; }
			set													{ m_strCustomFieldData = GeminiHelper.ReplaceSpurious(value); }
		}
				
		public string CustomFieldFormattedData
		{
			get													{ return m_strCustomFieldFormattedData; }
			set													{ m_strCustomFieldFormattedData = GeminiHelper.ReplaceSpurious(value); }
		}
				
		#endregion
	
		#region Casting

		// Casting functions
		//
		public static System.Collections.Generic.List<CustomFieldDataEN> ToList(CustomFieldDataEN[] a)
		{
			// Create an empty list
			System.Collections.Generic.List<CustomFieldDataEN> list = new System.Collections.Generic.List<CustomFieldDataEN>(a.Length);

			// Iterate items and manually add
			foreach (Object obj in a)
			{
				// The list is presized to a.Length and each element is cast back to
				// CustomFieldDataEN. A null array throws NullReferenceException when its Length is
				// read, and null elements are added as null.
				list.Add((CustomFieldDataEN)obj);
			}

			// Return the new ilist
			return list;
		}
		
		/// <summary>
		/// Copies the list through an ArrayList into a new typed array, so adding or removing list
		/// items afterwards does not change the array. A null list throws from the ArrayList
		/// constructor.
		/// </summary>
		public static CustomFieldDataEN[] ToArray(System.Collections.Generic.List<CustomFieldDataEN> list)
		{
			return (CustomFieldDataEN[])new System.Collections.ArrayList(list).ToArray(typeof(CustomFieldDataEN));
		}
		#endregion

		#region Private members

		private int		m_iCustomFieldDataID;
		private int		m_iCustomFieldID;
		private int		m_iUserID;
		private int		m_iIssueID;
		private int		m_iProjectID;
		private string	m_strCustomFieldData;
		private string	m_strCustomFieldFormattedData;

		#endregion

	}
}
