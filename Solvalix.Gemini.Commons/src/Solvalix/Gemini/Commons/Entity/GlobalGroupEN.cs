/*
 * Describes a global user group: its id, a name and description passed through
 * GeminiHelper.ReplaceSpurious when set, a system flag, a count, and collections for members,
 * applicable security schemes and affected projects. The collections are held as lists and exposed
 * as arrays, so each read returns a new array and edits to that array never reach the stored list.
 * The constructor starts every collection empty and both strings as "".
 */
using System;

using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Collections;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
    [XmlInclude(typeof(GlobalGroupEN))]
	public class GlobalGroupEN : BaseEN
	{

		#region Members
        private int m_GlobalGroupID;
        private String m_GlobalGroupName;
        private String m_GlobalGroupDesc;
        private bool m_IsSystem;
		private int m_IssueVisibilityCount;

		private IList<GlobalGroupMembershipEN> m_GlobalGroupMembership;

		private List<GlobalSecuritySchemeEN> m_ApplicableSchemes;
		private List<ProjectEN> m_ProjectsAffected;
		#endregion

		#region Object Constructors
		public GlobalGroupEN()
		{
			//Default values to be set here
            m_GlobalGroupID = 0;
			m_GlobalGroupName = "";
			m_GlobalGroupDesc = "";
            m_IsSystem = false;
			m_IssueVisibilityCount = 0;

			m_GlobalGroupMembership = new List<GlobalGroupMembershipEN>();
			m_ApplicableSchemes = new List<GlobalSecuritySchemeEN>();
			m_ProjectsAffected = new List<ProjectEN>();
		}
		#endregion

		#region Properties
        public int GlobalGroupID
        {
            get { return m_GlobalGroupID; }
            set
            {
                m_GlobalGroupID = value;
            }
        }

        public String GlobalGroupName
        {
            get { return m_GlobalGroupName; }
            set { m_GlobalGroupName = GeminiHelper.ReplaceSpurious(value); }
        }

        public String GlobalGroupDescription
        {
            get { return m_GlobalGroupDesc; }
            set
            {
                m_GlobalGroupDesc = GeminiHelper.ReplaceSpurious(value);
            }
        }

        public bool IsSystemGroup
        {
            get { return m_IsSystem; }
            set { m_IsSystem = value; }
        }

		public int IssueVisibilityCount
		{
			get { return m_IssueVisibilityCount; }
			set { m_IssueVisibilityCount = value; }
		}

		/// <summary>
		/// Builds a full copy through GlobalGroupMembers only to read its length, so each call
		/// allocates an array.
		/// </summary>
		public int GlobalGroupMembershipCount
		{
			get
			{
				return GlobalGroupMembers.Length;
			}
		}

		/// <summary>
		/// Protected, virtual and hidden from both JSON and XML serialization, this gives
		/// subclasses the live member list rather than a copy; serialized output carries members
		/// only through GlobalGroupMembers.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		protected virtual IList<GlobalGroupMembershipEN> GlobalGroupMembersNH
		{
			get { return m_GlobalGroupMembership; }
			set { m_GlobalGroupMembership = value; }
		}

		public virtual GlobalGroupMembershipEN[] GlobalGroupMembers
		{
			get
			{
				List<GlobalGroupMembershipEN> list = new List<GlobalGroupMembershipEN>(m_GlobalGroupMembership);
				return list.ToArray();
			}
			// The given array itself becomes the stored collection, not a copy, unlike the setters
			// of ApplicableProjects and ApplicableSchemes.
			set { m_GlobalGroupMembership = value; }
		}

		public virtual ProjectEN[] ApplicableProjects
		{
			get {
				return m_ProjectsAffected.ToArray(); 
			}
			// Copies the array into a new list; a null value makes the List constructor throw
			// ArgumentNullException.
			set { m_ProjectsAffected = new List<ProjectEN>(value); }
		}

		public virtual GlobalSecuritySchemeEN[] ApplicableSchemes
		{
			get
			{
				return m_ApplicableSchemes.ToArray(); 
			}
			set { m_ApplicableSchemes = new List<GlobalSecuritySchemeEN>(value); }
		}

		#endregion

	}
}
