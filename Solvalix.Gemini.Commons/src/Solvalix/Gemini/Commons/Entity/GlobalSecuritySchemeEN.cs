/*
 * Describes a global security scheme: an id, a name and description passed through
 * GeminiHelper.ReplaceSpurious, a collection of GlobalSecuritySchemeRoleEN entries, and a list of
 * affected projects. Both collections start empty and are exposed as arrays copied on each read,
 * so changes to a returned array are not kept.
 */
using System;

using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Collections;

namespace SolvaLix.Gemini.Commons.Entity
{
	[Serializable]
    [XmlInclude(typeof(GlobalSecuritySchemeEN))]
	public class GlobalSecuritySchemeEN : BaseEN
	{
		#region Members

		private int m_SchemeID;
		private String m_SchemeName;
        private String m_SchemeDescription;

		private IList<GlobalSecuritySchemeRoleEN> m_SchemeRoles;

		private List<ProjectEN> m_ProjectsAffected;

		#endregion

		#region Object Constructors
		public GlobalSecuritySchemeEN()
		{
			//Default values to be set here
			m_SchemeID = 0;
			m_SchemeName = "";
            m_SchemeDescription = "";

			m_SchemeRoles = new List<GlobalSecuritySchemeRoleEN>();

			m_ProjectsAffected = new List<ProjectEN>();
		}
		#endregion

		#region Properties
		public int SchemeID
		{
			get { return m_SchemeID; }
			set { m_SchemeID = value; }
		}

		public String SchemeName
		{
			get { return m_SchemeName; }
			set { m_SchemeName = GeminiHelper.ReplaceSpurious(value); }
		}
		public String SchemeDescription
		{
			get { return m_SchemeDescription; }
			set { m_SchemeDescription = GeminiHelper.ReplaceSpurious(value); }
		}

		/// <summary>
		/// Protected, virtual access to the live role list, excluded from JSON and XML output,
		/// which see roles only through SchemeRoles.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		protected virtual IList<GlobalSecuritySchemeRoleEN> SchemeRolesNH
		{
			get { return m_SchemeRoles; }
			set { m_SchemeRoles = value; }
		}

		public virtual GlobalSecuritySchemeRoleEN[] SchemeRoles
		{
			get {
				List<GlobalSecuritySchemeRoleEN> list = new List<GlobalSecuritySchemeRoleEN>(m_SchemeRoles);
				return list.ToArray();
			}
			// Keeps the array itself as the role collection, whereas ApplicableProjects copies its
			// input into a new list and throws ArgumentNullException on null.
			set { m_SchemeRoles = value; }
		}

		public virtual ProjectEN[] ApplicableProjects
		{
			get {
				return m_ProjectsAffected.ToArray(); 
			}
			set { m_ProjectsAffected = new List<ProjectEN>(value); }
		}
		#endregion


	}
}
