using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	/// <summary>
	/// Defines what project version attributes are enabled for a particular project.
	/// </summary>
	[Serializable]
    [XmlInclude(typeof(ProjectVersionAttributeEN))]
    public class ProjectVersionAttributeEN : BaseEN
	{
        #region Variables

        private int m_iAttributeID;
        private int m_iProjID;
        private static readonly int m_siAttributeNameLength = 100;
        /// <summary>
        /// Stored cut to at most 100 characters by the setter.
        /// </summary>
        private string m_strAttributeName;
        private static readonly int m_siDefaultValueLength = 2000;
        /// <summary>
        /// Stored cut to at most 2000 characters. The cut is made first and ReplaceSpurious runs on
        /// the shortened text, so what that call does can still change the final length.
        /// </summary>
        private string m_strDefaultValue;
        private int m_iAttributeOrder;
        #endregion Variables
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectVersionAttributeEN"/> class.
        /// </summary>
        public ProjectVersionAttributeEN()
        {
            // Both strings start empty rather than null, so a new instance can be read and
            // compared without null checks.
            m_strAttributeName = "";
            m_strDefaultValue = "";
        }
        #endregion Constructor
        #region Properties 

        /// <summary>
        /// Gets or sets the project ID.
        /// </summary>
        /// <value>The project ID.</value>
        public int ProjectID
        {
            get { return m_iProjID; }
            set { m_iProjID = value; }
        }

        /// <summary>
        /// Gets or sets the attribute ID.
        /// </summary>
        /// <value>The attribute ID.</value>
        public int AttributeID
        {
            get { return m_iAttributeID; }
            set { m_iAttributeID = value; }
        }

        /// <summary>
        /// Gets or sets the name of the attribute.
        /// </summary>
        /// <value>The name of the attribute.</value>
        public string AttributeName
        {
            get { return m_strAttributeName; }
            set
            {
                m_strAttributeName = GetStringWithMaxLength(value, m_siAttributeNameLength);
            }
        }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>The default value.</value>
        public string DefaultValue
        {
            get { return m_strDefaultValue; }
            set 
            {
                m_strDefaultValue = GeminiHelper.ReplaceSpurious(GetStringWithMaxLength(value, m_siDefaultValueLength));
            }
        }

        /// <summary>
        /// Gets or sets the attribute order.
        /// </summary>
        /// <value>The attribute order.</value>
        public int AttributeOrder
        {
            get { return m_iAttributeOrder; }
            set { m_iAttributeOrder = value; }
        }
        #endregion Properties
	}
}
