using System;
using System.Collections;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	// CLASS: SecuritySchemeEN

	/// <summary>
	/// Stores information about security schemes defined by Gemini's administrator and what access they give to users and roles.
	/// </summary>
    [Serializable]
    [XmlInclude(typeof(SecuritySchemeEN))]
    public class SecuritySchemeEN : BaseEN
	{
        #region Variables

        private Int32 m_iSchemeID;
        private static readonly int m_siSchemeNameLength = 255;
        /// <summary>
        /// Set through the setter, names are cut to 255 characters, and so are role lists.
        /// </summary>
        private string m_strSchemeName;
        private bool m_bCanViewProject;
        private static readonly int m_siRolesLength = 255;
        private string m_strRoles;
        private ArrayList m_alProjects;
        #endregion Variables
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SecuritySchemeEN"/> class.
        /// </summary>
        public SecuritySchemeEN() 
        {
            m_iSchemeID = 0;
            m_strSchemeName = "";
            m_bCanViewProject = false;
            m_strRoles = "";
            m_alProjects = new ArrayList();
        }
        #endregion Constructor
		#region Properties

        /// <summary>
        /// Gets or sets the scheme ID.
        /// </summary>
        /// <value>The scheme ID.</value>
        public Int32 SchemeID
        {
            get { return m_iSchemeID; }
            set { m_iSchemeID = value; }
        }

        /// <summary>
        /// Gets or sets the name of the scheme.
        /// </summary>
        /// <value>The name of the scheme.</value>
		public string SchemeName
		{
            get { return m_strSchemeName; }
            set 
            {
                m_strSchemeName = GetStringWithMaxLength(value, m_siSchemeNameLength);
            }
		}

        /// <summary>
        /// Gets or sets a value indicating whether [can view project].
        /// </summary>
        /// <value><c>true</c> if [can view project]; otherwise, <c>false</c>.</value>
		public bool CanViewProject
		{
            get { return m_bCanViewProject; }
            set { m_bCanViewProject = value; }
		}

        /// <summary>
        /// Gets or sets the roles.
        /// </summary>
        /// <value>The roles.</value>
		public string Roles
		{
            get { return m_strRoles; }
            set
            {
                m_strRoles = GetStringWithMaxLength(value, m_siRolesLength);
            }
		}

        /// <summary>
        /// Gets or sets the projects using scheme.
        /// </summary>
        /// <value>The projects using scheme.</value>
		public Int32[] ProjectsUsingScheme
		{
            // Throws if the list holds anything other than Int32. The list only ever holds what
            // the setter or AddProjectUsingScheme put there.
            get { return (Int32[])(m_alProjects.ToArray(typeof( Int32 ))); }
            // Copies the given array, so later changes to it do not reach this scheme. A null
            // value throws.
            set { m_alProjects = new ArrayList(value); }
		}

        /// <summary>
        /// Adds the project using scheme.
        /// </summary>
        /// <param name="iProjID">The i proj ID.</param>
        public void AddProjectUsingScheme(Int32 iProjID)
        {
            // Duplicates are not checked, so adding the same project twice lists it twice.
            m_alProjects.Add(iProjID);
        }

		#endregion Properties
	}
}
