/*
 * Describes a project-level user group: id, name, description, a count, and four collections for
 * users in the group, membership records, applicable schemes and affected projects. Unlike
 * GlobalGroupEN, the name and description are stored exactly as given. Every collection starts
 * empty and is exposed as an array copied on each read, so changing the returned array leaves the
 * stored list untouched.
 */
using System;

using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Collections;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
    [XmlInclude(typeof(ProjectGroupEN))]
	public class ProjectGroupEN : BaseEN
	{
		#region Members

		private int m_ProjectGroupID;
		private String m_ProjectGroupName;
		private String m_ProjectGroupDesc;
		
		private int m_IssueVisibilityCount;

		private List<UserEN> m_UsersInGroup;

		private IList<ProjectGroupMembershipEN> m_ProjectGroupMembership;

		private List<GlobalSecuritySchemeEN> m_ApplicableSchemes;
		private List<ProjectEN> m_ProjectsAffected;
		#endregion

		#region Object Constructors
		public ProjectGroupEN()
		{
			//Default values to be set here
			m_ProjectGroupID = 0;
			m_ProjectGroupName = "";
			m_ProjectGroupDesc = "";
			m_IssueVisibilityCount = 0;

			m_UsersInGroup = new List<UserEN>();
			m_ProjectGroupMembership = new List<ProjectGroupMembershipEN>();
			
			m_ApplicableSchemes = new List<GlobalSecuritySchemeEN>();
			m_ProjectsAffected = new List<ProjectEN>();
		}
		#endregion

		#region Properties
		public int ProjectGroupID
		{
			get { return m_ProjectGroupID; }
			set
			{
				m_ProjectGroupID = value;
			}
		}

		public String ProjectGroupName
		{
			get { return m_ProjectGroupName; }
			set { m_ProjectGroupName = value; }
		}

		public String ProjectGroupDescription
		{
			get { return m_ProjectGroupDesc; }
			set
			{
				m_ProjectGroupDesc = value;
			}
		}

		public int IssueVisibilityCount
		{
			get { return m_IssueVisibilityCount; }
			set { m_IssueVisibilityCount = value; }
		}

		/// <summary>
		/// Counts by building the full ProjectGroupMembers copy, one allocation per call.
		/// </summary>
		public int ProjectGroupMembershipCount
		{
			get
			{
				return ProjectGroupMembers.Length;
			}
		}

		/// <summary>
		/// Protected, virtual access to the live membership list, left out of JSON and XML output,
		/// which carry members only through ProjectGroupMembers.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		protected virtual IList<ProjectGroupMembershipEN> ProjectGroupMembersNH
		{
			get { return m_ProjectGroupMembership; }
			set { m_ProjectGroupMembership = value; }
		}

		public virtual ProjectGroupMembershipEN[] ProjectGroupMembers
		{
			get
			{
				List<ProjectGroupMembershipEN> list = new List<ProjectGroupMembershipEN>(m_ProjectGroupMembership);
				return list.ToArray();
			}
			// Keeps the given array itself as the collection, while the other three collection
			// setters copy into a new list and throw on null.
			set { m_ProjectGroupMembership = value; }
		}

		public virtual ProjectEN[] ApplicableProjects
		{
			get {
				return m_ProjectsAffected.ToArray(); 
			}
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

		/// <summary>
		/// Held apart from the membership records; nothing here keeps UsersInGroup and
		/// ProjectGroupMembers in step.
		/// </summary>
		public virtual UserEN[] UsersInGroup
		{
		    get
		    {
		        return m_UsersInGroup.ToArray();
		    }
		    set { m_UsersInGroup = new List<UserEN>(value); }
		}

		#endregion

	}
}
